/*
 * Mirrors the histogram settings model to the instrument. PullResolutions reads the low- and
 * high-resolution bin widths back into the model. PushHisto writes one shared min, bin width and
 * bin count to each histogram block. Both directions are skipped when CommandsAreLicensed is
 * false, and pushes also require IsActive. EventHandler and HistogramSettingsDataModel must be
 * assigned before any push or pull.
 */
using System;
using System.Linq;

namespace TdcGUI {
	using Util.ScpiEventManager;

	public class HistogramSettingsTransceiver : IBaseTransceiver {
		/// <summary>
		/// Block numbers substituted for $blockNumber; every push and the command list walk all
		/// four.
		/// </summary>
		private readonly int[] HISTOGRAMS_INDEX = { 1, 2, 3, 4 };
		public HistogramSettingsTransceiver() {
			IsActive = true;
		}
		public void PullAll() {
			// Checks only licensing; IsActive is not consulted when pulling.
			if (!CommandsAreLicensed) {
				return;
			}

			PullResolutions();
		}
		public void PullResolutions() {
			if (!CommandsAreLicensed) {
				return;
			}

			// Only the first returned value is used. It is converted to an int count of
			// picoseconds and stored unchanged, with PicoSec as both units.
			var lowResPs = Convert.ToInt32(EventHandler.TriggerEvent("GUI_Get_Lowres_Bin_Width")[0]);
			var highResPs = Convert.ToInt32(EventHandler.TriggerEvent("GUI_Get_Highres_Bin_Width")[0]);
			
			HistogramSettingsDataModel.Resolutions[ResolutionMode.LOW].SetTime(lowResPs, Util.TimeUnit.PicoSec, Util.TimeUnit.PicoSec);
			HistogramSettingsDataModel.Resolutions[ResolutionMode.HIGH].SetTime(highResPs, Util.TimeUnit.PicoSec, Util.TimeUnit.PicoSec);
		}
		public void PushAll() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}
			
			PushHisto();
		}
		public void PushHisto() {
			if (!IsActive || !CommandsAreLicensed) {
				return;
			}

			// Each block gets identical values, so one push fires twelve events, three per block
			// in the order min, width, count.
			foreach (var i in HISTOGRAMS_INDEX) {
				EventHandler.TriggerEvent("GUI_Histo_Min", args: new() {
					{ "$blockNumber", i.ToString() },
					{ "$value", HistogramSettingsDataModel.Min.TimeValueToPicoseconds().ToString() }
				});

				EventHandler.TriggerEvent("GUI_Histo_Width", args: new() {
					{ "$blockNumber", i.ToString() },
					{ "$value", HistogramSettingsDataModel.BinWidth.TimeValueToPicoseconds().ToString() }
				});

				EventHandler.TriggerEvent("GUI_Histo_Count", args: new() {
					{ "$blockNumber", i.ToString() },
					{ "$value", HistogramSettingsDataModel.BinCount.Value.ToString() }
				});
			}
		}
		public EventHandler EventHandler { get; set; }
		public HistogramSettingsDataModel HistogramSettingsDataModel { get; set; }
		public bool IsActive { get; set; }
		public bool CommandsAreLicensed { get; set; }
		public string[] GetInvolvedCommands() {
			var hash = new System.Collections.Generic.HashSet<string>();

			// The two bin-width queries are expanded once per block too; the HashSet drops
			// duplicate command strings.
			foreach (var i in HISTOGRAMS_INDEX) {
				hash.UnionWith(EventHandler.EventsCommands(args: new() {
					{ "$blockNumber", i.ToString() }
				}, eventsNames:
					new[] {
						"GUI_Histo_Min",
						"GUI_Histo_Width",
						"GUI_Histo_Count",
						"GUI_Get_Lowres_Bin_Width",
						"GUI_Get_Highres_Bin_Width"
					}
				));
			}

			return hash.ToArray();
		}
	}
}
