/*
 * User control that shows a log collection, given as its DataContext by SetLogEntries. It keeps
 * the view following new entries while the user stays scrolled to the bottom.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Util.SCPI_Logger
{
    /// <summary>
    /// Interaction logic for LogViewer.xaml
    /// </summary>
    public partial class LogViewer : UserControl
    {
        public LogViewer()
        {
            InitializeComponent();
        }

        public void SetLogEntries(ReadOnlyObservableCollection<LogEntry> logEntries)
        {
            DataContext = logEntries;            
        }

        /// <summary>
        /// Starts true, so the view follows entries until the user scrolls away from the end.
        /// </summary>
        private bool autoScroll = true;
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            if (e.ExtentHeightChange == 0)
            {   // Content unchanged : user scroll event
                // Scrolling up stops the following; scrolling back to the very bottom resumes it.
                autoScroll = scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight;
            }
            else
            {   // Content changed : auto scroll if needed
                if (autoScroll)
                    scrollViewer.ScrollToEnd();
            }
        }
    }
}
