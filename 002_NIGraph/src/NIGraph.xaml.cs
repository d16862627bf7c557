using System.Windows.Controls;

namespace NIGraph
{
    public partial class NIGraph : UserControl
    {
    }
}
