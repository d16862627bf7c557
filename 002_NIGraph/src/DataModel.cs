/*
 * Holds the four display options of the graph control: automatic zoom and base-10 log scale, each
 * for the X and Y axes. The control reads these flags and writes them back as the user changes
 * them.
 */
using System.Text;

namespace NIGraph
{
    [System.Serializable]
    public class DataModel
    {
        #region Constructors
        /// <summary>
        /// Every new instance starts from the defaults below.
        /// </summary>
        public DataModel()
        {
            SetDefaultValues();
        }
        #endregion

        #region Properties
        public bool AutozoomOnAxisX { get; set; }

        public bool AutozoomOnAxisY { get; set; }

        public bool UseLog10OnAxisX { get; set; }

        public bool UseLog10OnAxisY { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Builds a multi-line text dump of the four flags between header and footer lines, with no
        /// trailing newline after the footer.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("---GraphDataModel::---");
            stringBuilder.AppendLine("[UseLog10OnAxisX:" + this.UseLog10OnAxisX.ToString() + " UseLog10OnAxisY: " + this.UseLog10OnAxisY.ToString() + "]");
            stringBuilder.AppendLine("[AutozoomOnAxisX:" + this.AutozoomOnAxisX.ToString() + " AutozoomOnAxisY: " + this.AutozoomOnAxisY.ToString() + "]");
            stringBuilder.Append("----------------------");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Defaults are autozoom on for both axes and a linear scale on both axes.
        /// </summary>
        public void SetDefaultValues()
        {
            this.AutozoomOnAxisX = true;
            this.AutozoomOnAxisY = true;
            this.UseLog10OnAxisX = false;
            this.UseLog10OnAxisY = false;
        }
        #endregion
    }
}
