/*
 * Offers completions for colon-separated command paths typed into a text box. Paths come from a
 * plain list or are flattened from an XML command tree. GetSuggestions splits the typed text on
 * ';' into earlier commands kept as a prelude, a context, and the part being typed. Digits are
 * swapped for '#' before matching so they line up with '#' slots in the stored paths, then put
 * back into each match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml.Linq;
using NLog;

namespace Util.AutoComplete_TextBox
{
    public class CommandSuggestionProvider : ISuggestionProvider
    {
        /// <summary>
        /// Stored full paths. A '#' in a path is a slot that typed numbers fill.
        /// </summary>
        private readonly List<string> possibleCommands;
        private readonly Logger logger;

        public CommandSuggestionProvider()
        {
            logger = LogManager.GetCurrentClassLogger();
            possibleCommands = new List<string>();
            LoadFromList(new List<string>() { "*IDN?", "HELP?" });
        }

        public void LoadFromXml(string xmlFileName)
        {
            try
            {
                // Only FileNotFoundException is caught here, so other load or XML errors reach the
                // caller.
                using var stream = Application.GetResourceStream(new Uri(xmlFileName, UriKind.Relative)).Stream;
                var xRoot = XElement.Load(stream);
                // The list is cleared only once the XML has loaded, so a missing resource leaves
                // the previous list, such as the two defaults, in place.
                possibleCommands.Clear();
                FillCommands("", xRoot.Elements("node"), 0);
            }
            catch (FileNotFoundException ex)
            {
                logger.Warn("ERROR creating the autocompletion list, xml file not found : " + ex.FileName);
            }

        }

        public void LoadFromList(List<string> suggestions)
        {
            possibleCommands.Clear();
            foreach (var suggestion in suggestions)
            {
                possibleCommands.Add(suggestion);
            }
        }

        /// <summary>
        /// Adds the path built so far, then recurses into children that have a "command" attribute,
        /// joined by ':' below the top level. Children without the attribute are skipped along with
        /// their whole subtree. A node MEAS with child VOLT# yields "", "MEAS" and "MEAS:VOLT#".
        /// </summary>
        private void FillCommands(string actStr, IEnumerable<XElement> children, int depth)
        {
            if (actStr == null)
                return;
            possibleCommands.Add(actStr);
            if (depth > 0)
                actStr = actStr + ":";
            foreach (var child in children)
            {
                var attribute = child.Attribute("command");
                if (attribute != null)
                    FillCommands(actStr + attribute.Value, child.Elements(), depth + 1);
            }
        }

        private bool IsNumber(char requestedChar)
        {
            return (requestedChar >= '0' && requestedChar <= '9');
        }

        /// <summary>
        /// True when the segment, ignoring surrounding spaces, starts with ':', meaning it is
        /// written from the root.
        /// </summary>
        private bool IsStepBackToRoot(string[] splitedFilter, int index)
        {
            return (splitedFilter[index].Trim().IndexOf(':') == 0);
        }

        /// <summary>
        /// Piece i of the '#'-split gets modifier i if there is one; otherwise it keeps its '#'
        /// unless it is the last piece. For example, "MEAS#:VOLT#" with ["2"] becomes
        /// "MEAS2:VOLT#". With no modifiers the command is returned unchanged.
        /// </summary>
        private string FormatCommand(string command, List<string> modifiers)
        {
            var retValue = "";
            var cleanedCommandSplit = command.Split('#');
            var actNumeric = 0;
            if (modifiers.Count > 0)
            {
                foreach (var cleanedCommand in cleanedCommandSplit)
                {
                    if (actNumeric >= modifiers.Count && actNumeric >= (cleanedCommandSplit.Length - 1))
                        retValue += cleanedCommand;
                    else if (actNumeric >= modifiers.Count)
                    {
                        retValue += cleanedCommand + "#";
                        actNumeric += 1;
                    }
                    else
                    {
                        retValue += cleanedCommand + modifiers[actNumeric];
                        actNumeric += 1;
                    }
                }
            }
            else
                return command;
            return retValue;
        }

        /// <summary>
        /// Drops the last node but always keeps the first, ending the result with ':'. "MEAS2:POW"
        /// gives "MEAS2:", and "MEAS" gives "MEAS:".
        /// </summary>
        private string FixContext(string context)
        {
            var splitedContext = context.Split(':');
            var retContext = "";
            for (var i = 0; i < Math.Max(1, splitedContext.Length - 1); i++)
                retContext += splitedContext[i] + ":";
            return retContext;
        }

        /// <summary>
        /// Every segment before the last is kept verbatim in the prelude and helps pick the
        /// context. Without any ';' the whole text is the filter, and context and prelude stay
        /// empty.
        /// </summary>
        private void ParseFilter(string rawFilter, out string context, out StringBuilder filter, out string prelude)
        {
            context = "";
            prelude = "";
            string partialFilter;
            // Remove stacked commands not to be parsed, and find out context : cmd1:subcmd1:subsubcmd1#;:cmd2:subcmd2#;:MEASUrement1:Maxpower
            var splitedFilter = rawFilter.Split(';');
            if (splitedFilter.Length > 1)
            {
                // Only non-root segments set this flag, so a later non-root segment can still
                // replace a context taken from a root segment.
                var isContextAlreadyHere = false;
                for (var i = 0; i < splitedFilter.Length - 1; i++)
                {
                    //if the command steps back to root, its first node becomes the context
                    if (IsStepBackToRoot(splitedFilter, i))
                        context = splitedFilter[i].Split(':')[1];
                        //if not, only the first such command is kept as context
                    else if (!isContextAlreadyHere)
                    {
                        context = splitedFilter[i];
                        isContextAlreadyHere = true;
                    }
                    //fill the prelude in with previous commands, because we want to keep them intact.
                    prelude += splitedFilter[i] + ";";
                }
                prelude += " ";
                //Last command need to be specially managed : if it begins with a ':' one need to step back to root (context = ""). Else one need to remove the last command in context
                if (IsStepBackToRoot(splitedFilter, splitedFilter.Length - 1))
                {
                    context = "";
                    // Keeps what follows the first ':'; the prelude gets that ':' back below.
                    partialFilter = splitedFilter[splitedFilter.Length - 1].Split(new[] { ':' }, 2)[1];
                    prelude += ":";
                }
                else if (splitedFilter[splitedFilter.Length - 1].IndexOf(' ') != 0)
                {
                    partialFilter = splitedFilter[splitedFilter.Length - 1];
                    // "MEAS2:POW;VO" gives context "MEAS2:", so VO is matched among the commands
                    // under MEAS2.
                    context = FixContext(context);
                }
                else // remove the space.
                {
                    // Only the first space is removed here; GetSuggestions trims any others for
                    // matching.
                    partialFilter = splitedFilter[splitedFilter.Length - 1].Split(new[] { ' ' }, 2)[1];
                    context = FixContext(context);
                }
            }
            else
                partialFilter = rawFilter;
            filter = new StringBuilder(partialFilter);
        }

        /// <summary>
        /// Each run of digits becomes one '#' and is collected in order, so "MEAS12:POW3" gives
        /// "MEAS#:POW#" and ["12", "3"]. indexCleaned steps back for each extra digit removed,
        /// because the builder shrinks.
        /// </summary>
        private void DiscrimineNumbers(string filter, out List<string> replacedValues, out string cleanedString)
        {
            var cleanedBuilder = new StringBuilder(filter);
            var numbers = new StringBuilder();
            replacedValues = new List<string>();
            var isNum = false;
            var index = 0;
            var indexCleaned = 0;
            while (index < filter.Length)
            {
                if (!isNum)
                {
                    if (IsNumber(filter[index]))
                    {
                        numbers.Append(filter[index]);
                        cleanedBuilder[indexCleaned] = '#';
                        isNum = true;
                    }
                }
                else
                {
                    if (IsNumber(filter[index]))
                    {
                        cleanedBuilder.Remove(indexCleaned, 1);
                        numbers.Append(filter[index]);
                        indexCleaned--;
                    }
                    else
                    {
                        isNum = false;
                        replacedValues.Add(numbers.ToString());
                        numbers.Clear();
                    }
                }
                index++;
                indexCleaned++;
            }
            // A run that reaches the end of the text is never closed inside the loop, so it is
            // added here.
            if (isNum)
                replacedValues.Add(numbers.ToString());
            cleanedString = cleanedBuilder.ToString();
        }

        /// <summary>
        /// Matches case-insensitively by prefix on the number-free forms. The context's numbers and
        /// then the typed ones fill the '#' slots, and the context is stripped from each match
        /// because the prelude already holds it.
        /// </summary>
        public IEnumerable GetSuggestions(string filter)
        {
            var retList = new ObservableCollection<string>();
            string context;
            StringBuilder partialFilter;
            string prelude;
            ParseFilter(filter, out context, out partialFilter, out prelude);
            List<string> partialFilterNumbers;
            DiscrimineNumbers(partialFilter.ToString(), out partialFilterNumbers, out filter);
            List<string> contextNumbers;
            DiscrimineNumbers(context, out contextNumbers, out context);
            // Context numbers go first because the context forms the start of every matching path.
            var numbers = contextNumbers.Concat(partialFilterNumbers).ToList();
            // Length of the context with its numbers put back, which is how many characters each
            // formatted match loses at the front.
            var typedContextLength = FormatCommand(context, contextNumbers).Length;
            foreach (var str in possibleCommands)
                if (str.IndexOf(context + filter.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                    retList.Add(prelude + FormatCommand(str, numbers).Remove(0, typedContextLength));
            return retList;
        }
    }
}
