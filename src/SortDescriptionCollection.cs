/*
 * Keeps sort descriptions in a list and raises CollectionChanged with empty event args after each
 * Add, each Clear and each Remove that finds its item. Handlers learn only that something changed,
 * not what. Changes made straight through All raise nothing.
 */
using System;
using System.Collections.Generic;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// An ordered list of sort descriptions that tells its owner of every change.
    /// </summary>
    public class SortDescriptionCollection
    {
        private List<SortDescription> _all = new List<SortDescription>();

        public event EventHandler CollectionChanged;

        public List<SortDescription> All
        {
            get { return _all; }
        }

        public void Add(SortDescription description)
        {
            _all.Add(description);
            this.OnCollectionChanged();
        }

        public bool Remove(SortDescription description)
        {
            bool removed = _all.Remove(description);
            if (removed)
            {
                this.OnCollectionChanged();
            }
            return removed;
        }

        public void Clear()
        {
            // Clear raises the event even when the list was already empty.
            _all.Clear();
            this.OnCollectionChanged();
        }

        private void OnCollectionChanged()
        {
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, EventArgs.Empty);
            }
        }
    }
}
