using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Lorvarix
{
    /// <summary>
    /// ObservableCollection that also tells when one of its items changes (CollectionItemChanged).
    /// Both events are raised on the SynchronizationContext that the collection was created on (posted, never waited for),
    /// so that items added from a socket thread reach handlers that change collections shown by WPF.
    /// </summary>
    public class Collection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext? _context = SynchronizationContext.Current;

        public event PropertyChangedEventHandler? CollectionItemChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += Item_PropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is INotifyPropertyChanged notifier)
                notifier.PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            if (this[index] is INotifyPropertyChanged oldNotifier)
                oldNotifier.PropertyChanged -= Item_PropertyChanged;
            base.SetItem(index, item);
            if (item is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += Item_PropertyChanged;
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                if (item is INotifyPropertyChanged notifier)
                    notifier.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            Raise(() => CollectionItemChanged?.Invoke(sender, e));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            Raise(() => base.OnCollectionChanged(e));
        }

        private void Raise(Action raise)
        {
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => raise(), null);
            else
                raise();
        }
    }
}
