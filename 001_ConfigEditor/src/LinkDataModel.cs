/*
 * Models a link as a command with an optional display name and a target block, and raises change
 * notifications when the target is replaced; FromStrings builds links from rows of a two-column
 * string array.
 */
using System.ComponentModel;

namespace ConfigEditor
{
    public class LinkDataModel : INotifyPropertyChanged
    {
        private string name;
        private BlockDataModel targetBlock;

        public LinkDataModel(string command, string name = null)
        {
            Command = command;
            Name = name;
        }

        public string Command { get; private set; }

        public string Name
        {
            // Falls back to Command when no name was set, so a null name makes Name read the same
            // as Command.
            get => name ?? Command;
            set => name = value;
        }

        public string Target => TargetBlock?.Name;

        public event PropertyChangedEventHandler PropertyChanged;

        public BlockDataModel TargetBlock
        {
            get { return targetBlock; }
            set
            {
                // Uses reference comparison, so assigning the same block again raises no events.
                if (!ReferenceEquals(targetBlock, value))
                {
                    targetBlock = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetBlock)));
                    // Target is derived from TargetBlock, so bindings to it need their own
                    // notification.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Target)));
                }
            }
        }
        public static LinkDataModel[] FromStrings(string[,] links)
        {
            var list = new System.Collections.Generic.List<LinkDataModel>();
            // Row i supplies the command from column 0 and the name from column 1; any further
            // columns are ignored.
            for (var i = 0; i < links.GetLength(0); i++)
                list.Add(new LinkDataModel(links[i, 0], links[i, 1]));
            return list.ToArray();
        }

    }
}
