/*
 * Keeps the saving-options controls of the main window and the SavingOptionsData model in step.
 * Setting MainWin attaches the handlers. Most handlers check IsActive, then validate or filter the
 * input, write the value into MainWin.MainWinDataModel.SavingOptionsData and report it on the
 * status bar. When input is rejected, the control is rolled back and its error brush flashes.
 * UpdateLayout goes the other way, copying the model into the controls with IsActive cleared so
 * those writes do not echo back through the handlers. HandleLicensing marks the two licence boxes
 * from the transceivers of the current graph tab and runs again whenever that tab changes.
 */
using Elvis;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Util;

namespace TdcGUI
{
	/// <summary>
	/// Controls GUI elements with tag Type="SavingOptions"
	/// </summary>
	public class SavingOptionsController : IBaseController
	{
		private readonly Logger logger;
		private readonly TdcGUIApp application;
		/// <summary>
		/// Set only through the MainWin property, whose setter also attaches the event handlers; it
		/// stays null until then.
		/// </summary>
		private MainWinTdc_Class mainWin;

		/// <summary>
		/// Characters that FilterFilename strips while the user types a file name.
		/// </summary>
		private readonly char[] InvalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
		/// <summary>
		/// Whole names that IsFileNameInvalid compares against the upper-cased part of a file name
		/// before its first dot.
		/// </summary>
		private readonly string[] InvalidFilenames = Path.GetInvalidFilenames();

		private readonly Dictionary<TimestampsFormat, String> comboBox_timestampsFormatLabels = new Dictionary<TimestampsFormat, String>() {
			{TimestampsFormat.Text, "Text" },
			{TimestampsFormat.Binary, "Binary" }
		};
		/// <summary>
		/// Labels shown in the histogram save-mode combo box; ComboBox_SelectionChanged maps the
		/// chosen label back to its key through this dictionary.
		/// </summary>
		private readonly Dictionary<SaveMode, String> comboBox_histogramSaveModeLabels = new Dictionary<SaveMode, String>() {
			{SaveMode.FileOverwrite, "Overwrite" },
			{SaveMode.FileAppend, "Append" },
			{SaveMode.FileWithDate, "With date" },
			{SaveMode.FileWithCounter, "With Counter" }
		};
		/// <summary>
		/// Same as the histogram labels but without FileAppend, so append is not offered for
		/// timestamps.
		/// </summary>
		private readonly Dictionary<SaveMode, String> comboBox_timestampsSaveModeLabels = new Dictionary<SaveMode, String>() {
			{SaveMode.FileOverwrite, "Overwrite" },
			{SaveMode.FileWithDate, "With date" },
			{SaveMode.FileWithCounter, "With Counter" }
		};

		/// <summary>
		/// MainWin is not set here, so no control events are hooked until the property is assigned.
		/// </summary>
		public SavingOptionsController()
		{
			logger = LogManager.GetCurrentClassLogger();
			application = System.Windows.Application.Current as TdcGUIApp;
			IsActive = true;
		}
		
