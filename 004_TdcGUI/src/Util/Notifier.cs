using System;
using System.ComponentModel;

namespace Util
{
    /// <summary>
    /// Base of the data models: raises PropertyChanged for the bindings. The event is not saved
    /// with the model.
    /// </summary>
    [Serializable]
    public class Notifier : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
