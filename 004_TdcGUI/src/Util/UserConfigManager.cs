using System;
using System.IO;

namespace Util
{
    /// <summary>
    /// The per-user folder of the program and the settings file it holds.
    /// </summary>
    public class UserConfigManager
    {
        // The configuration is taken as the callers give it; the folder does not depend on it.
        public UserConfigManager(ApplicationConfiguration applicationConfiguration)
        {
        }

        public string UserConfigFolderPath { get; set; }

        /// <summary>Documents/CompanyName/ApplicationName/ApplicationVersion.</summary>
        public static string GetDefaultUserConfigFolderPath(ApplicationInfo applicationInfo)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), applicationInfo.CompanyName, applicationInfo.ApplicationName, applicationInfo.ApplicationVersion);
        }

        public void CreateConfigurationFolder()
        {
            Directory.CreateDirectory(UserConfigFolderPath);
        }

        /// <summary>The file that keeps the last settings between runs.</summary>
        public string GetUserConfigFullPath()
        {
            return Path.Combine(UserConfigFolderPath, "LastSettings.bin");
        }
    }
}
