/*
 * Wraps SCPI command text: the constructor normalizes line breaks and outer separators, rejects
 * non-ASCII input and, for a single command, records header name, argument and whether it is a
 * query. Static helpers join commands with ";:", expand a sequence into absolute commands, regroup
 * those by shared header path and strip lowercase from headers. Each result is converted back from
 * a string, so it is normalized and classified again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ScpiUtils
{
    /// <summary>
    /// Getter is the zero value, so a command with no words keeps it as Type.
    /// </summary>
    public enum ScpiCommandType
    {
        Getter,
        Setter,
        SequenceOfCommands
    }

    public class ScpiCommand
    {
        /// <summary>
        /// Normalized text returned by ToString and consumed by Split and Abbreviate.
        /// </summary>
        private readonly string command;
        public ScpiCommand(string command)
        {
            // The parameter hides the field, so this rewrites the local text; "VOLT 1\n  :OUTP ON"
            // becomes "VOLT 1;:OUTP ON".
            command = Trim(BlankLinePattern.Replace(command, ";:"));
            if (!ValidCommandPattern.IsMatch(command))
            {
                throw new InvalidScpiCommandException();
            }
            // Text holding "; *:" is several root-level commands, so it gets no Name or Argument.
            if (SplitPattern.IsMatch(command))
            {
                Name = null;
                Argument = null;
                Type = ScpiCommandType.SequenceOfCommands;
            }
            else
            {
                var words = command.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                switch (words.Length)
                {
                    case 0:
                        this.command = command;
                        return;
                    case 1:
                        {
                            break;
                        }
                    // Later words are rejoined with single spaces, so "VOLT 1,  2" gives Argument
                    // "1, 2".
                    default:
                        {
                            var arguments = new List<string>(words);
                            arguments.RemoveAt(0);
                            Argument = string.Join(" ", arguments);
                            break;
                        }
                }
                // "MEAS:VOLT?" gives Name "MEAS:VOLT" and Type Getter; without "?" it is a Setter.
                Name = words[0].TrimEnd("?".ToCharArray());
                Type = words[0].EndsWith("?") ? ScpiCommandType.Getter : ScpiCommandType.Setter;
            }
            this.command = command;
        }

        public string Name { get; private set; }

        public string Argument { get; private set; }

        public ScpiCommandType Type { get; private set; }

        public static implicit operator string(ScpiCommand command)
        {
            if (command == null)
            {
                return null;
            }
            return command.ToString();
        }

        /// <summary>
        /// Every string assigned to a ScpiCommand goes through the constructor, so it can throw
        /// InvalidScpiCommandException; null stays null.
        /// </summary>
        public static implicit operator ScpiCommand(string command)
        {
            if (command == null)
            {
                return null;
            }
            return new ScpiCommand(command);
        }

        public static ScpiCommand operator +(ScpiCommand c1, ScpiCommand c2)
        {
            return c1.Join(c2);
        }

        private static readonly Regex BlankLinePattern = new Regex(@"(?:\r?\n|\r)+\s*(?:\s+(?:\r?\n|\r))*:?", RegexOptions.Compiled | RegexOptions.Multiline);
        private static readonly Regex SplitPattern = new Regex(@"; *:", RegexOptions.Compiled);
        private static readonly Regex AbbreviatePattern = new Regex(@"[a-z]", RegexOptions.Compiled);
        /// <summary>
        /// Matches each header: the first non-space run at the start or after a semicolon.
        /// </summary>
        private static readonly Regex HeaderPattern = new Regex(@"(?<=^|;)\s*[^\s;]+", RegexOptions.Compiled);
        private static readonly Regex ValidCommandPattern = new Regex(@"^[\x00-\x7F]*$", RegexOptions.Compiled);

        public static string Trim(string command)
        {
            return command.Trim(';', ':', ' ', '\n').TrimStart(':', ' ');
        }

        /// <summary>
        /// Each command's text is joined with ";:", so Join("VOLT 1", "OUTP ON") gives the sequence
        /// "VOLT 1;:OUTP ON".
        /// </summary>
        public static ScpiCommand Join(params ScpiCommand[] commands)
        {
            return string.Join<ScpiCommand>(";:", commands);
        }

        /// <summary>
        /// Relative commands after ";" inherit the header path before the last colon: "SOUR:VOLT
        /// 1;CURR 2;:OUTP ON" gives "SOUR:VOLT 1", "SOUR:CURR 2" and "OUTP ON"; the leading colon
        /// added here is trimmed on conversion.
        /// </summary>
        public static ScpiCommand[] Split(ScpiCommand command)
        {
            var list = new List<ScpiCommand>();
            foreach (var multiCommand in SplitPattern.Split(command))
            {
                var prefix = "";
                foreach (var simpleCommand in multiCommand.Trim().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    list.Add(prefix + ":" + simpleCommand);
                    var header = simpleCommand.Trim().Split(' ')[0];
                    if (header.Contains(":"))
                    {
                        // Paths accumulate: after "A:B" then "C:D", later parts get ":A:C".
                        prefix += ":" + header.Substring(0, header.LastIndexOf(':'));
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// "SOUR:VOLT 1", "SOUR:CURR 2", "OUTP ON" regroup as "SOUR:VOLT 1;CURR 2;:OUTP ON"; an
        /// empty command yields empty text.
        /// </summary>
        public static ScpiCommand Reduce(ScpiCommand command)
        {
            string prefix = "";
            var group = new List<string>();
            var list = new List<ScpiCommand>();
            foreach (var subcommand in command.Split())
            {
                var cmd = (string)subcommand;
                // The path runs up to and including the header's last colon; while it extends the
                // previous path, the part is shortened and chained with ";".
                var path = cmd.Substring(0, cmd.Split(' ')[0].LastIndexOf(':') + 1);
                if (path.StartsWith(prefix))
                {
                    group.Add(cmd.Remove(0, prefix.Length));
                }
                else
                {
                    // A path off the previous one closes the group and starts a new one written in
                    // full.
                    list.Add(string.Join(";", group));
                    group = new List<string> { cmd };
                }
                prefix = path;
            }
            list.Add(string.Join(";", group));
            return Join(list.ToArray());
        }

        public static ScpiCommand Abbreviate(ScpiCommand cmd)
        {
            // Deletes the lowercase letters of each header, so "MEASure:VOLTage? 1e-9" becomes
            // "MEAS:VOLT? 1e-9"; arguments are kept. The result is parsed again.
            return new ScpiCommand(HeaderPattern.Replace(cmd.command, header => AbbreviatePattern.Replace(header.Value, "")));
        }

        public ScpiCommand Join(ScpiCommand command)
        {
            return Join(new ScpiCommand[] { this, command });
        }

        public ScpiCommand[] Split()
        {
            return Split(this);
        }

        public ScpiCommand Reduce()
        {
            return Reduce(this);
        }

        public ScpiCommand Abbreviate()
        {
            return Abbreviate(this);
        }

        public override string ToString()
        {
            return command;
        }
    }
}
