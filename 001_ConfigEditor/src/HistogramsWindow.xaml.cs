/*
 * Shows the histograms found in the blocks' properties as plots, with one show/hide checkbox each.
 * Setting BlocksProperties rebuilds the histogram models, reusing one model per block name, and
 * then redraws the checkboxes and plots. UpdateCheckboxes must run before UpdateHistograms because
 * the latter looks up each histogram's checkbox by name. Closing only hides the window, so it
 * keeps its state when shown again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ConfigEditor
{
	/// <summary>
	/// Interaction logic for HistogramsWindow.xaml
	/// </summary>
	public partial class HistogramsWindow : Window
	{
		private IReadOnlyDictionary<string, IReadOnlyList<BlockProperty>> blocksProperties;
		private Dictionary<string, HistogramDataModel> histograms = new Dictionary<string, HistogramDataModel>();
		private SortedDictionary<string, CheckBox> checkboxes = new SortedDictionary<string, CheckBox>();

		public IReadOnlyDictionary<string, IReadOnlyList<BlockProperty>> BlocksProperties
		{
			get
			{
				return blocksProperties;
			}
			set
			{
				blocksProperties = value;

				var detectedHistograms = new List<string>();

				foreach (var block in blocksProperties)
				{
					var histo = block.Value.FirstOrDefault(property => property.Type == BlockPropertyType.Histogram);

					// A block is shown only if it has a Histogram property with parsable text and
					// a property ending in BWID with an unsigned value. A missing or unreadable
					// MIN property counts as 0.
					if (histo == null || !HistogramDataModel.TryParse(histo.Value, out long[] bins))
					{
						continue;
					}

					var sigRes = block.Value.FirstOrDefault(property => property.Name.EndsWith("BWID"));

					if (sigRes == null || !ulong.TryParse(sigRes.Value, out ulong bwid))
					{
						continue;
					}

					var min = block.Value.FirstOrDefault(property => property.Name.EndsWith("MIN"));
					if (min == null || !ulong.TryParse(min.Value, out ulong minVal))
					{
						minVal = 0;
					}

					string name = block.Key;

					if (histograms.ContainsKey(name))
					{
						histograms[name].Update(bins, bwid, minVal);
					}
					else
					{
						// New histograms take palette colors in turn: with 3 colors and 4
						// histograms already kept, the fifth gets index 1.
						histograms[name] = new HistogramDataModel(name, bins, bwid, minVal) { Color = defaultColors[histograms.Count % defaultColors.Length] };
					}

					detectedHistograms.Add(name);
				}


				foreach (var name in histograms.Keys.ToArray()) // ToArray to make a copy and not iterate over the keys collection while removing elements at the same time.
				{
					// Histograms whose block no longer qualifies are dropped. Their checkboxes
					// stay in the dictionary and are reused if the name comes back.
					if (!detectedHistograms.Contains(name))
					{
						histograms.Remove(name);
					}
				}

				UpdateCheckboxes();
				UpdateHistograms();
			}
		}

		private SolidColorBrush[] defaultColors;

		public HistogramsWindow()
		{
			InitializeComponent();

			Closing += HistogramsWindow_Closing;
			Loaded += HistogramsWindow_Loaded;

			var colors = new SortedDictionary<object, SolidColorBrush>();

			// Get all colors in the window's resource dictionary
			foreach (object key in Resources.Keys)
			{
				// Only brushes of exactly the SolidColorBrush type become palette entries, ordered
				// by resource key.
				if (Resources[key].GetType() == typeof(SolidColorBrush))
				{
					colors[key] = Resources[key] as SolidColorBrush;
				}
			}

			defaultColors = colors.Values.ToArray();
		}

		private void HistogramsWindow_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateLayout();
		}

		private void HistogramsWindow_Closing(object sender, CancelEventArgs e)
		{
			Visibility = Visibility.Collapsed;
			Owner.Focus();

			// Lets the window manager know that we do not want to close properly and so it should not erase it from the memory.
			// This prevents that the window gets re-opened with its default display settings.
			e.Cancel = true;
		}

		/// <summary>
		/// Hides Window.UpdateLayout, so only calls made through a HistogramsWindow reference also
		/// rebuild the checkboxes and plots.
		/// </summary>
		public new void UpdateLayout()
		{
			base.UpdateLayout();
			UpdateCheckboxes();
			UpdateHistograms();
			niGraphHistograms.UpdateLayout();
		}

		private void UpdateHistograms()
		{
			// Plot slots are filled contiguously with the checked histograms: with A, B and C
			// where B is unchecked, PlotCount is 2, A goes to slot 0 and C to slot 1.
			niGraphHistograms.PlotCount = histograms.Values.Count(histogram => checkboxes[histogram.Name].IsChecked.Value);

			int i = 0;
			foreach (var histogram in histograms.Values)
			{
				if (checkboxes[histogram.Name].IsChecked.Value)
				{
					niGraphHistograms.Graph.Data[i] = histogram.ChartHisto;
					var plot = niGraphHistograms.Graph.Plots[i];
					plot.Label = histogram.Name;
					(plot.Renderer as NationalInstruments.Controls.Rendering.LinePlotRenderer).Stroke = histogram.Color;
					i++;
				}
			}
		}

		private void UpdateCheckboxes()
		{
			gridShowHistogram.ColumnDefinitions.Clear();
			gridShowHistogram.Children.Clear();

			if (histograms.Count == 0)
			{
				gridShowHistogram.Children.Add(new Label() { Content = "There's no histograms to display.", HorizontalAlignment = HorizontalAlignment.Center });
			}

			int i = 0;
			foreach (var histogram in histograms.Values)
			{
				// Checkboxes are reused by name to keep the user's choice and their handlers. New ones
				// start checked.
				var reused = checkboxes.ContainsKey(histogram.Name);
				var chk_show = checkboxes.ContainsKey(histogram.Name) ? checkboxes[histogram.Name] : checkboxes[histogram.Name] = new CheckBox() { Content = histogram.Name, IsChecked = true, HorizontalAlignment = HorizontalAlignment.Center };
				chk_show.Foreground = histogram.Color;

				// Handlers are attached only once. Attaching them again on reuse would make each
				// toggle run UpdateHistograms once more for every rebuild.
				if (!reused)
				{
					chk_show.Unchecked += (sender, e) =>
					{
						UpdateHistograms();
					};
					chk_show.Checked += (sender, e) =>
					{
						UpdateHistograms();
					};
				}

				gridShowHistogram.ColumnDefinitions.Add(new ColumnDefinition());
				gridShowHistogram.Children.Add(chk_show);
				Grid.SetColumn(chk_show, i++);
			}
		}
	}
}
