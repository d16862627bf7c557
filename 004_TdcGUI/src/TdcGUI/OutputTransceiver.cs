/*
 * Pushes one output's settings from its OutputDataModel to the instrument, always addressing the
 * output through $blockNumber = Number. PushAll sends enable, voltage level, pulse enable, pulse
 * width, delay and source in that order, and each step is gated again by IsActive and
 * CommandsAreLicensed. Nothing is pulled. Voltage and source throw for values they do not map,
 * which stops PushAll at that step after the earlier events were already sent.
 */
using System;
using System.Linq;

namespace TdcGUI {
	using System.Collections.Generic;
	using Util.ScpiEventManager;

	public class OutputTransceiver : IBaseTransceiver {
		public OutputTransceiver(int number) {
			Number = number;
			IsActive = true;
		}
		public void PullAll() {
		}
		public void PushAll() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			PushIsEnabled();
			PushVoltage();
			PushIsOutputPulseEnabled();
			PushOuputPulseWidth();
			PushOutputDelay();
			PushOutputSource();
		}
		public void PushIsEnabled() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// Sends ON or OFF from IsEnabled for this output block.
			EventHandler.TriggerEvent("GUI_Out", args: new Dictionary<string, string>() {
				{"$blockNumber", Number.ToString() },
				{"$value", OutputDataModel.IsEnabled.Value ? "ON" : "OFF" }
			});
		}
		public void PushIsOutputPulseEnabled() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// The pulse is switched ON when either IsOutputPulseEnabled or IsOutputPulseForced is
			// true, and OFF only when both are false.
			EventHandler.TriggerEvent("GUI_Out_Pulse", args: new Dictionary<string, string>() {
				{"$blockNumber", Number.ToString() },
				{ "$value", (OutputDataModel.IsOutputPulseEnabled.Value || OutputDataModel.IsOutputPulseForced.Value) ? "ON" : "OFF" }
			});
		}
		public void PushOuputPulseWidth() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// The width is converted to picoseconds before sending.
			EventHandler.TriggerEvent("GUI_Out_Pulse_Width", new Dictionary<string, string>() {
				{ "$blockNumber", Number.ToString() },
				{ "$value", OutputDataModel.OutputPulseWidth.TimeValueToPicoseconds().ToString() }
			});
		}
		public void PushOutputSource() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// Generator1 to Generator4 map to source numbers 9 to 12 in order; any other source
			// throws before an event is fired.
			int sourceIndex = 0;
			switch (OutputDataModel.OutputSource) {
				case OutputSource.Generator1:
					sourceIndex = 9;
					break;
				case OutputSource.Generator2:
					sourceIndex = 10;
					break;
				case OutputSource.Generator3:
					sourceIndex = 11;
					break;
				case OutputSource.Generator4:
					sourceIndex = 12;
					break;
				default:
					throw new System.NotImplementedException("Unimplemented output source.");
			}
			EventHandler.TriggerEvent("GUI_Out_Source", new Dictionary<string, string>() {
				{ "$blockNumber", Number.ToString() },
				{ "$sourceNumber", sourceIndex.ToString() }
			});
		}
		public void PushVoltage() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			string voltage = "";
			// Only NIM and TTL are sent. Since this runs second in PushAll, a throw here leaves
			// pulse, width, delay and source unsent.
			switch (OutputDataModel.Voltage) {
				case VoltageType.NIM:
					voltage = "NIM";
					break;
				case VoltageType.TTL:
					voltage = "TTL";
					break;
				default:
					throw new NotImplementedException($"Voltage type {OutputDataModel.Voltage} not implemented");
			}

			EventHandler.TriggerEvent("GUI_Out_Mode", new Dictionary<string, string>() {
				{ "$blockNumber", Number.ToString() },
				{ "$value", voltage },
			});
		}
		public void PushOutputDelay() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// The delay is converted to picoseconds, like the pulse width.
			EventHandler.TriggerEvent("GUI_Out_OutputDelay", new Dictionary<string, string>() {
				{ "$blockNumber", Number.ToString() },
				{ "$value", OutputDataModel.OutputDelay.TimeValueToPicoseconds().ToString() }
			});
		}

		public int Number { get; private set; }
		public OutputDataModel OutputDataModel { get; set; }
		public EventHandler EventHandler { get; set; }
		public bool IsActive { get; set; }
		public bool CommandsAreLicensed { get; set; }
		public string[] GetInvolvedCommands() {
			var hash = new System.Collections.Generic.HashSet<string>();

			// All six events use the same $blockNumber; the HashSet removes repeated commands.
			hash.UnionWith(EventHandler.EventsCommands(args: new() {
				{ "$blockNumber", Number.ToString() }
			}, eventsNames: new[] {
				"GUI_Out",
				"GUI_Out_Pulse",
				"GUI_Out_Pulse_Width",
				"GUI_Out_Source",
				"GUI_Out_Mode",
				"GUI_Out_OutputDelay"
			}));

			return hash.ToArray();
		}
	}
}
