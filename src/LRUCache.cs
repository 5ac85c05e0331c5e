/*
 * Caches values by key in reusable slots of an LRUCacheStore, with a dictionary from each live key
 * to its slot index. Each read or write stamps the entry with a rising counter, and eviction
 * removes the live entry with the smallest stamp. A removed slot stays in the store, flagged in
 * RemovedList, and the next new key fills it, so the store's lists only grow until Clear.
 */
using System;
using System.Collections.Generic;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// Keeps at most MaxItems values. Reading or writing a key makes it the most recent; adding
    /// past MaxItems evicts the least recent.
    /// </summary>
    internal class LRUCache<TKey, TValue>
    {
        private LRUCacheStore<TKey, TValue> _innerCache = new LRUCacheStore<TKey, TValue>();
        /// <summary>
        /// Holds only live keys, so its count is the cache's Count, while the store's lists also
        /// keep freed slots.
        /// </summary>
        private Dictionary<TKey, int> _slots = new Dictionary<TKey, int>();
        private int _maxItems;
        /// <summary>
        /// Rises by one on every read and write, so a larger LastUsed means more recently used.
        /// </summary>
        private long _clock;

        public LRUCache(int maxItems)
        {
            _maxItems = maxItems;
        }

        /// <summary>
        /// Lowering it evicts the least recent values down to the new limit.
        /// </summary>
        public int MaxItems
        {
            get { return _maxItems; }
            set
            {
                _maxItems = value;
                this.EvictToMaxItems();
            }
        }

        public int Count
        {
            get { return _slots.Count; }
        }

        public LRUCacheStore<TKey, TValue> InnerCache
        {
            get { return _innerCache; }
        }

        public TValue this[TKey key]
        {
            get
            {
                // A key that is not in the cache throws from the dictionary lookup, so callers
                // check ContainsKey first.
                LRUCacheEntry<TValue> entry = _innerCache.ValueList[_slots[key]];
                entry.LastUsed = ++_clock;
                return entry.Value;
            }
            set
            {
                int slot;
                if (!_slots.TryGetValue(key, out slot))
                {
                    // A new key takes the first freed slot, and only when none is free do the
                    // three lists grow by one together, which keeps them aligned.
                    slot = _innerCache.RemovedList.IndexOf(true);
                    if (slot == -1)
                    {
                        slot = _innerCache.KeyList.Count;
                        _innerCache.KeyList.Add(key);
                        _innerCache.ValueList.Add(new LRUCacheEntry<TValue>());
                        _innerCache.RemovedList.Add(false);
                    }
                    _innerCache.KeyList[slot] = key;
                    _innerCache.RemovedList[slot] = false;
                    _slots.Add(key, slot);
                }

                LRUCacheEntry<TValue> entry = _innerCache.ValueList[slot];
                entry.Value = value;
                entry.LastUsed = ++_clock;
                // The entry just written holds the highest stamp, so it is evicted only when
                // MaxItems is zero. Example: with MaxItems 2, set A, set B, read A, set C; B has
                // the oldest stamp and goes.
                this.EvictToMaxItems();
            }
        }

        public bool ContainsKey(TKey key)
        {
            return _slots.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            int slot;
            if (!_slots.TryGetValue(key, out slot))
            {
                return false;
            }

            _slots.Remove(key);
            _innerCache.RemovedList[slot] = true;
            _innerCache.KeyList[slot] = default(TKey);
            // The entry object stays in the slot for reuse, and only its key and value are
            // cleared.
            _innerCache.ValueList[slot].Value = default(TValue);
            return true;
        }

        public void Clear()
        {
            _slots.Clear();
            _innerCache.KeyList.Clear();
            _innerCache.ValueList.Clear();
            _innerCache.RemovedList.Clear();
        }

        private void EvictToMaxItems()
        {
            // Each pass scans every slot for the live entry with the smallest stamp, so each
            // eviction takes time linear in the store's size.
            while (_slots.Count > _maxItems)
            {
                int oldest = -1;
                for (int i = 0; i < _innerCache.ValueList.Count; i++)
                {
                    if (!_innerCache.RemovedList[i] && (oldest == -1 || _innerCache.ValueList[i].LastUsed < _innerCache.ValueList[oldest].LastUsed))
                    {
                        oldest = i;
                    }
                }
                this.Remove(_innerCache.KeyList[oldest]);
            }
        }
    }
}
