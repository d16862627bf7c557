/*
 * Keeps named events, each an ordered list of actions, and runs them. SCPI actions are sent
 * through the shared communicator and their non-empty responses are collected. Sub-event actions
 * recurse into another event, and parameter actions act on the arguments dictionary.
 * EventsCommands walks the same lists without sending anything, to gather the distinct abbreviated
 * command names. An event must be created before actions can be added to it, and Concat merges two
 * handlers into a new one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using ScpiUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Restricted;
using TdcGUI;

namespace Util.ScpiEventManager
{

  public class EventHandler
  {
    readonly NLog.Logger logger;

    /// <summary>
    /// Maps each event id to its actions in run order; a list passed to CreateEvent is stored as
    /// given.
    /// </summary>
    private Dictionary<string, List<Action>> eventList;

    ScpiCommunicator scpiCommunicator;

    /// <summary>
    /// The communicator may be null here and set later; it is read on each trigger, so replacing it
    /// affects only later SCPI sends.
    /// </summary>
    public EventHandler(ScpiCommunicator scpiCommunicator = null)
    {
      logger = LogManager.GetCurrentClassLogger();

      eventList = new Dictionary<string, List<Action>>();

      this.scpiCommunicator = scpiCommunicator;
    }

    public void SetScpiCommunicator(ScpiCommunicator scpiCommunicator)
    {
      this.scpiCommunicator = scpiCommunicator;
    }

    public void CreateEvent(string eventId, List<Action> actionList = null)
    {
      // A duplicate id is ignored and the existing list is kept.
      if (eventList.ContainsKey(eventId)) return;

      eventList.Add(eventId, actionList ?? new List<Action>());
    }

    public void AddAction(string eventId, Action action)
    {
      // Actions for an unknown id are dropped silently, so CreateEvent must come first.
      if (!eventList.ContainsKey(eventId)) return;

      eventList[eventId].Add(action);
    }

    public void RemoveEvent(string eventId)
    {
      eventList.Remove(eventId);
    }

    public ArrayList TriggerEvent(string eventId, Dictionary<string, string> args = null, bool muteScpiLogger = false)
    {
      // An unknown id gives null rather than an empty list, which is why the sub-event branch
      // falls back with ??.
      if (!eventList.ContainsKey(eventId)) return null;

      var results = new ArrayList();
      foreach (var e in eventList[eventId])
      {
        // Types are matched exactly, so a subclass of these action types falls through to the
        // error branch.
        if (e.GetType() == typeof(ActionScpi))
        {
          var response = (e as ActionScpi).FireAndParse(muteScpiLogger, args, scpiCommunicator);

          //we dont want empty strings stored, they are useless
          if (!response.GetType().Equals(typeof(string)))
          {
            results.Add(response);
          }
          else if (response.GetType().Equals(typeof(string)) && !string.IsNullOrEmpty((string)response))
          {
            results.Add(response);
          }

          logger.Trace($"scpi command {e} sent");
        }
        else if (e.GetType() == typeof(ActionSubEvent))
        {
          // The sub-action's Fire(null) gives the nested event id. The same parameters dictionary
          // is passed down to the nested event; an unknown nested id adds nothing.
          var subEventResults = TriggerEvent(e.Fire(null), args, muteScpiLogger);
          results.AddRange(subEventResults ?? new ArrayList());
          logger.Trace("sub event " + e.Fire(null)+" triggered");
        }
        else if (e.GetType() == typeof(ActionSetParameter))
        {
          logger.Trace("adding parameter \"" + ((ActionSetParameter)e).ParamName + "\" = \"" + ((ActionSetParameter)e).ParamValue + "\" triggered");
          // Fire gets the same args dictionary that the later actions in this list receive.
          e.Fire(args);
        }
        else
        {
          // The error text goes into the results alongside real responses instead of being thrown.
          results.Add("Error: unknown action type" + e.GetType());
          logger.Warn($"unknown action type {e.GetType()} triggered");
        }
      }

      logger.Trace("result is of size " + results.Count);
      return results;
    }

		public string[] EventsCommands(Dictionary<string, string> args, params string[] eventsNames)
		{
			ScpiCommand commands = "";

			eventsNames.SafeForEach(eventName =>
			{
				commands += EventCommands(eventName, args);
			});

      var result = new HashSet<string>();

      // The HashSet drops repeated names, so a command that appears in two events yields one
      // entry.
      foreach (var c in commands.Split())
      {
        result.Add(c.Name);
      }

			return result.ToArray();
		}

    private ScpiCommand EventCommands(string eventId, Dictionary<string, string> parameters = null)
    {
      if (!eventList.ContainsKey(eventId)) return null;
      // A null dictionary becomes an empty one, so command substitution and parameter actions get
      // a non-null dictionary, and that same dictionary is passed to nested events.
      parameters = parameters ?? new Dictionary<string, string>();

			ScpiCommand result = "";
      foreach (var e in eventList[eventId])
      {
        if (e.GetType() == typeof(ActionScpi))
        {
          result += ScpiCommand.Abbreviate(((ActionScpi)e).GetActualCommand(parameters));
        }
        else if (e.GetType() == typeof(ActionSubEvent))
        {
          result += EventCommands(e.Fire(null), parameters);
        }
        else if (e.GetType() == typeof(ActionSetParameter))
        {
          // Parameter actions run in list order against the shared dictionary; action types not
          // matched here are skipped without error.
          e.Fire(parameters);
        }
      }

      return result;
    }

    public EventHandler Concat(EventHandler eventHandler)
    {
      // This handler's communicator wins, and the other's is used only when this one is null.
      var eh = new EventHandler(scpiCommunicator ?? eventHandler.scpiCommunicator);
      // An id defined in both keeps this handler's list, as CreateEvent keeps the existing one.
      // Lists are shared, not copied, so AddAction on either handler changes the merged one.
      eh.eventList = eventList.
        Union(eventHandler.eventList.Where(x => !eventList.ContainsKey(x.Key))).
        ToDictionary(x => x.Key, x => x.Value);

      return eh;
    }
  }
}
