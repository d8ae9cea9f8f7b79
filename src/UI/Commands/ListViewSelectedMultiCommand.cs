using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace EltaTo.AMS.VideoImportUtility2.UI.Commands
{
    /// <summary>
    /// Enabled while the list view has at least one selected item whose runtime type is exactly T
    /// and no CanExecute handler vetoes. Execute hands every such item, in selection order, to
    /// DoExecute as a new list, so handlers may change the list view's items while walking it.
    /// </summary>
    public class ListViewSelectedMultiCommand<T> : ICommand
    {
        private ListView _lv;

        public delegate void ExecutedParamEventHandler(ListView sender, object parameter, List<T> items);
        protected ExecutedParamEventHandler _execute;
        public ExecutedParamEventHandler DoExecute
        {
            get { return _execute; }
            set { _execute = value; }
        }

        // Each handler may set execute to false; it starts true.
        public delegate void CanExecuteEventHandler(ref bool execute);
        protected CanExecuteEventHandler _canExecute;
        public CanExecuteEventHandler CanExecute
        {
            get { return _canExecute; }
            set { _canExecute = value; }
        }

        protected EventHandler _canExecuteChanged;
        protected object _eventLocker = new object();

        public ListViewSelectedMultiCommand(ListView lv)
        {
            _lv = lv;
            // Every selection change raises CanExecuteChanged with the list view's own sender and
            // arguments, so bound controls query CanExecute again.
            _lv.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler((sender, e) => { this.NotifyCanExecuteChanged(sender, e); });
        }

        /// <summary>The selected items whose runtime type is exactly T, in selection order.</summary>
        private List<T> SelectedItemsOfT()
        {
            List<T> items = new List<T>();
            if (_lv == null || _lv.SelectedItems == null)
                return items;

            foreach (object o in _lv.SelectedItems)
                if (o != null && o.GetType() == typeof(T))
                    items.Add((T)o);
            return items;
        }

        #region Event management
            public event EventHandler CanExecuteChanged
            {
                add
                {
                    lock (_eventLocker)
                        this._canExecuteChanged += value;
                }
                remove
                {
                    lock (_eventLocker)
                    {
                        // Removing null drops every subscriber at once.
                        if (value == null)
                            _canExecuteChanged = null;
                        else
                            this._canExecuteChanged -= value;
                    }
                }
            }

            protected void NotifyCanExecuteChanged(object sender, EventArgs e)
            {
                EventHandler x;
                // The delegate is copied under the lock and invoked outside it, so a handler may
                // subscribe or unsubscribe without blocking.
                lock (_eventLocker)
                    x = _canExecuteChanged;
                if (x != null)
                    x(sender, e);
            }
        #endregion

        #region ICommand
            bool ICommand.CanExecute(object parameter)
            {
                if (SelectedItemsOfT().Count <= 0)
                    return false;

                // Every handler sees the same flag, so any one of them can veto.
                bool execute = true;
                if (_canExecute != null)
                    _canExecute(ref execute);
                return execute;
            }

            void ICommand.Execute(object parameter)
            {
                // Execute can be called without CanExecute, so the selection is tested again
                // here. Nothing runs when no handler is set or nothing of type T is selected.
                if (_execute == null)
                    return;

                List<T> items = SelectedItemsOfT();
                if (items.Count <= 0)
                    return;

                _execute(_lv, parameter, items);
            }
        #endregion
    }
}
