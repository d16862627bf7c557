/*
 * Queries read-only instrument information: the identity string, help lists, sync warning and
 * calibration status, each by firing one event and reading its first result. It is a single shared
 * instance whose IsActive starts false, so every query returns its fallback until a caller such as
 * MainWinTransceiver turns it on. PushAll and PullAll do nothing.
 */
using System.Collections.Generic;
using System.Text;
using Util.ScpiEventManager;

namespace TdcGUI {
	public class InfoTransceiver : IBaseTransceiver {
		public static InfoTransceiver Instance { get; } = new InfoTransceiver();
		private InfoTransceiver() {
		}
		public string GetIDN() {
			if (!IsActive || !CommandsAreLicensed) {
				return "";
			}

			// Only result[0] is read, cast to string.
			var result = EventHandler.TriggerEvent("GUI_GetIDN", null, true);

			return result[0] as string;
		}
		public List<string> GetHelp() {
			if (!IsActive || !CommandsAreLicensed) {
				return new List<string>();
			}

			var result = EventHandler.TriggerEvent("GUI_GetHELP", null, true);

			return ParseHelp(result[0] as string);
		}
		/// <summary>
		/// Unlike the other queries it is gated only by IsActive and returns null rather than an
		/// empty list, so callers must check for null.
		/// </summary>
		public List<string> GetFullHelp() {
			if (!IsActive) {
				return null;
			}

			var result = EventHandler.TriggerEvent("GUI_GetFullHelp", null, true);

			return ParseHelp(result[0] as string);
		}
		public bool? GetSyncWarning() {
			if (!IsActive || !CommandsAreLicensed) {
				return null;
			}

			var result = EventHandler.TriggerEvent("GUI_Get_Sync_Warning", null, true);

			return System.Convert.ToBoolean(result[0]);
		}
		public CalibrationStatus GetCalibrationStatus() {
			if (!IsActive || !CommandsAreLicensed) {
				return CalibrationStatus.None;
			}

			var result = EventHandler.TriggerEvent("GUI_GetCalibrationStatus", null, true);

			// Matching is case-insensitive; any reply other than the three known words maps to
			// Unknown.
			return (result[0] as string).ToUpper() switch {
				"RUNNING" => CalibrationStatus.Running,
				"SUCCESS" => CalibrationStatus.Success,
				"FAILURE" => CalibrationStatus.Failure,
				_ => CalibrationStatus.Unknown,
			};
		}

		/// <summary>
		/// Everything up to the first '=' is skipped; after that only text between pairs of single
		/// quotes is kept, one entry per pair. For "HELP='a b', 'c'" the result is ["a b", "c"]. A
		/// pair of quotes with nothing between yields an empty entry, text after an unclosed quote
		/// is dropped, and input without '=' gives an empty list.
		/// </summary>
		private static List<string> ParseHelp(string result) {
			var list = new List<string>();

			char quote = '\'';
			bool inQuotes = false;
			bool helpStarted = false;

			StringBuilder sb = new();

			foreach (var n in result) {
				if (!helpStarted) {
					if (n == '=') {
						helpStarted = true;
					}
				} else
				if (!inQuotes) {
					if (n == quote) {
						inQuotes = true;
					}
				} else if (n == quote) {
					inQuotes = false;
					list.Add(sb.ToString());
					sb.Clear();
				} else {
					sb.Append(n);
				}
			}

			return list;
		}

		public bool IsActive { get; set; }
		public bool CommandsAreLicensed { get; set; }
		public EventHandler EventHandler { get; set; }

		public string[] GetInvolvedCommands() {
			return EventHandler.EventsCommands(args: null, eventsNames: new[] {
				"GUI_GetIDN",
				"GUI_GetHELP",
				"GUI_Get_Sync_Warning",
				"GUI_GetCalibrationStatus",
			});
		}
		public void PushAll() {
		}
		public void PullAll() {
		}
	}
}
