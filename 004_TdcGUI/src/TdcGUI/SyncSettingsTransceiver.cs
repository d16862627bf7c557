/*
 * Sends the sync mode from SettingsDataModel to the instrument through the single GUI_Sync event,
 * gated by IsActive and licensing; nothing is pulled.
 */
using System;

namespace TdcGUI {
	using System.Collections.Generic;
	using Util.ScpiEventManager;

	public class SyncSettingsTransceiver : IBaseTransceiver {
		public SyncSettingsTransceiver() {
			IsActive = true;
		}
		public void PullAll() {
		}
		public void PushAll() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			PushSync();
		}
		public void PushSync() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// Only SyncMode.IN gives "INT"; every other mode is sent as "EXT".
			EventHandler.TriggerEvent("GUI_Sync", new Dictionary<string, string> {
				{ "$value", this.SettingsDataModel.Sync == SyncMode.IN ? "INT" : "EXT" }
			});
		}

		public EventHandler EventHandler { get; set; }
		public SettingsDataModel SettingsDataModel { get; set; }
		public bool IsActive { get; set; }
		public bool CommandsAreLicensed { get; set; }
		public string[] GetInvolvedCommands() {
			return EventHandler.EventsCommands(args: null, eventsNames: new[] {
				"GUI_Sync"
			});
		}
	}
}
