/*
 * Raises change notifications for bound properties: subclasses call RaisePropertyChanged with a
 * name, and nothing happens without subscribers.
 */
using System.ComponentModel;

namespace IRwin.Models
{
    internal abstract class BindableModelBase: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
