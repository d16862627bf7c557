/*
 * Sends one input channel's settings from its InputDataModel to the instrument and reads back the
 * DNL warning flag. Number selects the channel: enable, threshold, edge and integration-time
 * events carry it in the event name. Delay and shaping pass it as $blockNumber and switch to
 * start-specific events when Number is 0. PushAll pushes enable, threshold, edge, delay and
 * shaping in that order, and each step re-checks IsActive and CommandsAreLicensed.
 */
using System;
using System.Linq;

namespace TdcGUI {
	using System.Collections.Generic;
	using Util.ScpiEventManager;

	public class InputTransceiver : IBaseTransceiver {
		public InputTransceiver(int number) {
			Number = number;
			IsActive = true;
		}
		/// <summary>
		/// Checks only licensing; PullDnlWarning then also checks IsActive.
		/// </summary>
		public void PullAll() {
			if (!CommandsAreLicensed) {
				return;
			}

			PullDnlWarning();
		}
		public void PullDnlWarning() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// The event takes no channel argument, so every instance reads and stores the same
			// flag.
			InputDataModel.ShowDnlWarning = System.Convert.ToBoolean(EventHandler.TriggerEvent("GUI_Get_DNL_Warning", null, true)[0]);
		}
		public void PushAll() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}
			
			PushIsEnabled();
			PushThreshold();
			PushEdge();
			PushDelay();
			PushIsShaped();
		}
		public void PushIsEnabled() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// For Number 3 this fires "GUI_Ch3"; the value is sent as ON or OFF.
			EventHandler.TriggerEvent($"GUI_Ch{Number}", new Dictionary<string, string> {
				{ "$value", InputDataModel.IsEnabled.Value ? "ON" : "OFF" }
			});
		}
		public void PushThreshold() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			EventHandler.TriggerEvent($"GUI_Ch{Number}_Thre", new Dictionary<string, string> {
				{"$value", InputDataModel.Threshold.ToString() }
			});
		}
		/// <summary>
		/// Not part of PushAll; the caller supplies the value, which is sent as an integer.
		/// </summary>
		public void PushIntegrationTime(int integrationTime) {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			EventHandler.TriggerEvent($"GUI_SetCh{Number}IntegrationTime", new Dictionary<string, string> {
				{"$value", integrationTime.ToString() }
			});
		}
		public void PushEdge() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// An edge other than RISING or FALLING leaves this empty, and an empty value is sent.
			var edge = "";
			switch (InputDataModel.Edge) {
				case EdgeType.RISING:
					edge = "RISI";
					break;
				case EdgeType.FALLING:
					edge = "FALL";
					break;
			}

			EventHandler.TriggerEvent($"GUI_Ch{Number}_Edge", new Dictionary<string, string> {
				{"$value", edge }
			});
		}
		public void PushDelay() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// The delay is converted to picoseconds before sending.
			EventHandler.TriggerEvent(SetDelayGuiEvent, new Dictionary<string, string>() {
				{ "$blockNumber", Number.ToString() },
				{ "$value", InputDataModel.Delay.TimeValueToPicoseconds().ToString() },
			});
		}
		public void PushIsShaped() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			var gui_command = InputDataModel.IsShaped ? SetShapedGuiEvent : SetUnshapedGuiEvent;

			EventHandler.TriggerEvent(gui_command, new Dictionary<string, string> {
				{ "$blockNumber", Number.ToString() }
			});
		}

		public int Number { get; private set; }
		public InputDataModel InputDataModel { get; set; }
		public EventHandler EventHandler { get; set; }
		public bool IsActive { get; set; }
		/// <summary>
		/// Two lookups are needed because delay and shaping events are expanded through
		/// $blockNumber, while the others are already channel-specific by name; the HashSet merges
		/// them.
		/// </summary>
		public string[] GetInvolvedCommands() {
			var hash = new System.Collections.Generic.HashSet<string>();

			hash.UnionWith(EventHandler.EventsCommands(args: new() {
				{"$blockNumber", Number.ToString() }
			}, eventsNames: new[] {
				SetDelayGuiEvent,
				SetShapedGuiEvent,
				SetUnshapedGuiEvent
			}));

			hash.UnionWith(EventHandler.EventsCommands(args: null, eventsNames: new[] {
				$"GUI_Ch{Number}",
				$"GUI_Ch{Number}_Thre",
				$"GUI_Ch{Number}_Edge",
				$"GUI_SetCh{Number}IntegrationTime",
				"GUI_Get_DNL_Warning",
			}));

			return hash.ToArray();
		}

		/// <summary>
		/// Number 0 is the start input and uses Start events; any other number uses the shared
		/// Input events.
		/// </summary>
		private string SetShapedGuiEvent => (Number == 0) ? "GUI_SetStartShaped" : "GUI_SetInputShaped";
		private string SetUnshapedGuiEvent => (Number == 0) ? "GUI_SetStartUnshaped" : "GUI_SetInputUnshaped";
		private string SetDelayGuiEvent => (Number == 0) ? "GUI_SetStartDelay" : "GUI_SetInputDelay";

		public bool CommandsAreLicensed { get; set; }
	}
}
