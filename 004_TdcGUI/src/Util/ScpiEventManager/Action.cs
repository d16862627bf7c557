/*
 * Three kinds of action share one Fire signature that takes a parameter dictionary and extra
 * arguments. ActionScpi substitutes parameters into its command text, sends it through a
 * ScpiCommunicator passed as the first argument, and can parse the reply with a parser chosen by
 * name. ActionSetParameter writes into the dictionary, so later SCPI actions given the same
 * dictionary see the new value. ActionSubEvent only returns an event id.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sprache;
using TdcGUI;

namespace Util.ScpiEventManager
{
    public abstract class Action
    {
        /// <summary>
        /// The returned string depends on the subclass: the communicator's reply, "" or null, or an
        /// event id.
        /// </summary>
        public abstract string Fire(Dictionary<string, string> parameters = null, params object[] args);
    }

    public class ActionScpi : Action
    {
        private readonly Logger logger;
        public readonly string ScpiCode;
        /// <summary>
        /// Name that selects the reply parser in ParseMessage; an empty name means the error
        /// filter.
        /// </summary>
        public readonly string ScpiParser;

        public ActionScpi(string scpiCode, string scpiParser)
        {
            logger = LogManager.GetCurrentClassLogger();
            ScpiCode = scpiCode;
            ScpiParser = scpiParser;
        }

        public override string Fire(Dictionary<string, string> parameters = null, params object[] args)
        {
            return Fire(false, parameters, args);
        }

        public string Fire(bool muteScpiLogger, Dictionary<string, string> parameters = null, params object[] args)
        {
            // The communicator must be the first argument; otherwise the string "error" comes back
            // instead of a reply.
            var com = args[0] as ScpiCommunicator;
            if (com == null)
                return "error";
            var actualCommand = GetActualCommand(parameters);
            logger.Trace("Sending : " + actualCommand);
            return com.SendCommand(actualCommand, muteScpiLogger);
        }

        public object ParseMessage(string message)
        {
            object parseResult;
            // Parser names are matched exactly, case included, and an unknown name returns the raw
            // message.
            switch (ScpiParser)
            {
                case "":
                    parseResult = ResponseParser.ErrorFilter(message);
                    break;
                case "string":
                    parseResult = message;
                    break;
                case "bool":
                    parseResult = ResponseParser.BooleanParser.Parse(message);
                    break;
                case "number":
                    parseResult = ResponseParser.NumberParser.Parse(message);
                    break;
                case "int":
                    parseResult = ResponseParser.IntParser.Parse(message);
                    break;
                case "double":
                    parseResult = ResponseParser.DoubleParser.Parse(message);
                    break;
                case "timebase":
                    parseResult = ResponseParser.TimebaseParser.Parse(message);
                    break;
                case "vector_int":
                    parseResult = ResponseParser.IntVectorParser.Parse(message);
                    break;
                case "vector_double":
                    parseResult = ResponseParser.DoubleVectorParser.Parse(message);
                    break;
                case "vector_string":
                    parseResult = ResponseParser.StringVectorParser.Parse(message);
                    break;
                default:
                    parseResult = message;
                    logger.Warn("Parsing Error: parser " + ScpiParser + " not defined.");
                    break;
            }
            return parseResult;
        }

        public object FireAndParse(bool muteScpiLogger, Dictionary<string, string> parameters = null, params object[] args)
        {
            var message = Fire(muteScpiLogger, parameters, args);
            return ParseMessage(message);
        }

        /// <summary>
        /// Replacement repeats until nothing changes, so a parameter value that contains another
        /// key is expanded as well; it stops after one pass per parameter, so a value that
        /// contains its own key is expanded once at each pass and does not grow forever.
        /// </summary>
        public string GetActualCommand(Dictionary<string, string> parameters = null)
        {
            var actualCommand = ScpiCode;
            if (parameters != null)
            {
                string previousCommand;
                var passes = 0;
                do
                {
                    previousCommand = actualCommand;
                    // Keys are replaced ordinally in the dictionary's enumeration order. With
                    // {"$B":"7", "$A":"$B"} visited in that order, "SET $A" becomes "SET $B" in
                    // the first pass and "SET 7" in the second.
                    actualCommand = parameters.Aggregate(actualCommand, (current, parameter) => current.Replace(parameter.Key, parameter.Value));
                } while (actualCommand != previousCommand && ++passes < parameters.Count);
            }
            return actualCommand;
        }
    }

    public class ActionSetParameter : Action
    {
        public readonly string ParamName;
        public readonly string ParamValue;

        public ActionSetParameter(string name, string value)
        {
            ParamName = name;
            ParamValue = value;
        }

        public override string Fire(Dictionary<string, string> parameters = null, params object[] args)
        {
            // Without a dictionary nothing is stored, and null is returned instead of "".
            if (parameters == null)
                return null;
            // An existing name is overwritten with the literal value. Only a new name can copy
            // another parameter's value, when ParamValue is itself a key: with {"x":"5"}, setting
            // y to "x" adds y = "5".
            if (parameters.ContainsKey(ParamName))
                parameters[ParamName] = ParamValue;
            else if (parameters.ContainsKey(ParamValue))
                parameters.Add(ParamName, parameters[ParamValue]);
            else
                parameters.Add(ParamName, ParamValue);
            return "";
        }
    }

    public class ActionSubEvent : Action
    {
        public readonly string EventId;

        public ActionSubEvent(string eventId)
        {
            EventId = eventId;
        }

        /// <summary>
        /// Leaves parameters and args untouched and only hands back the id.
        /// </summary>
        public override string Fire(Dictionary<string, string> parameters = null, params object[] args)
        {
            return EventId;
        }
    }
}
