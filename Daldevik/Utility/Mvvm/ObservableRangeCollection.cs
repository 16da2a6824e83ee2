using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Daldevik.Utility.Mvvm
{
    /// <summary>
    /// ObservableCollection with range and dispatcher-bound operations. Views bind to these
    /// collections and refuse changes from other threads, so every change made off the
    /// dispatcher's thread runs on it (the caller waits for it).
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection() { }

        public ObservableRangeCollection(IEnumerable<T> items) : base(items) { }

        /// <summary>
        /// The UI dispatcher (ViewModel.MainDispatcher, set by MainPage). Before it is set, the
        /// calling thread's dispatcher, which runs Invoke inline.
        /// </summary>
        public Dispatcher Dispatcher => ViewModels.ViewModel.MainDispatcher ?? Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Adds all items and raises one Reset notification.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            if (!Dispatcher.CheckAccess())
            {
                OnDispatcherThread(() => AddRange(items));
                return;
            }
            CheckReentrancy();
            foreach (var item in items)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Clears the collection on the dispatcher thread and waits for it.
        /// </summary>
        public void ClearAllItems()
        {
            OnDispatcherThread(Clear);
        }

        protected override void InsertItem(int index, T item) => OnDispatcherThread(() => base.InsertItem(index, item));
        protected override void SetItem(int index, T item) => OnDispatcherThread(() => base.SetItem(index, item));
        protected override void RemoveItem(int index) => OnDispatcherThread(() => base.RemoveItem(index));
        protected override void MoveItem(int oldIndex, int newIndex) => OnDispatcherThread(() => base.MoveItem(oldIndex, newIndex));
        protected override void ClearItems() => OnDispatcherThread(base.ClearItems);

        void OnDispatcherThread(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(DispatcherPriority.Normal, action);
        }

        public Task AddItemAsync(T item)
        {
            return OnDispatcher(() => Add(item));
        }

        /// <summary>
        /// Adds the items one by one on the dispatcher thread; stops when the token is cancelled.
        /// </summary>
        public async Task AddItems(IEnumerable<T> items, CancellationTokenSource token)
        {
            foreach (var item in items)
            {
                if (token?.IsCancellationRequested == true)
                    break;
                await OnDispatcher(() => Add(item));
            }
        }

        public Task RemoveAsync(T item)
        {
            return OnDispatcher(() => Remove(item));
        }

        /// <summary>
        /// Runs inline on the dispatcher's own thread, otherwise queues the action on it.
        /// </summary>
        Task OnDispatcher(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }
            return dispatcher.InvokeAsync(action).Task;
        }
    }
}
