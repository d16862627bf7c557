using System.Linq;
using System.Reflection;

namespace Util
{
    /// <summary>
    /// Names and versions of the program, read from the attributes of its assembly.
    /// </summary>
    public class ApplicationInfo
    {
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        public string CompanyName { get; set; }
        public string DeviceName { get; set; }
        public string DeviceMarketingVersion { get; set; }

        /// <summary>
        /// Product, Company and version of the entry assembly; DeviceName and
        /// DeviceMarketingVersion are its AssemblyMetadata entries of those names.
        /// </summary>
        public void LoadFromAssembly()
        {
            var assembly = Assembly.GetEntryAssembly();
            string Metadata(string key) => assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value;
            ApplicationName = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            CompanyName = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            ApplicationVersion = assembly.GetName().Version.ToString();
            DeviceName = Metadata("DeviceName");
            DeviceMarketingVersion = Metadata("DeviceMarketingVersion");
        }

        public override string ToString()
        {
            return $"{ApplicationName} {ApplicationVersion} ({CompanyName}) for {DeviceName} {DeviceMarketingVersion}";
        }
    }
}
