/*
 * Gathers block properties either from a saved command file or from a live host. It keeps them in
 * a dictionary keyed by command name and groups them by block name in BlocksProperties. Each
 * refresh records the names it sees in a list, and any dictionary entry not recorded in that round
 * is removed afterwards. From a host, the "state?" reply supplies current values as read-only
 * properties. The "help?" reply then adds new getters and setters, upgrades matching names to
 * read-write and collects setter arguments as choices, and newly found readable properties are
 * read from the host one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics.Contracts;
using Elvis.Scpi;
using Elvis.Zmq;
using ScpiUtils;

namespace ConfigEditor
{
    internal class ConfigurationCollector
    {
        /// <summary>
        /// Matches a bracketed list of whole numbers anywhere in a value, such as "[3, 5, 8]". Such
        /// a value marks the property as a histogram.
        /// </summary>
        static readonly Regex HistogramPattern = new Regex(@"\[\s*([0-9]+)(\s*,\s*[0-9]+)*\s*\]", RegexOptions.Compiled);
        /// <summary>
        /// Removes blank lines and lines holding only a "#" comment, along with their line breaks.
        /// For example, "# gains\r\nADC:GAIN 4\r\n" becomes "ADC:GAIN 4\r\n".
        /// </summary>
        static readonly Regex FileCleanupPattern = new Regex(@"^\s*(#.*)?$[\r\n]*", RegexOptions.Multiline | RegexOptions.Compiled);
        public Dictionary<string, BlockProperty> properties = new Dictionary<string, BlockProperty>();

        public ConfigurationCollector()
        {
            // Excluded names are those ending in LINK:ADDR, two-part names ending in :STAT, a bare
            // STAT, and any name containing HELP.
            CommandNameFilter = new Regex(@"(.*LINK:ADDR$)|(^[^:]+:STAT$)|(^STAT$)|(HELP)");
            BlocksProperties = new Dictionary<string, IReadOnlyList<BlockProperty>>();
        }


        public void RefreshFromFile(string filePath)
        {
            var commands = GetCommandsFromFile(filePath);
            // A file refresh starts from a new dictionary and only registers state-style setter
            // lines, so every property it yields is ReadOnly.
            properties = new Dictionary<string, BlockProperty>();
            var registeredProperties = new List<string>();
            RegisterStateCommands(properties, registeredProperties, commands.Abbreviate().Split());
            RemoveUnknownProperties(properties, registeredProperties);
            BlocksProperties = GroupPropertiesByBlocks(properties);
        }


        public void RefreshFromHost(Elvis.Scpi.Communicator scpi)
        {
            var stateCommands = ScpiCommand.Abbreviate(((Elvis.Zmq.Communicator)scpi).SendCommand("state?", 3, 3, 1)).Split();
            var helpCommands = ExtractCommandsFromHelp(((Elvis.Zmq.Communicator)scpi).SendCommand("help?", 3, 3, 1));
            var immediateProperties = new List<BlockProperty>();
            var registeredProperties = new List<string>();
            // Unlike the file path, this keeps the existing dictionary, so BlockProperty objects
            // whose name is seen again are reused and updated in place.
            RegisterStateCommands(properties, registeredProperties, stateCommands);
            RegisterHelpCommands(properties, registeredProperties, helpCommands, scpi);
            UpdatePropertiesValueFromHost(immediateProperties, scpi);
            SanitizePropertiesChoices(immediateProperties);
            RemoveUnknownProperties(properties, registeredProperties);
            BlocksProperties = GroupPropertiesByBlocks(properties);
        }

        public ScpiCommand GetCommandsFromFile(string filePath)
        {
            return FileCleanupPattern.Replace(File.ReadAllText(filePath), string.Empty);
        }


        private void RemoveUnknownProperties(IDictionary<string, BlockProperty> properties, List<string> registerdProperties)
        {
            // The matches are copied with ToList before removal, because the dictionary cannot be
            // modified while it is being enumerated.
            properties.Where(property => !registerdProperties.Contains(property.Key)).ToList().ForEach(property => {
                properties.Remove(property.Key);
            });
        }
        private void RegisterStateCommands(IDictionary<string, BlockProperty> properties, List<string> registeredProperties, 
            ScpiCommand[] stateCommands)
        {
            foreach (var stateCommand in stateCommands)
            {
                // Only unfiltered setter lines that carry an argument become properties, and that
                // argument becomes their value.
                if (CommandNameFilter.IsMatch(stateCommand.Name) ||
                    stateCommand.Type != ScpiCommandType.Setter ||
                    stateCommand.Argument == null)
                    continue;

                if (!properties.ContainsKey(stateCommand.Name))
                    properties[stateCommand.Name] = new BlockProperty();
                var property = properties[stateCommand.Name];
                property.Name = stateCommand.Name;
                property.Value = stateCommand.Argument;
                // State entries start as ReadOnly; a matching setter in the help list later makes
                // them ReadWrite.
                property.Type = BlockPropertyType.ReadOnly;
                registeredProperties.Add(stateCommand.Name);
            }
        }


        private void RegisterHelpCommands(IDictionary<string, BlockProperty> properties, List<string> registeredProperties, 
            ScpiCommand[] helpCommands, Elvis.Scpi.Communicator scpi)
        {
            List<BlockProperty> immediateProperties = new List<BlockProperty>();
            var choicesProperties = new List<BlockProperty>();
            foreach (var helpCommand in helpCommands)
            {
                if (CommandNameFilter.IsMatch(helpCommand.Name))
                    continue;

                if (!properties.ContainsKey(helpCommand.Name))
                    properties[helpCommand.Name] = new BlockProperty();
                BlockPropertyType newType;
                BlockProperty property = properties[helpCommand.Name];
                // A name not yet registered becomes ReadOnly for a getter or WriteOnly for a
                // setter. Any other command type skips the rest of the loop, leaving an
                // unregistered entry that RemoveUnknownProperties deletes.
                if (!registeredProperties.Contains(helpCommand.Name)) 
                {
                    switch (helpCommand.Type)
                    {
                        case ScpiCommandType.Getter:
                            newType = BlockPropertyType.ReadOnly;
                            break;
                        case ScpiCommandType.Setter:
                            newType = BlockPropertyType.WriteOnly;
                            break;
                        default:
                            continue;
                    }
                    property.Name = helpCommand.Name;
                    property.Type = newType;
                    immediateProperties.Add(property);
                    properties[helpCommand.Name] = property;
                    registeredProperties.Add(helpCommand.Name);
                } 
                else if (property.Type == BlockPropertyType.WriteOnly && helpCommand.Type == ScpiCommandType.Getter ||
                         property.Type == BlockPropertyType.ReadOnly && helpCommand.Type == ScpiCommandType.Setter)
                {
                    property.Type = BlockPropertyType.ReadWrite;
                }
                // Each distinct non-empty setter argument is stored once as a choice for that
                // name.
                if (helpCommand.Type == ScpiCommandType.Setter && !string.IsNullOrEmpty(helpCommand.Argument))
                {
                    if (property.Choices == null)
                        property.Choices = new List<string>();
                    if (!property.Choices.Contains(helpCommand.Argument))
                        property.Choices.Add(helpCommand.Argument);
                    if (!choicesProperties.Contains(property))
                        choicesProperties.Add(property);
                }
            }
            // Reading runs after the loop, so choices found on later help lines are already
            // present and the read value is abbreviated to match them.
            UpdatePropertiesValueFromHost(immediateProperties, scpi);
            SanitizePropertiesChoices(choicesProperties);
        }


        private void UpdatePropertiesValueFromHost(ICollection<BlockProperty> properties, Elvis.Scpi.Communicator scpi)
        {
            foreach (var property in properties)
            {
                // WriteOnly and Histogram properties are not read. The read uses the "NAME?" query
                // built by BlockProperty.
                if (property.Type == BlockPropertyType.ReadOnly || property.Type == BlockPropertyType.ReadWrite)
                {
                    property.Value = property.Read((string command) => { return ((Elvis.Zmq.Communicator)scpi).SendCommand(command, 3, 3, 1); });
                    if (property.Choices != null)
                    {
                        property.Value = ScpiCommand.Abbreviate(property.Value).ToString();
                    }
                    if (HistogramPattern.IsMatch(property.Value))
                    {
                        property.Type = BlockPropertyType.Histogram;
                    }
                }
            }
        }


        private void SanitizePropertiesChoices(ICollection<BlockProperty> properties)
        {
            foreach (var property in properties)
            {
                // A property whose current non-empty value is not one of its choices loses its
                // choices, so the view shows a text box instead of a combo box. An empty or null
                // value keeps the choices.
                if (!string.IsNullOrEmpty(property.Value) && !property.Choices.Contains(property.Value))
                {
                    property.Choices = null;
                }
            }
        }


        private Dictionary<string, IReadOnlyList<BlockProperty>> GroupPropertiesByBlocks(
            IDictionary<string, BlockProperty> properties)
        {
            var groupedProperties = new Dictionary<string, IReadOnlyList<BlockProperty>>();
            foreach (var property in properties.Values)
            {
                // Names without a colon have the block name "", so they are grouped under the
                // empty key.
                string blockName = property.BlockName;
                if (!groupedProperties.ContainsKey(blockName))
                    groupedProperties[blockName] = new List<BlockProperty>();
                ((List<BlockProperty>)groupedProperties[blockName]).Add(property);
            }
            return groupedProperties;
        }

        private ScpiCommand[] ExtractCommandsFromHelp(string help)
        {
            var commands = new List<ScpiCommand>();
            var lines = help.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // we discard the first two lines
            for (int i = 2; i < lines.Length - 1; i++)
            {
                // The loop also stops before the last line. Each kept line is stripped of
                // surrounding whitespace, then of single quotes and commas, before it is parsed.
                commands.Add(ScpiCommand.Abbreviate(lines[i].Trim().Trim("',".ToCharArray())));
            }
            return commands.ToArray();
        }

        public IReadOnlyDictionary<string, IReadOnlyList<BlockProperty>> BlocksProperties { get; private set; }

        public IReadOnlyDictionary<string, BlockProperty> Properties { get { return properties; } }

        public Regex CommandNameFilter { get; set; }
    }
}
