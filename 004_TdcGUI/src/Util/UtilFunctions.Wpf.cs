using System;
using System.Collections.Generic;
using System.Linq;

namespace Util
{
	/// <summary>
	/// The WPF helpers of UtilFunctions, apart so that its plain helpers build without WPF.
	/// </summary>
	public static partial class UtilFunctions
	{
		/// <summary>
		/// Lets the dispatcher draw what is pending before the caller blocks the UI thread.
		/// </summary>
		public static void Refresh(this System.Windows.UIElement element)
		{
			element.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => { }));
		}

		//Return the inedex of combobox.item that has the specified tag
		//if there isn't any it return -1
		public static int SearchComboBoxByTag(this System.Windows.Controls.ComboBox comboBox, string tag)
		{
			for (int i = 0; i < comboBox.Items.Count; i++)
			{
				// Every item must be a FrameworkElement with a non-null Tag.
				if((comboBox.Items[i] as System.Windows.FrameworkElement).Tag.ToString() == tag)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// brushName must be a name registered in the scope of control, or Begin cannot resolve the
		/// target. The opacity goes from fromValue (else opacity) to toValue in two seconds plus
		/// duration; a fromValue above 1 keeps the brush opaque for part of that time.
		/// </summary>
		public static void AnimateOpacityErrorBrush(System.Windows.Controls.Control control, string brushName, double opacity = 1, double duration = 0, double? fromValue = null, double toValue = 0)
		{


			System.Windows.Media.Animation.DoubleAnimation myDoubleAnimation =
				new System.Windows.Media.Animation.DoubleAnimation();
			myDoubleAnimation.From = fromValue ?? opacity;
			myDoubleAnimation.To = toValue;
			myDoubleAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(2 + duration));
			System.Windows.Media.Animation.Storyboard.SetTargetName(myDoubleAnimation, brushName);
			System.Windows.Media.Animation.Storyboard.SetTargetProperty(

					myDoubleAnimation,
					new System.Windows.PropertyPath(System.Windows.Media.SolidColorBrush.OpacityProperty)
					);
			System.Windows.Media.Animation.Storyboard myStoryboard =
				 new System.Windows.Media.Animation.Storyboard();
			myStoryboard.Children.Add(myDoubleAnimation);

			myStoryboard.Begin(control);






		}


		/// <summary>
		/// Fill a combobox and select the element
		/// </summary>
		public static void FillAndSelectComboBox<T>(this System.Windows.Controls.ComboBox combobox, IDictionary<T, string> itemsLabels, T selection)
		{
			combobox.Items.Clear();
			foreach (var label in itemsLabels.Values)
			{
				var item = new System.Windows.Controls.Label { Content = label };
				combobox.Items.Add(item);
				// Selects every item whose label equals the selection label, so with duplicate
				// labels the last one stays selected.
				if(itemsLabels.ContainsKey(selection) && itemsLabels[selection]==label)
				{
					combobox.SelectedItem = item;
				}
			}
		}

		public static void FillAndSelectComboBox<T>(this System.Windows.Controls.ComboBox combobox, IEnumerable<T> values, T selection) where T : struct
		{
			combobox.Items.Clear();
			foreach (var value in values)
			{
				var item = new System.Windows.Controls.Label { Content = GetDescription(value) };
				combobox.Items.Add(item);
				// Nothing is selected when selection is not in values.
				if (value.Equals(selection))
				{
					combobox.SelectedItem = item;
				}
			}
		}

		/// <summary>
		/// Get the value corresponding to the selected element of a combobox
		/// </summary>

		public static T ComboBoxSelectionValue<T>(this System.Windows.Controls.ComboBox combobox, IDictionary<T, string> itemsLabels)
		{
			// Throws if nothing is selected or the selection is not a Label.
			var selectedLabel = (combobox.SelectedValue as System.Windows.Controls.Label).Content.ToString();
			// Throws if no entry has the label; with duplicate labels the first key wins.
			return itemsLabels.First(x => x.Value == selectedLabel).Key;
		}

		public static T ComboBoxSelectionValue<T>(this System.Windows.Controls.ComboBox combobox, IEnumerable<T> itemsLabels) where T : struct
		{
			var selectedLabel = (combobox.SelectedValue as System.Windows.Controls.Label).Content.ToString();
			// Matching uses GetDescription, so it agrees with the labels written by
			// FillAndSelectComboBox.
			return itemsLabels.First(x => GetDescription<T>(x) == selectedLabel);
		}
	}
}
