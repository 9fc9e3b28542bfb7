/*
 * Stand-in for Prism 4 (Microsoft.Practices.Prism), which no package registry serves. It holds only
 * the members the program calls: the view-model base, the commands, the event aggregator, the
 * module contract and the region view registry the shell reads.
 */
using System.ComponentModel;

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
