// Stand-in for Xamarin.CommunityToolkit.ObjectModel: AsyncCommand, AsyncCommand<T> and ObservableRangeCollection<T>.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>A command that runs a task; unless multiple executions are allowed it cannot run while a run is going on.</summary>
    public class AsyncCommand : ICommand
    {
        readonly Func<object, Task> _execute;
        readonly bool _allowsMultipleExecutions;
        int _executions;

        /// <summary>
        /// The toolkit's AsyncCommand also takes canExecute and onException arguments; this stub
        /// has neither, so CanExecute depends only on whether a run is going on, and an exception
        /// from the task is rethrown out of the async void Execute.
        /// </summary>
        public AsyncCommand(Func<Task> execute, bool allowsMultipleExecutions = true)
            : this(parameter => execute(), allowsMultipleExecutions)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        internal AsyncCommand(Func<object, Task> execute, bool allowsMultipleExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _allowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsExecuting => _executions > 0;

        public bool CanExecute(object parameter) => _allowsMultipleExecutions || !IsExecuting;

        public async void Execute(object parameter) => await ExecuteAsync(parameter);

        /// <summary>Runs the command and returns when its task has ended.</summary>
        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter))
                return;

            _executions++;
            if (_executions == 1)
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                await _execute(parameter);
            }
            finally
            {
                _executions--;
                if (_executions == 0)
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>An AsyncCommand whose parameter is of type T.</summary>
    public class AsyncCommand<T> : AsyncCommand
    {
        public AsyncCommand(Func<T, Task> execute, bool allowsMultipleExecutions = true)
            : base(parameter => execute(parameter == null ? default : (T)parameter), allowsMultipleExecutions)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }
    }

    /// <summary>An ObservableCollection that adds or replaces many items with one change notice.</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// The toolkit's AddRange by default raises one Add notice listing the new items; this stub
        /// always raises Reset instead.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            CheckReentrancy();
            var added = false;
            foreach (var item in collection)
            {
                Items.Add(item);
                added = true;
            }
            if (added)
                RaiseReset();
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            CheckReentrancy();
            var items = new List<T>(collection);
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);
            RaiseReset();
        }

        void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
