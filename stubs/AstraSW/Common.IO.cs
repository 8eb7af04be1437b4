// Stand-in for the absent vendor framework: the storage helper that decides which items a property change marks for storing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace AstraSW.Common.IO
{
    public class StorageHelper
    {
        public static readonly StorageHelper Instance = new StorageHelper();

        private readonly ObservableCollection<IItemsSelector> _storableItemsSelectors = new ObservableCollection<IItemsSelector>();
        private int _suppressCount;

        public interface IItemsSelector
        {
            bool CanSelect(object item);
            IEnumerable<object> Select(object item, PropertyChangedEventArgs e);
        }

        public class DelegateBasedItemsSelector : IItemsSelector
        {
            private readonly Func<object, bool> _canSelect;
            private readonly Func<object, PropertyChangedEventArgs, IEnumerable<object>> _select;

            public DelegateBasedItemsSelector(Func<object, bool> canSelect, Func<object, PropertyChangedEventArgs, IEnumerable<object>> select)
            {
                _canSelect = canSelect;
                _select = select;
            }

            public bool CanSelect(object item)
            {
                return _canSelect(item);
            }

            public IEnumerable<object> Select(object item, PropertyChangedEventArgs e)
            {
                return _select(item, e);
            }
        }

        public ObservableCollection<IItemsSelector> StorableItemsSelectors { get { return _storableItemsSelectors; } }

        public bool IsStorageSuppressed { get { return Volatile.Read(ref _suppressCount) > 0; } }

        public IDisposable SuppressStorage()
        {
            Interlocked.Increment(ref _suppressCount);
            return new Suppression(this);
        }

        public IEnumerable<object> GetStorableItems(object item, PropertyChangedEventArgs e)
        {
            if (IsStorageSuppressed || item == null) return Enumerable.Empty<object>();
            return _storableItemsSelectors.Where(s => s.CanSelect(item)).SelectMany(s => s.Select(item, e) ?? Enumerable.Empty<object>()).Distinct().ToArray();
        }

        private sealed class Suppression : IDisposable
        {
            private StorageHelper _owner;

            public Suppression(StorageHelper owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                var owner = Interlocked.Exchange(ref _owner, null);
                if (owner != null) Interlocked.Decrement(ref owner._suppressCount);
            }
        }
    }
}
