/*
 * Wraps a private Dictionary and raises CollectionChanged after each change so bindings can
 * refresh. Both Add overloads, and indexer writes to a new key, raise Add. Indexer writes to an
 * existing key raise Replace, a removal raises Remove only when it succeeded, and Clear raises
 * Reset. Reads, enumeration, Keys and Values go straight to the inner dictionary and raise
 * nothing. Handlers run synchronously on the calling thread, after the inner dictionary has
 * already changed.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RentaLia.UITools
{
    public class ObservableDictionary<TKey, TValue>
    : IDictionary<TKey, TValue>, INotifyCollectionChanged
    {
        /// <summary>
        /// The only storage; every member delegates to it, using the default equality comparer for
        /// TKey.
        /// </summary>
        private readonly IDictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void NotifyCollectionChanged(NotifyCollectionChangedEventArgs changeEvent)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a NullReferenceException.
            NotifyCollectionChangedEventHandler eventHandler = CollectionChanged;
            if (eventHandler != null)
            {
                eventHandler(this, changeEvent);
            }
        }

        #region IDictionary<TKey,TValue> Members

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            var item = new KeyValuePair<TKey, TValue>(key, value);
            // A duplicate key throws here, before any event is raised, so listeners never see a
            // failed add.
            _dictionary.Add(item);
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public bool Remove(TKey key)
        {
            // The pair is captured before removal because the Remove event must carry the old
            // value. This is a linear scan that matches with Key.Equals; if the key is absent, the
            // default pair is found, Remove returns false and no event is sent.
            var itemRemoved = _dictionary.FirstOrDefault(x => x.Key.Equals(key));
            var removed = _dictionary.Remove(key);
            if (removed)
            {
                NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemRemoved));
            }
            return removed;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set
            {
                // Presence is checked before the write, because afterwards the key always exists.
                // For example, on an empty dictionary d["a"]=1 raises Add with ("a",1), then
                // d["a"]=2 raises Replace with new ("a",2) and old ("a",1).
                var isNewKey = !_dictionary.ContainsKey(key);
                // Captured before the overwrite; for a new key this is the default pair and is not
                // used.
                var oldItem = _dictionary.FirstOrDefault(x => x.Key.Equals(key));
                var item = new KeyValuePair<TKey, TValue>(key, value);
                _dictionary[key] = value;
                NotifyCollectionChanged(isNewKey ?
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem));
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                return _dictionary.Keys;
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                return _dictionary.Values;
            }
        }

        #endregion

        #region IEnumerable<TKey> Members

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            _dictionary.Add(item);
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public void Clear()
        {
            _dictionary.Clear();
            // Reset carries no items, so listeners must reread the whole collection.
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return _dictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            _dictionary.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Through the ICollection path the pair is removed only when both the key and the
            // value match, using the default comparer for TValue; otherwise it returns false and
            // nothing is raised.
            bool removed = _dictionary.Remove(item);
            if (removed)
            {
                NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            }
            return removed;
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return _dictionary.IsReadOnly; }
        }

        #endregion
    }
}
