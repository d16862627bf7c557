/*
 * Coordinates every transceiver of the main window as one IBaseTransceiver. The constructor
 * collects singleton, acquisition and per-channel transceivers into one list. Setting EventHandler
 * or IsActive copies the value to all of them, and setting MainWinDataModel hands each one its
 * slice of the model. PushAll sends the base configuration first, then each child's PushAll in
 * list order, then sets up the acquisition timer, so EventHandler, MainWinDataModel and MainWindow
 * must all be assigned beforehand. Command lists are merged from all children.
 */
using System.Collections.Generic;
using System.Linq;
using Util.ScpiEventManager;
using Elvis.Zmq;
using NationalInstruments.Restricted;

namespace TdcGUI {
	public class MainWinTransceiver : IBaseTransceiver {
		/// <summary>
		/// Fixed after construction; its order sets the order of PullAll, PushAll and license
		/// checks.
		/// </summary>
		private readonly List<IBaseTransceiver> transcivers;

		/// <summary>
		/// Public backing fields: writing them directly skips the copy to the child transceivers
		/// that the properties perform.
		/// </summary>
		public EventHandler eventHandler;
		public bool isActive;
		private MainWinDataModel mainWinDataModel;

		/// <summary>
		/// Keys 0 to 4 for input-side transceivers; the output and generator dictionaries below use
		/// keys 1 to 4.
		/// </summary>
		public Dictionary<int, InputCountRetrievalTransceiver> InputCountRetrievalTransceivers = new() {
			[0] = new InputCountRetrievalTransceiver(0),
			[1] = new InputCountRetrievalTransceiver(1),
			[2] = new InputCountRetrievalTransceiver(2),
			[3] = new InputCountRetrievalTransceiver(3),
			[4] = new InputCountRetrievalTransceiver(4),
		};
		public Dictionary<int, InputErrorRetrievalTransceiver> InputErrorRetrievalTransceivers = new() {
			[0] = new InputErrorRetrievalTransceiver(0),
			[1] = new InputErrorRetrievalTransceiver(1),
			[2] = new InputErrorRetrievalTransceiver(2),
			[3] = new InputErrorRetrievalTransceiver(3),
			[4] = new InputErrorRetrievalTransceiver(4),
		};
		public Dictionary<int, InputTransceiver> InputTransceivers = new() {
			[0] = new InputTransceiver(0),
			[1] = new InputTransceiver(1),
			[2] = new InputTransceiver(2),
			[3] = new InputTransceiver(3),
			[4] = new InputTransceiver(4),
		};
		public Dictionary<int, OutputTransceiver> OutputTransceivers = new() {
			[1] = new OutputTransceiver(1),
			[2] = new OutputTransceiver(2),
			[3] = new OutputTransceiver(3),
			[4] = new OutputTransceiver(4),
		};
		public Dictionary<int, GeneratorTransceiver> GeneratorTransceivers = new() {
			[1] = new GeneratorTransceiver(1),
			[2] = new GeneratorTransceiver(2),
			[3] = new GeneratorTransceiver(3),
			[4] = new GeneratorTransceiver(4),
		};

		public MainWinTransceiver() {
			// Each assignment inside the initializer both sets the property and adds the instance,
			// so the properties are non-null once the constructor ends.
			transcivers = new List<IBaseTransceiver>() {
				HistogramRetrievalTransceiver.Instance,
				InfoTransceiver.Instance,
				(CoincidenceCountersAcquisitionTransceiver = new CoincidenceCountersAcquisitionStateTransceiver()),
				(HistogramSettingsTransceiver = new HistogramSettingsTransceiver()),
				(StartStopHistogramAcquisitionTransceiver = new StartStopHistogramAcquisitionStateTransceiver()),
				(CoincidenceHistogramAcquisitionTransceiver = new CoincidenceHistogramAcquisitionStateTransceiver()),
				(RawAcquisitionTransceiver = new RawAcquisitionTransceiver()),
				(ChannelConfigTransceiver = new ChannelConfigTransceiver()),
			};
			transcivers.AddRange(InputTransceivers.Values);
			transcivers.AddRange(OutputTransceivers.Values);
			transcivers.AddRange(GeneratorTransceivers.Values);
			transcivers.AddRange(InputCountRetrievalTransceivers.Values);
			transcivers.AddRange(InputErrorRetrievalTransceivers.Values);
			// Set through the property, so every child, including the shared singletons, becomes
			// active.
			IsActive = true;
		}

