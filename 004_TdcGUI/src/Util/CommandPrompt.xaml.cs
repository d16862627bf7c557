/*
 * A suggestion popup follows the typed text and lets the keyboard or mouse pick a completion. The
 * trimmed line is sent through the ScpiCommunicator given to SetScpiCommunicator, which must be
 * set before anything is sent. Completions come from an XML command file loaded once at
 * construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Util.AutoComplete_TextBox;

namespace Util
{
    /// <summary>
    /// The SCPI console: a command line with completions from the command tree. Commands go out
    /// unmuted, so they and their answers show in the SCPI log.
    /// </summary>
    public partial class CommandPrompt : UserControl
    {
        private readonly CommandSuggestionProvider suggestionProvider = new CommandSuggestionProvider();
        private TdcGUI.ScpiCommunicator scpiCommunicator;

        public CommandPrompt()
        {
            InitializeComponent();
            // The path is relative, so it is resolved against the process's current directory.
            suggestionProvider.LoadFromXml("src/Util/ScpiCommands.xml");
        }

        public void SetScpiCommunicator(TdcGUI.ScpiCommunicator scpiCommunicator)
        {
            this.scpiCommunicator = scpiCommunicator;
        }

        private void Send()
        {
            var command = textBox_command.Text.Trim();
            popup_suggestions.IsOpen = false;
            // A blank line sends nothing and leaves the box as it is.
            if (command.Length == 0)
                return;
            try
            {
                scpiCommunicator.SendCommand(command, false);
            }
            catch (TdcGUI.src.TdcGUI.Exceptions.TdcConnexionException ex)
            {
                // A failed exchange (no device) is logged like an answer.
                scpiCommunicator.LogContainer?.Log(command, ex.Message);
            }
            // The box is cleared after every send, including one that failed and was logged.
            textBox_command.Clear();
        }

        private void Accept()
        {
            // Tab with nothing selected takes the first suggestion; Tab only gets here while the
            // popup is open, and the popup only opens with at least one item.
            var suggestion = (listBox_suggestions.SelectedItem ?? listBox_suggestions.Items[0]).ToString();
            popup_suggestions.IsOpen = false;
            textBox_command.Text = suggestion;
            textBox_command.CaretIndex = suggestion.Length;
        }

        private void TextBox_command_TextChanged(object sender, TextChangedEventArgs e)
        {
            listBox_suggestions.ItemsSource = suggestionProvider.GetSuggestions(textBox_command.Text);
            // An empty box hides the popup even if the provider returns suggestions.
            popup_suggestions.IsOpen = textBox_command.Text.Length > 0 && !listBox_suggestions.Items.IsEmpty;
        }

        // Enter sends, Tab takes the chosen completion (else the first), Up/Down choose one,
        // Escape hides them.
        private void TextBox_command_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool open = popup_suggestions.IsOpen;
            switch (e.Key)
            {
                case Key.Enter: Send(); break;
                case Key.Tab when open: Accept(); break;
                // Down wraps from the last suggestion to the first; with none selected (index -1)
                // it picks the first.
                case Key.Down when open: listBox_suggestions.SelectedIndex = (listBox_suggestions.SelectedIndex + 1) % listBox_suggestions.Items.Count; break;
                // Up stops at the first suggestion instead of wrapping.
                case Key.Up when open: listBox_suggestions.SelectedIndex = System.Math.Max(0, listBox_suggestions.SelectedIndex - 1); break;
                case Key.Escape: popup_suggestions.IsOpen = false; break;
                // Other keys reach the text box as usual. Handled keys are marked handled so that
                // Tab does not move focus and the arrows do not move the caret.
                default: return;
            }
            if (listBox_suggestions.SelectedItem != null)
                listBox_suggestions.ScrollIntoView(listBox_suggestions.SelectedItem);
            e.Handled = true;
        }

        private void Button_send_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void ListBox_suggestions_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (listBox_suggestions.SelectedItem != null)
                Accept();
            // Focus returns to the command line so typing can go on after a click.
            textBox_command.Focus();
        }
    }
}
