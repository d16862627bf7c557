using ScpiUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TdcGUI
{
    /// <summary>
    /// Dedicated class for license checking.
    /// </summary>
    public static class LicenseChecker
    {
        /// <summary>
        /// License changed event
        /// </summary>
        public static event EventHandler LicenseChanged;

        /// <summary>
        /// Currently available commands
        /// </summary>
        private static HashSet<string> AvailableCommands;

        /// <summary>
        /// Update installed soft help and check commands availability.
        /// </summary>
        public static void CheckLicensing()
        {
            HashSet<string> commands = new HashSet<string>();
            foreach (string fullString in InfoTransceiver.Instance.GetFullHelp())
            {
                // Implicit conversion from the help line; commands are compared by their
                // abbreviated name.
                ScpiCommand command = fullString;
                commands.Add(command.Abbreviate().Name);
            }

            // check commands availability changed
            bool changed = AvailableCommands == null || !AvailableCommands.SequenceEqual(commands);
            if (changed)
            {
                AvailableCommands = commands;
                LicenseChanged?.Invoke(null, new EventArgs());
            }
        }

        /// <summary>
        /// Check availability of a given set of commands
        /// </summary>
        public static void CheckCommandsAvailability(IBaseTransceiver transceiver)
        {
            IEnumerable<string> commands = transceiver.GetInvolvedCommands();

            // Check if currently available command set contains the one needed.
            transceiver.CommandsAreLicensed = AvailableCommands?.IsSupersetOf(commands) ?? false;
        }
    }
}
