// Stand-in for the EltaTo.Config library: base of settings classes that announce their changes.
using System.ComponentModel;

namespace EltaTo.Config
{
    public class ConfigurationBase : INotifyPropertyChanged
    {
        private readonly object _eventLocker = new object();
        private PropertyChangedEventHandler _propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { lock (_eventLocker) _propertyChanged += value; }
            // Removing null detaches every handler at once.
            remove { lock (_eventLocker) { if (value == null) _propertyChanged = null; else _propertyChanged -= value; } }
        }

        protected void NotifyOnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler; lock (_eventLocker) handler = _propertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
