/*
 * A dictionary, with only what the ACL editor uses (values by key, Keys, enumeration), that tells
 * its observers about changes. A new key, or a value set to true, is told as an Add of the new
 * pair; any other change of a value as a Replace. Setting a value it already holds tells nothing.
 * Keys and the enumeration are copies, so a loop over them may write values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SetACL_Studio.Helpers
{
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set
            {
                TValue oldValue;
                if (!_dictionary.TryGetValue(key, out oldValue))
                {
                    Add(key, value);
                    return;
                }
                if (EqualityComparer<TValue>.Default.Equals(oldValue, value))
                    return;

                _dictionary[key] = value;
                var newItem = new KeyValuePair<TKey, TValue>(key, value);
                if (value is bool && (bool)(object)value)
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem));
                else
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, new KeyValuePair<TKey, TValue>(key, oldValue)));
            }
        }

        public ICollection<TKey> Keys
        {
            get { return new List<TKey>(_dictionary.Keys); }
        }

        public void Add(TKey key, TValue value)
        {
            _dictionary.Add(key, value);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        /// <summary>
        /// Enumerates a copy, so that values may be written during the loop.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return new List<KeyValuePair<TKey, TValue>>(_dictionary).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // "Item[]" lets bindings to an indexer, such as ActivePermissions[full], update.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs("Item[]"));
            }

            var collectionChanged = CollectionChanged;
            if (collectionChanged != null)
                collectionChanged(this, e);
        }
    }
}
