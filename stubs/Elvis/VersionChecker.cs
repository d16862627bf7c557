// Stands in for the maker's library Elvis: Elvis.VersionChecker, the device version check.
using System.Collections.Generic;
using System.Linq;

namespace Elvis
{
    public class VersionChecker
    {
        public List<string> ValidDeviceVersions { get; } = new List<string>();

        /// <summary>idn is the "*IDN?" reply "maker,model,serial,version"; the version is valid when it starts with one of ValidDeviceVersions.</summary>
        public bool IsVersionValid(string idn, out string message)
        {
            var fields = idn?.Split(',');
            if (fields == null || fields.Length < 4)
            {
                message = $"The device identification '{idn}' could not be read.";
                return false;
            }
            string version = fields[3].Trim();
            bool valid = ValidDeviceVersions.Any(v => version.StartsWith(v));
            message = valid ? "" : $"The device version {version} is not supported by this software (supported: {string.Join(", ", ValidDeviceVersions)}). Please update the device or the software.";
            return valid;
        }
    }
}
