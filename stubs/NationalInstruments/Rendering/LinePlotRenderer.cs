// Stands in for NI Measurement Studio's LinePlotRenderer and LineStep (how a plot's line is drawn).
using System.Windows.Media;

namespace NationalInstruments.Controls.Rendering
{
    public enum LineStep
    {
        HorizontalStep
    }

    public class LinePlotRenderer
    {
        public LineStep LineStep { get; set; }

        public Brush Stroke { get; set; }
    }
}
