using System;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// A cached value and the moment it was last used.
    /// </summary>
    internal class LRUCacheEntry<TValue>
    {
        public TValue Value { get; set; }

        public long LastUsed { get; set; }
    }
}