		public void CheckCommandsAvailability() {
			// Each child is checked on its own; this object's CommandsAreLicensed is not touched.
			transcivers.ForEach(t => { LicenseChecker.CheckCommandsAvailability(t); });
		}
		public void PullAll() {
			// No IsActive check here; each child applies its own gates.
			transcivers.ForEach(transciver => { transciver.PullAll(); });
		}
		public void PushAll() {
			if (!IsActive) {
				return;
			}
			
			// Sent before the children so their settings follow the base configuration.
			PushBaseConfiguration();
			transcivers.ForEach(transciver => { transciver.PushAll(); });

			// Throws if MainWindow has not been set.
			MainWindow.AcquTimer.Context.Setup();
		}
		public string Recalibrate() {
			if (!IsActive) {
				return "";
			}

			// Returns the first result as a string, or "" when inactive.
			var result = EventHandler.TriggerEvent("GUI_Recalibrate");
			return result[0] as string;
		}
		public void PushBaseConfiguration() {
			if (!IsActive) {
				return;
			}

			EventHandler.TriggerEvent("GUI_BaseConfig");
		}

		public HistogramSettingsTransceiver HistogramSettingsTransceiver { get; private set; }
		public StartStopHistogramAcquisitionStateTransceiver StartStopHistogramAcquisitionTransceiver { get; private set; }
		public CoincidenceHistogramAcquisitionStateTransceiver CoincidenceHistogramAcquisitionTransceiver { get; private set; }
		public CoincidenceCountersAcquisitionStateTransceiver CoincidenceCountersAcquisitionTransceiver { get; private set; }
		public RawAcquisitionTransceiver RawAcquisitionTransceiver { get; private set; }
		public ChannelConfigTransceiver ChannelConfigTransceiver { get; private set; }
		public MainWinTdc_Class MainWindow { get; set; }

		public EventHandler EventHandler {
			get {
				return eventHandler;
			}
			set {
				eventHandler = value;

				// Only children in the list receive the handler, so it must be set after
				// construction and again whenever it is replaced.
				transcivers.ForEach(transciver => {
					transciver.EventHandler = eventHandler;
				});
			}
		}
		public bool IsActive {
			get {
				return isActive;
			}
			set {
				isActive = value;

				transcivers.ForEach(transciver => {
					transciver.IsActive = isActive;
				});
			}
		}
		public MainWinDataModel MainWinDataModel {
			get {
				return mainWinDataModel;
			}
			set {
				mainWinDataModel = value;

				// Input channel i takes Channels[i] directly.
				InputTransceivers.Keys.SafeForEach(i => {
					InputTransceivers[i].InputDataModel = mainWinDataModel.ChannelConfigData.Channels[i];
				});
				HistogramSettingsTransceiver.HistogramSettingsDataModel = mainWinDataModel.HistogramSettingsData;
				StartStopHistogramAcquisitionTransceiver.AcquisitionDataModel = mainWinDataModel.AcquisitionData;
				CoincidenceHistogramAcquisitionTransceiver.AcquisitionDataModel = mainWinDataModel.AcquisitionData;
				CoincidenceHistogramAcquisitionTransceiver.CoincidenceHistogramData = mainWinDataModel.CoincidenceHistogramData;
				StartStopHistogramAcquisitionTransceiver.StartStopHistogramData = mainWinDataModel.StartStopHistogramData;
				OutputTransceivers.Keys.SafeForEach(i => {
					// Keys start at 1 while the model lists start at 0, so output 1 maps to
					// Outputs[0]; generators below do the same.
					OutputTransceivers[i].OutputDataModel = mainWinDataModel.DelayPatternGeneratorData.Outputs[i - 1];
				});
				GeneratorTransceivers.Keys.SafeForEach(i => {
					GeneratorTransceivers[i].GeneratorDataModel = mainWinDataModel.DelayPatternGeneratorData.Generators[i - 1];
				});
				CoincidenceCountersAcquisitionTransceiver.CoincidenceCountersData = mainWinDataModel.CoincidenceCountersData;
				CoincidenceCountersAcquisitionTransceiver.ChannelConfigData = mainWinDataModel.ChannelConfigData;
				RawAcquisitionTransceiver.SavingOptionsDataModel = mainWinDataModel.SavingOptionsData;
				ChannelConfigTransceiver.ChannelConfigDataModel = mainWinDataModel.ChannelConfigData;
			}
		}
		/// <summary>
		/// Write-only; only the raw acquisition transceiver uses it.
		/// </summary>
		public Communicator DataLinkCommunicator {
			set {
				RawAcquisitionTransceiver.DataLinkCommunicator = value;
			}
		}
		public bool CommandsAreLicensed { get; set; }
		public string[] GetInvolvedCommands() {
			var hash = new HashSet<string>();

			// The HashSet removes commands shared by several children.
			foreach (var transceiver in transcivers) {
				hash.UnionWith(transceiver.GetInvolvedCommands());
			}

			return hash.ToArray();
		}
	}
}
