/*
 * Models a named configuration block that holds a list of links and a list of properties, and
 * notifies listeners through PropertyChanged when the name, links or properties are replaced.
 * Links must be unique by both Command and Name, whether added one at a time or replaced as a
 * whole array. Assigning Properties also looks for the block's enable property and derives
 * IsEnabled from it, raising IsEnabledChanged only when the value actually flips.
 */
using ScpiUtils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ConfigEditor
{
    public class BlockDataModel: INotifyPropertyChanged
    {
        private string name;
        private List<LinkDataModel> links = new List<LinkDataModel>();

        private bool isEnabled = true;

        [Category("Action")]
        [Description("Fires when the IsEnabledChanged changed")]
        public event EventHandler IsEnabledChanged;

        public BlockDataModel(string name)
        {
            Name = name;
        }

        public void AddLink(LinkDataModel newLink)
        {
            // Rejects the new link if any existing link shares its Command or its Name, using
            // default equality, so the list is left unchanged on failure.
            if (links.Any(link => link.Command == newLink.Command || link.Name == newLink.Name))
            {
                throw new Exception("Link already exists.");
            }
            links.Add(newLink);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Links)));
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }
        public LinkDataModel[] Links
        {
            get
            {
                // Returns a copy, so callers cannot grow the internal list without going through
                // the duplicate check and the notification.
                return links.ToArray();
            }
            set
            {
                // Each link is compared with every other entry, and any shared Command or Name
                // rejects the whole array before the current links are cleared.
                if (value.Any(link => value.Except(new List<LinkDataModel> { link }).Any(otherLink => otherLink.Command == link.Command || otherLink.Name == link.Name)))
                {
                    throw new Exception("Duplicated link name or command in links list.");
                }
                links.Clear();
                links.AddRange(value);

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Links)));
            }
        }
        public bool IsEnabled
        {
            get { return isEnabled; }
            // Only Properties sets this value; without the inequality check, IsEnabledChanged
            // would fire on every reassignment.
            private set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    IsEnabledChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        private IReadOnlyList<BlockProperty> properties = new List<BlockProperty>();
        public IReadOnlyList<BlockProperty> Properties
        {
            get
            {
                return properties;
            }
            set
            {
                properties = value;

                foreach (BlockProperty property in properties)
                {
                    // Only the first matching property counts: "ON" in any case enables the block,
                    // and any other value disables it. If no property matches, IsEnabled keeps its
                    // previous value.
                    if (property.Name.Equals(ScpiCommand.Abbreviate(Name + ":ENAB"), StringComparison.OrdinalIgnoreCase))
                    {
                        IsEnabled = "ON".Equals(property.Value, StringComparison.OrdinalIgnoreCase);
                        break;
                    }
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Properties)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
