using System;
using System.Collections.Generic;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// The slots of an LRU cache. The three lists are index-aligned: a slot holds a key, its entry,
    /// and whether the entry was removed, in which case the slot may be used again.
    /// </summary>
    internal class LRUCacheStore<TKey, TValue>
    {
        private List<TKey> _keyList = new List<TKey>();
        private List<LRUCacheEntry<TValue>> _valueList = new List<LRUCacheEntry<TValue>>();
        private List<bool> _removedList = new List<bool>();

        public List<TKey> KeyList
        {
            get { return _keyList; }
        }

        public List<LRUCacheEntry<TValue>> ValueList
        {
            get { return _valueList; }
        }

        public List<bool> RemovedList
        {
            get { return _removedList; }
        }
    }
}
