// Stand-in for the Alvotor.Utilities.Observables library: an observable collection that can tell its views to reload.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Alvotor.Utilities.Observables
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Raises a Reset, so bound views re-read every item (after items changed in place).
        /// </summary>
        public void TriggerReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