		/// <summary>
		/// Both flags start as true, so while disconnected both licence boxes show as licensed.
		/// </summary>
		public void HandleLicensing()
		{
			bool sbLicensed = true;
			bool txtLicensed = true;

			if (application.ConnectionManager.IsConnected)
			{

				var histogramAcquisitionTransceivers = new IBaseTransceiver[] {
				// delay histogram / starstop histogram
				MainWin.MainWinTransceiver.StartStopHistogramAcquisitionTransceiver,
				HistogramRetrievalTransceiver.Instance,
			};
				var coincidenceHistogramAcquisitionTransceivers = new IBaseTransceiver[] {
				MainWin.MainWinTransceiver.CoincidenceHistogramAcquisitionTransceiver,
				HistogramRetrievalTransceiver.Instance,
			};
				var coincidenceAcquisitionTransceivers = new IBaseTransceiver[] {
				MainWin.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver,
			};

				var transceiverDictionary = new Dictionary<AcquisitionContextState, IEnumerable<IBaseTransceiver>>() {
				{ AcquisitionContextState.StartStopHistogram, histogramAcquisitionTransceivers},
				{ AcquisitionContextState.CoincidenceHistogram, coincidenceHistogramAcquisitionTransceivers},
				{ AcquisitionContextState.CoincidenceCounters, coincidenceAcquisitionTransceivers},
                };
				// Histogram saving counts as licensed only if every transceiver listed for the
				// current tab is licensed; the tab state has to be one of the three keys above for
				// the lookup to succeed.
				sbLicensed &= transceiverDictionary[MainWin.MainWinController.CurrentTabState]
					.All(t => t.CommandsAreLicensed);

				// Timestamps saving is checked only when histogram saving is licensed: sbLicensed
				// false gives txtLicensed true, while sbLicensed true with an unlicensed raw
				// transceiver gives false.
				txtLicensed &= !sbLicensed || MainWin.MainWinTransceiver.RawAcquisitionTransceiver.CommandsAreLicensed;
			}
			IsLicensedHelper.SetIsLicensed(MainWin.licBox_SavingOptions, sbLicensed);
			IsLicensedHelper.SetIsLicensed(MainWin.licBox_TimestampsSavingOptions, txtLicensed);
		}
		// Event handlers
		private bool ComboBox_SelectionChanged<T>(System.Windows.Controls.ComboBox comboBox,
			Dictionary<T, String> itemsLabels, ref T selection, String propertyName)
		{
			// Returns false while the layout is being updated, so callers leave the model alone;
			// otherwise it stores the key whose label is selected into selection and returns true.
			if (!IsActive)
			{
				return false;
			}

			try
			{
				selection = UtilFunctions.ComboBoxSelectionValue<T>(comboBox, itemsLabels);
				MainWin.WriteStrToStatBar(propertyName + " changed to " + itemsLabels[selection], StatusBarBehavior.Fade);
				return true;
			}
			catch (Exception)
			{
				// Any failure during the lookup is reported as a TdcGUIException naming the
				// property and the selected label's content.
				throw new TdcGUIException(String.Format("{0} value '{1}' is unknown.",
					propertyName, (comboBox.SelectedItem as System.Windows.Controls.Label).Content), TdcGUIExcTag.EmptyTag);
			}
		}
		private void ComboBox_histogramSaveMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Null is only the starting value; it reaches the model only if the helper returns
			// true, and by then the helper has overwritten it.
			SaveMode histogramSaveMode = SaveMode.Null;
			if (ComboBox_SelectionChanged(MainWin.comboBox_histogramSaveMode, comboBox_histogramSaveModeLabels, ref histogramSaveMode, "Histogram SaveMode"))
			{
				MainWin.MainWinDataModel.SavingOptionsData.HistogramSaveMode = histogramSaveMode;
			}

		}
		private void ComboBox_timestampsSaveMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			SaveMode timestampsSaveMode = SaveMode.Null;
			if (ComboBox_SelectionChanged(MainWin.comboBox_timestampsSaveMode, comboBox_timestampsSaveModeLabels, ref timestampsSaveMode, "Timestamps SaveMode"))
			{
				MainWin.MainWinDataModel.SavingOptionsData.TimestampsSaveMode = timestampsSaveMode;
			}
		}
		private void ComboBox_timestampsFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			TimestampsFormat timestampsFormat = TimestampsFormat.Null;
			if (ComboBox_SelectionChanged(MainWin.comboBox_timestampsFormat, comboBox_timestampsFormatLabels, ref timestampsFormat, "Format"))
			{
				MainWin.MainWinDataModel.SavingOptionsData.TimestampsFormat = timestampsFormat;
			}
		}

		private void Button_directory_Click(object sender, RoutedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			SelectCurrentDirectory();
		}
		private void Textbox_DirAndFile_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			// One handler serves the directory box and both file-name boxes, which are told apart
			// by comparing the sender.
			var textBox = sender as System.Windows.Controls.TextBox;
			var dataModel = MainWin.MainWinDataModel.SavingOptionsData;

			// directory textbox
			if (textBox == MainWin.textbox_currentDirectory)
			{
				var dirTextBoxPath = textBox.Text;
				// Nothing happens if the text is unchanged, so leaving the box without editing
				// never touches the disk.
				if (dataModel.SavingDirectory != dirTextBoxPath)
				{
					// CreateDirectory also succeeds for a directory that already exists, so an
					// existing path is accepted as is; a failure leaves the model unchanged.
					if (TryCreateDirectory(dirTextBoxPath))
					{
						ChangeSavingDirectory(dirTextBoxPath);
						return;
					}
					// if directory creation fails we roll back
					textBox.Text = dataModel.SavingDirectory;
					UtilFunctions.AnimateOpacityErrorBrush(MainWin, "solidColorBrush_currentDirectory",
						opacity: 0.70, duration: 0.0);
				}
			}
			// histogram filename textbox
			else if (textBox == MainWin.textbox_histogramFileName)
			{
				if (dataModel.HistogramFileNameLabel != textBox.Text)
				{
					// A blank name, or one whose part before the first dot is in InvalidFilenames,
					// is rejected and the box reverts to the stored label.
					if (IsFileNameInvalid(textBox.Text))
					{
						MainWin.WriteStrToStatBar("Invalid filename.", StatusBarBehavior.Fade);
						UtilFunctions.AnimateOpacityErrorBrush(MainWin, "solidColorBrush_histogramFileName",
							opacity: 0.70, duration: 0.0);
						textBox.Text = dataModel.HistogramFileNameLabel;
						return;
					}
					dataModel.HistogramFileNameLabel = textBox.Text;
					MainWin.WriteStrToStatBar("Histogram file name changed", StatusBarBehavior.Fade);
				}


			}
			// timestamps filename textbox
			else if (textBox == MainWin.textbox_timestampsFileName)
			{
				if (dataModel.TimestampsFileNameLabel != textBox.Text)
				{
					if (IsFileNameInvalid(textBox.Text))
					{
						MainWin.WriteStrToStatBar("Invalid filename.", StatusBarBehavior.Fade);
						UtilFunctions.AnimateOpacityErrorBrush(MainWin, "solidColorBrush_timestampsFileName",
							opacity: 0.70, duration: 0.0);
						textBox.Text = dataModel.TimestampsFileNameLabel;
						return;
					}
					dataModel.TimestampsFileNameLabel = textBox.Text;
					MainWin.WriteStrToStatBar("Timestamps file name changed", StatusBarBehavior.Fade);
				}

			}
		}
		private void CheckBox_save_Checked(object sender, RoutedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			var checkBox = sender as System.Windows.Controls.CheckBox;
			// The same handler runs for Checked and Unchecked, so status is the box's new state.
			var status = checkBox.IsChecked.Value;

			if (checkBox == MainWin.checkBox_saveTimestamps)
			{
				MainWin.MainWinDataModel.SavingOptionsData.AreTimestampsSaved = status;
				MainWin.WriteStrToStatBar("Timestamps saving " + UtilFunctions.StatusToString(status), StatusBarBehavior.Fade);
				// A Width of NaN lets the tab image size itself and 0 hides it, so the image shows
				// only while timestamps are saved.
				MainWin.image_savingOptionsTimestampsTab.Width = status ? double.NaN : 0.0;
			}
			else if (checkBox == MainWin.checkBox_saveHistograms)
			{
				MainWin.MainWinDataModel.SavingOptionsData.AreHistogramsSaved = status;
				MainWin.WriteStrToStatBar("Histograms saving " + UtilFunctions.StatusToString(status), StatusBarBehavior.Fade);
				MainWin.image_savingOptionsHistogramTab.Width = status ? double.NaN : 0.0;
			}
			else if (checkBox == MainWin.checkBox_saveRefIndex)
			{
				MainWin.MainWinDataModel.SavingOptionsData.AreRefIndexSaved = status;
				MainWin.WriteStrToStatBar("Ref index saving " + UtilFunctions.StatusToString(status), StatusBarBehavior.Fade);
			}
		}
		private void Textbox_FileName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			// Runs without an IsActive check, so text set by UpdateLayout is filtered as well; for
			// any other sender the brush stays null and no flash is shown.
			var textBox = sender as System.Windows.Controls.TextBox;
			string texboxBrush = null;
			if (sender == MainWin.textbox_histogramFileName)
			{
				texboxBrush = "solidColorBrush_histogramFileName";
			}
			else if (sender == MainWin.textbox_timestampsFileName)
			{
				texboxBrush = "solidColorBrush_timestampsFileName";
			}
			// Detached while filtering because FilterTextBox assigns Text, which would raise
			// TextChanged again and re-enter this handler.
			textBox.TextChanged -= Textbox_FileName_TextChanged;
			FilterTextBox(FilterFilename, textBox, texboxBrush);
			textBox.TextChanged += Textbox_FileName_TextChanged;

		}

		// Other methods
		/// <summary>
		/// Update layout to correspond to SavingOptions DataModel value.
		/// </summary>
		public void UpdateLayout()
		{
			// Cleared so the control changes below do not run the handlers and write back into the
			// model or the status bar.
			IsActive = false;
			// textbox
			MainWin.textbox_currentDirectory.Text = MainWin.MainWinDataModel.SavingOptionsData.SavingDirectory;
			// Scrolls to the end so the tail of a long path stays visible.
			MainWin.textbox_currentDirectory.ScrollToHorizontalOffset(int.MaxValue);
			MainWin.textbox_histogramFileName.Text = MainWin.MainWinDataModel.SavingOptionsData.HistogramFileNameLabel;
			MainWin.textbox_timestampsFileName.Text = MainWin.MainWinDataModel.SavingOptionsData.TimestampsFileNameLabel;
			// combobox
			UtilFunctions.FillAndSelectComboBox(MainWin.comboBox_histogramSaveMode, comboBox_histogramSaveModeLabels,
				MainWin.MainWinDataModel.SavingOptionsData.HistogramSaveMode);
			UtilFunctions.FillAndSelectComboBox(MainWin.comboBox_timestampsSaveMode, comboBox_timestampsSaveModeLabels,
				MainWin.MainWinDataModel.SavingOptionsData.TimestampsSaveMode);
			UtilFunctions.FillAndSelectComboBox(MainWin.comboBox_timestampsFormat, comboBox_timestampsFormatLabels,
				MainWin.MainWinDataModel.SavingOptionsData.TimestampsFormat);
			// Checkbox 
			MainWin.checkBox_saveTimestamps.IsChecked = MainWin.MainWinDataModel.SavingOptionsData.AreTimestampsSaved;
			MainWin.checkBox_saveHistograms.IsChecked = MainWin.MainWinDataModel.SavingOptionsData.AreHistogramsSaved;
			MainWin.checkBox_saveRefIndex.IsChecked = MainWin.MainWinDataModel.SavingOptionsData.AreRefIndexSaved;

			// Reads the checkboxes just set, because with IsActive false the Checked handlers skip
			// this same width update.
			MainWin.image_savingOptionsHistogramTab.Width = MainWin.checkBox_saveHistograms.IsChecked.Value ? double.NaN : 0.0;
			MainWin.image_savingOptionsTimestampsTab.Width = MainWin.checkBox_saveTimestamps.IsChecked.Value ? double.NaN : 0.0;

			IsActive = true;
		}
		public void ResetBindings()
		{
			logger.Trace("ResetBindings started ...");
			// The tooltip binding is rebuilt against the SavingOptionsData instance current at
			// call time; the old binding is cleared first.
			var newTooltipBinding = new System.Windows.Data.Binding("SavingDirectory")
			{
				Source = MainWin.MainWinDataModel.SavingOptionsData
			};
			System.Windows.Data.BindingOperations.ClearBinding(MainWin.textbox_currentDirectory,
				FrameworkElement.ToolTipProperty);
			MainWin.textbox_currentDirectory.SetBinding(FrameworkElement.ToolTipProperty, newTooltipBinding);
		}
		/// <summary>
		/// Called from the MainWin setter, so each assignment attaches every handler anew.
		/// </summary>
		private void AddEvents()
		{
			// combobox
			MainWin.comboBox_histogramSaveMode.SelectionChanged += ComboBox_histogramSaveMode_SelectionChanged;
			MainWin.comboBox_timestampsSaveMode.SelectionChanged += ComboBox_timestampsSaveMode_SelectionChanged;
			MainWin.comboBox_timestampsFormat.SelectionChanged += ComboBox_timestampsFormat_SelectionChanged;
			// RoutedEvents
			MainWin.button_directory.Click += Button_directory_Click;
			MainWin.textbox_currentDirectory.LostFocus += Textbox_DirAndFile_LostFocus;
			MainWin.textbox_histogramFileName.LostFocus += Textbox_DirAndFile_LostFocus;
			MainWin.textbox_timestampsFileName.LostFocus += Textbox_DirAndFile_LostFocus;
			MainWin.textbox_histogramFileName.TextChanged += Textbox_FileName_TextChanged;
			MainWin.textbox_timestampsFileName.TextChanged += Textbox_FileName_TextChanged;
			MainWin.checkBox_saveTimestamps.Checked += CheckBox_save_Checked;
			MainWin.checkBox_saveTimestamps.Unchecked += CheckBox_save_Checked;
			MainWin.checkBox_saveHistograms.Checked += CheckBox_save_Checked;
			MainWin.checkBox_saveHistograms.Unchecked += CheckBox_save_Checked;
			MainWin.checkBox_saveRefIndex.Checked += CheckBox_save_Checked;
			MainWin.checkBox_saveRefIndex.Unchecked += CheckBox_save_Checked;


			MainWin.tabcontrol_Graph.SelectionChanged += (sender, e) =>
			{
				// SelectionChanged bubbles up from selectors nested inside the tab control, so
				// only changes raised by the tab control itself re-run HandleLicensing.
				if(e.OriginalSource == MainWin.tabcontrol_Graph)
				{
					HandleLicensing();
				}
			};
		}
		private bool IsFileNameInvalid(string fileName)
		{
			// Null, empty or whitespace-only names count as invalid.
			if (String.IsNullOrWhiteSpace(fileName))
			{
				return true;
			}
			// Only the part before the first dot is compared, upper-cased: "data.v1.txt" checks
			// "DATA".
			string firstPart = fileName.Split(".".ToArray(), 2).First().ToUpper();
			return InvalidFilenames.Contains(firstPart);
		}
		private bool TryCreateDirectory(string path)
		{
			// Any exception is shown on the status bar and turned into false for the caller.
			try
			{
				System.IO.Directory.CreateDirectory(path);
			}
			catch (Exception e)
			{
				MainWin.WriteStrToStatBar("Unable to create directory: " + e.Message, StatusBarBehavior.Fade);
				return false;
			}
			return true;
		}
		private void SelectCurrentDirectory()
		{
			// The dialog opens on the current saving directory and is disposed when the method
			// returns.
			using var dialog = new FolderBrowserDialog
			{
				ShowNewFolderButton = true,
				RootFolder = System.Environment.SpecialFolder.Desktop,
				SelectedPath = MainWin.MainWinDataModel.SavingOptionsData.SavingDirectory,
				Description = "Directory where your histograms and raw timestamps are saved.",
			};
			var dialogResult = dialog.ShowDialog();

			var selectedPath = dialog.SelectedPath;
			// A cancelled dialog or an empty path means no folder was chosen, and the current
			// directory is kept.
			if (dialogResult == DialogResult.OK && !String.IsNullOrEmpty(selectedPath))
			{
				// The model is updated before the text box; setting Text here does not raise
				// LostFocus, so no second directory check runs.
				ChangeSavingDirectory(selectedPath);
				MainWin.textbox_currentDirectory.Text = selectedPath;
				MainWin.textbox_currentDirectory.ScrollToHorizontalOffset(int.MaxValue);
			}
		}
		private void ChangeSavingDirectory(String path)
		{
			MainWin.MainWinDataModel.SavingOptionsData.SavingDirectory = path;
			MainWin.WriteStrToStatBar("Directory folder changed to " + path, StatusBarBehavior.Fade);
		}
		private string FilterFilename(string filename)
		{

			// Drops whitespace and invalid file-name characters while keeping the order of the
			// rest: "my file.txt" becomes "myfile.txt".
			return new String(filename
							   .Where(c => !Char.IsWhiteSpace(c) && !InvalidFileNameChars.Contains(c))
							   .ToArray());

		}
		private delegate String Filter(String text);
		private void FilterTextBox(Filter filter, System.Windows.Controls.TextBox textBox, String texboxBrush = null)
		{
			var originalText = textBox.Text;
			var filteredText = filter(originalText);

			// Text and caret are touched only when something was removed, so ordinary typing keeps
			// its normal caret.
			if (originalText != filteredText)
			{
				// Example: "ab c" filtered to "abc" matches on 'a' and 'b', then ' ' against 'c'
				// fails, so the caret goes to index 2.
				textBox.Text = filteredText;
				// update the caret position
				// it stays at the same place, unless some characters were removed before it
				textBox.CaretIndex =
					Enumerable.Zip(originalText, filteredText, (c1, c2) => c1 == c2)
					.TakeWhile(b => b)
					.Count();

				MainWin.WriteStrToStatBar("Filtered forbidden input character.", StatusBarBehavior.Fade);
				// The brush flash is skipped when no brush name is given.
				if (texboxBrush != null)
				{
					UtilFunctions.AnimateOpacityErrorBrush(MainWin, texboxBrush,
						opacity: 0.70, duration: 0.0);
				}
			}
		}

		/// <summary>
		/// False while UpdateLayout pushes model values into the controls; handlers that check it
		/// then do nothing.
		/// </summary>
		public bool IsActive { get; set; }

		/// <summary>
		/// The getter is private; the setter wires the controller to a window and has to run before
		/// any handler or UpdateLayout is used.
		/// </summary>
		public MainWinTdc_Class MainWin {
			private get
			{
				return mainWin;
			}
			set
			{
				mainWin = value;
				AddEvents();
			}
		}
	}

}
