/*
 * Warning-sign user control whose brush properties write straight to the named shapes defined in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TdcGUI
	{
	public partial class WarningSign : UserControl
		{
		public WarningSign()
			{
			InitializeComponent();
			}

		[System.ComponentModel.Description("Warning sign frame color")]
		[System.ComponentModel.Category("WarningSign")]
		public System.Windows.Media.Brush BackgroundColor
			{
			get { return background.Fill; }
			set { background.Fill = value; }
			}

		[System.ComponentModel.Description("Warning sign frame color")]
		[System.ComponentModel.Category("WarningSign")]
		public System.Windows.Media.Brush FrameColor
			{
			get { return frame.Stroke; }
			set { frame.Stroke = value; }
			}

		/// <summary>
		/// The getter returns only the bar stroke, while the setter gives the bar stroke and both
		/// the stroke and fill of the dot the same brush.
		/// </summary>
		[System.ComponentModel.Description("Warning sign exclamation mark color")]
		[System.ComponentModel.Category("WarningSign")]
		public System.Windows.Media.Brush ExclamationMarkColor
			{
			get { return exclamation_bar.Stroke; }
			set
				{
				exclamation_bar.Stroke = value;
				exclamation_dot.Stroke = value;
				exclamation_dot.Fill = value;
				}
			}

		[System.ComponentModel.Description("Warning sign color")]
		[System.ComponentModel.Category("WarningSign")]
		public System.Windows.Media.Brush Color
			{
			// Write-only shortcut: one brush is applied to the background fill, the frame stroke
			// and every part of the exclamation mark.
			set { BackgroundColor = FrameColor = ExclamationMarkColor = value; }
			}
		}
	}
