/*
 * Adapts a WPF ListView to ICommand. The command can execute only while exactly one item is
 * selected and that item's runtime type is exactly T. Executing it hands the list view, the
 * command parameter and the item, typed as T, to the DoExecute delegate. The list view's
 * SelectionChanged event is relayed as CanExecuteChanged, so bound controls re-query their enabled
 * state whenever the selection changes.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace EltaTo.AMS.VideoImportUtility2.UI.Commands
{
    public class ListViewSelectedOneCommand<T> : ICommand
    {
        private ListView _lv;

        public delegate void ExecutedParamEventHandler(ListView sender, object parameter, T item);
        protected ExecutedParamEventHandler _execute;
        public ExecutedParamEventHandler DoExecute
        {
            get { return _execute; }
            set { _execute = value; }
        }

        protected EventHandler _canExecuteChanged;
        protected object _eventLocker = new object();

        public ListViewSelectedOneCommand(ListView lv)
        {
            _lv = lv;
            // The list view's handler keeps a reference to this command for the list view's
            // lifetime. The sender and event args from the list view are passed on unchanged.
            _lv.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler((sender, e) => { this.NotifyCanExecuteChanged(sender, e); });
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
                        // Removing null detaches all CanExecuteChanged subscribers at once.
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
                lock (_eventLocker)
                    x = _canExecuteChanged;
                if (x != null)
                    x(sender, e);
            }
        #endregion

        #region ICommand
            bool ICommand.CanExecute(object parameter)
            {
                if (_lv == null)
                    return false;

                if (_lv.SelectedItems == null || _lv.SelectedItems.Count != 1)
                    return false;

                // An exact type match is required, so an item of a type derived from T disables
                // the command.
                if (_lv.SelectedItem.GetType() != typeof(T))
                    return false;

                return true;
            }

            /// <summary>
            /// Repeats the checks because Execute can be invoked without a prior CanExecute call.
            /// If DoExecute is not set, the call does nothing.
            /// </summary>
            void ICommand.Execute(object parameter)
            {
                if (_execute == null)
                    return;

                if (_lv == null)
                    return;

                if (_lv.SelectedItem.GetType() != typeof(T))
                    return;

                T item = (T)_lv.SelectedItem;
                if (item == null)
                    return;

                _execute(_lv, parameter, item);
            }
        #endregion
    }
}
