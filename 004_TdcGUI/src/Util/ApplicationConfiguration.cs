using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Util
{
    /// <summary>
    /// The program's settings file (JSON): device address and port, accepted device versions, the
    /// data-link service program and the labels given to device addresses. It is read from the
    /// user's file, or from the shipped default until the user's file is first saved. Shared by
    /// TdcGUI and ConfigEditor.
    /// </summary>
    public class ApplicationConfiguration
    {
        private static readonly JsonSerializerSettings ReplaceSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
        private readonly string userFile;
        private readonly string defaultFile;

        public ApplicationConfiguration(string userFile, string defaultFile)
        {
            this.userFile = userFile;
            this.defaultFile = defaultFile;
        }

        public string DeviceIP { get; set; }
        public int DevicePort { get; set; }
        public List<string> ValidDeviceVersions { get; set; } = new List<string>();
        public string DataTargetPath { get; set; }
        public Dictionary<string, string> DeviceLabels { get; set; } = new Dictionary<string, string>();

        public void Load()
        {
            JsonConvert.PopulateObject(File.ReadAllText(File.Exists(userFile) ? userFile : defaultFile), this, ReplaceSettings);
        }

        /// <summary>Creates the user's folder if needed, so the first start can save.</summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(userFile)));
            File.WriteAllText(userFile, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>Reads the labels again from the file, dropping unsaved ones.</summary>
        public void LoadLabels()
        {
            var stored = new ApplicationConfiguration(userFile, defaultFile);
            stored.Load();
            DeviceLabels = stored.DeviceLabels;
        }

        /// <summary>The label of the address, or the address itself when it has none.</summary>
        public string LabelFromIp(string ip)
        {
            return DeviceLabels.TryGetValue(ip, out string label) ? label : ip;
        }

        /// <summary>The address that has the label, or the label itself (an unlabelled address).</summary>
        public string IpFromLabel(string label)
        {
            return DeviceLabels.FirstOrDefault(pair => pair.Value == label).Key ?? label;
        }

        public void SetLabel(string ip, string label)
        {
            DeviceLabels[ip] = label;
        }

        public override string ToString()
        {
            return "Configuration " + (File.Exists(userFile) ? userFile : defaultFile) + ": " + JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
