/*
 * Configures a pulse generator block and its companion internal trigger generator from an
 * MPulseDataModel. Block Number emits the pulse train, and block Number + 4 runs freely at
 * Model.Period to clock it in internal-trigger mode. PushAll calls PushInit, which initializes
 * both blocks and then calls PushTrigger to route the trigger. The single-value pushes each update
 * one parameter, and nothing is pulled.
 */
using System;

namespace TdcGUI {
	using System.Collections.Generic;
	using Util.ScpiEventManager;

	public class MPulseTransceiver : IPulseTransceiver {
		/// <summary>
		/// For Number 1 this is block 5; for Number 4 it is block 8.
		/// </summary>
		private int InternalTriggerNumber => Number + 4;

		public MPulseTransceiver(int number) {
			Number = number;
			IsActive = true;
		}
		public void PullAll() {
		}
		/// <summary>
		/// Has no gate of its own; PushInit applies the IsActive and licensing check.
		/// </summary>
		public void PushAll() {
			PushInit();
		}
		public void PushInit() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// Sends pulse count, pulse period and pulse width for the output block, with times in
			// picoseconds.
			EventHandler.TriggerEvent("GUI_Generator_Init", new Dictionary<string, string>() {
					{ "$blockNumber", string.Format("{0}", Number) },
					{ "$pnum", string.Format("{0}", this.Model.PulseNumber) },
					{ "$pper", string.Format("{0}", this.Model.PulsePeriod.TimeValueToPicoseconds()) },
					{ "$pwid", string.Format("{0}", this.Model.PulseWidth.TimeValueToPicoseconds()) }
			});
			
			// The companion block repeats without end ("INF") at the outer Period with a fixed
			// width string. It must be set up before PushTrigger points block Number at it.
			EventHandler.TriggerEvent("GUI_Generator_Init", new Dictionary<string, string>() {
					{ "$blockNumber", string.Format("{0}", InternalTriggerNumber) },
					{ "$pnum", "INF" },
					{ "$pper", string.Format("{0}", this.Model.Period.TimeValueToPicoseconds()) },
					{ "$pwid", "4000" }
			});

			PushTrigger();
		}
		public void PushTrigger() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// INT: block N + 4 is set to trigger internally, and block N triggers from source
			// "GEN" + (N + 4), e.g. "GEN6" for Number 2. EXT: block N triggers from
			// Trigger.ScpiSource. Both send the trigger delay in picoseconds; any other mode sends
			// nothing.
			switch (this.Model.Trigger.Mode) {
				case TriggerMode.INT:
					EventHandler.TriggerEvent("GUI_Generator_InternalTrigger", new Dictionary<string, string>() {
					{ "$blockNumber", string.Format("{0}", InternalTriggerNumber) },
				});

					EventHandler.TriggerEvent("GUI_Generator_ExternalTrigger", new Dictionary<string, string>() {
					{ "$blockNumber", string.Format("{0}", Number) },
					{ "$trig", string.Format("GEN{0}", InternalTriggerNumber) },
					{ "$delay", string.Format("{0}", this.Model.Trigger.Delay.TimeValueToPicoseconds()) }
				});
					break;
				case TriggerMode.EXT:
					EventHandler.TriggerEvent("GUI_Generator_ExternalTrigger", new Dictionary<string, string>() {
					{ "$blockNumber", string.Format("{0}", Number) },
					{ "$trig", string.Format("{0}", this.Model.Trigger.ScpiSource) },
					{ "$delay", string.Format("{0}", this.Model.Trigger.Delay.TimeValueToPicoseconds()) }
				});
					break;
			}
		}
		public void PushPeriod() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// Changes the companion block's period, not the pulse period of block Number.
			EventHandler.TriggerEvent("GUI_Gen_Period", new Dictionary<string, string>() {
				{ "$blockNumber", InternalTriggerNumber.ToString() },
				{ "$value", this.Model.Period.TimeValueToPicoseconds().ToString() }
			});
		}
		public void PushPulseWidth() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// Pulse width and pulse number address block Number itself.
			EventHandler.TriggerEvent("GUI_Gen_Pulse_Width", new Dictionary<string, string>() {
				{ "$blockNumber", Number.ToString() },
				{ "$value", this.Model.PulseWidth.TimeValueToPicoseconds().ToString() }
			});
		}
		public void PushPulseNumber() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			EventHandler.TriggerEvent("GUI_Gen_Pulse_Number", new Dictionary<string, string>() {
				{ "$blockNumber", Number.ToString() },
				{ "$value", this.Model.PulseNumber.ToString() }
			});
		}
		/// <summary>
		/// This uses the same GUI_Gen_Period event as PushPeriod, which sets the period of the
		/// internal trigger block N + 4 instead.
		/// </summary>
		public void PushPulsePeriod() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			EventHandler.TriggerEvent("GUI_Gen_Period", new Dictionary<string, string>() {
				{ "$blockNumber", Number.ToString() },
				{ "$value", this.Model.PulsePeriod.TimeValueToPicoseconds().ToString() }
			});
		}

		public int Number { get; private set; }
		public EventHandler EventHandler { get; set; }
		public MPulseDataModel Model { get; set; }
		public bool IsActive { get; set; }
		public bool CommandsAreLicensed { get; set; }
		public string[] GetInvolvedCommands() {
			// All six events are expanded with $blockNumber set to Number only.
			return EventHandler.EventsCommands(args: new() {
				{ "$blockNumber", Number.ToString() }
			}, eventsNames: new[] {
				"GUI_Gen_Period",
				"GUI_Gen_Pulse_Width",
				"GUI_Gen_Pulse_Number",
				"GUI_Generator_ExternalTrigger",
				"GUI_Generator_InternalTrigger",
				"GUI_Generator_Init"
			});
		}
	}
}
