/*
 * Exposes a caller's IList through a RearrangedListView that sorts, filters, groups and inserts
 * special rows such as section headers. Changing ItemsSource or Filter queues an auto refresh, and
 * the refresh hands every current setting to the view and rebuilds it; reads by index then go to
 * the view's rows. Item changes reported to the data source are passed into the view once it has
 * rows, and the view reports back through a LocalDataSourceNotifier, which updates ActualCount and
 * the update notifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Infragistics.Controls.DataSource.Implementation;
using Infragistics.Win.DataVisualization.DataSource;

namespace Infragistics.Controls.DataSource
{
    /// <summary>
    /// Shows a caller's list sorted, filtered and grouped, with section headers, footers and
    /// shifted rows for pinned rows, through a rearranged view of it.
    /// </summary>
    public class LocalDataSource : BaseDataSource
    {
        internal const string ItemsSourcePropertyName = "ItemsSource";
        internal const string FilterPropertyName = "Filter";

        private IList _itemsSource;
        private RearrangedListViewFilter _filter;
        private LocalDataSourceList _list;
        private RearrangedListView _view;
        private LocalDataSourceNotifier _notifier;

        public LocalDataSource()
        {
            // The list, view and notifier are made once and kept; refreshes only change what they
            // hold, so the view and notifier stay tied to this object.
            _list = new LocalDataSourceList();
            _view = new RearrangedListView(_list);
            _notifier = new LocalDataSourceNotifier(this, _view);
        }

        internal override BaseDataSource CreateExternalObject()
        {
            return this;
        }

        /// <summary>
        /// No provider: rows come from ItemsSource through the view.
        /// </summary>
        protected override IDataSourceDataProvider ActualBaseDataProvider
        {
            get { return null; }
        }

        public IList ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                IList oldValue = _itemsSource;
                _itemsSource = value;
                // Assigning the same list again raises no update and so queues no refresh.
                if (oldValue != _itemsSource)
                {
                    this.OnPropertyUpdated(ItemsSourcePropertyName, oldValue, _itemsSource);
                }
            }
        }

        /// <summary>
        /// Only the items for which it returns true are shown; null shows every item.
        /// </summary>
        public RearrangedListViewFilter Filter
        {
            get { return _filter; }
            set
            {
                RearrangedListViewFilter oldValue = _filter;
                _filter = value;
                if (oldValue != _filter)
                {
                    this.OnPropertyUpdated(FilterPropertyName, oldValue, _filter);
                }
            }
        }

        protected override void PropertyUpdatedOverride(string propertyName, object oldValue, object newValue)
        {
            base.PropertyUpdatedOverride(propertyName, oldValue, newValue);

            switch (propertyName)
            {
                case ItemsSourcePropertyName:
                case FilterPropertyName:
                    this.QueueAutoRefresh();
                    break;
            }
        }

        /// <summary>
        /// Hands the view every setting and rebuilds it.
        /// </summary>
        protected override void RefreshInternalOverride()
        {
            base.RefreshInternalOverride();

            // Group descriptions come first so rows are ordered by group key before the sort keys,
            // which keeps each group's rows together; grouping by a region and sorting by a name
            // orders by region, then by name within each region.
            List<SortDescription> groupAndSort = new List<SortDescription>(this.GroupDescriptions.All);
            groupAndSort.AddRange(this.SortDescriptions.All);

            _list.List = this.ItemsSource;
            _view.DataSource = this;
            _view.GroupDescriptions = this.GroupDescriptions;
            _view.SortDescriptions = this.SortDescriptions;
            _view.IsGrouping = this.HasGroups;
            _view.ShouldEmitSectionHeaders = this.ShouldEmitSectionHeaders;
            _view.ShouldEmitSectionFooters = this.ShouldEmitSectionFooters;
            _view.ShouldEmitShiftedRows = this.ShouldEmitShiftedRows;
            // With no group or sort descriptions the view gets no sort comparer, while the group
            // comparer is made even from an empty list.
            _view.SortComparer = groupAndSort.Count > 0 ? this.CreateComparer(groupAndSort) : null;
            _view.GroupComparer = this.CreateComparer(this.GroupDescriptions.All);
            _view.PrimaryKeyComparer = this.CreatePrimaryKeyComparer();
            _view.Filter = this.Filter;
            // The pinned keys kept by the base are handed over on each refresh, so the rebuilt
            // view starts from the current pins.
            _view.SetPinnedKeys(this.PinnedKeys);
            _view.UpdateNotifier = _notifier;
            _view.Refresh();
        }

        private DataSourcePropertiesComparer CreateComparer(List<SortDescription> descriptions)
        {
            // Builds two parallel arrays with one entry per description, in order, so index i
            // pairs a property name with its direction.
            string[] propertyNames = new string[descriptions.Count];
            ListSortDirection[] directions = new ListSortDirection[descriptions.Count];
            for (int i = 0; i < descriptions.Count; i++)
            {
                propertyNames[i] = descriptions[i].PropertyName;
                directions[i] = descriptions[i].Direction;
            }
            return new DataSourcePropertiesComparer(propertyNames, directions, null, this);
        }

        /// <summary>
        /// The row at the view index; null outside the view.
        /// </summary>
        public override object GetItemAtIndex(int index)
        {
            IList rows = _view.View;
            // A negative or too large index, or a view not yet built, gives null instead of
            // throwing.
            if (rows == null || index < 0 || index >= rows.Count)
            {
                return null;
            }
            return rows[index];
        }

        public override object GetItemPropertyAtIndex(int index, string valueName)
        {
            return this.GetItemProperty(this.GetItemAtIndex(index), valueName);
        }

        public override DataSourceRowType GetRowType(int row)
        {
            // Special rows carry their own type and level; any other item is a data row of type
            // Normal at level 0.
            DataSourceSpecialRow special = this.GetItemAtIndex(row) as DataSourceSpecialRow;
            if (special != null)
            {
                return special.RowType;
            }
            return DataSourceRowType.Normal;
        }

        public override int GetRowLevel(int rowIndex)
        {
            DataSourceSpecialRow special = this.GetItemAtIndex(rowIndex) as DataSourceSpecialRow;
            if (special != null)
            {
                return special.Level;
            }
            return 0;
        }

        public override bool IsItemIndexLookupSupported
        {
            get { return true; }
        }

        public override bool IsKeyIndexLookupSupported
        {
            get { return true; }
        }

        /// <summary>
        /// The view index of the data row equal to the item; -1 when there is none.
        /// </summary>
        public override int IndexOfItem(object item)
        {
            IList rows = _view.View;
            for (int i = 0; rows != null && i < rows.Count; i++)
            {
                // Special rows are skipped so that a header or footer never matches; the scan is
                // linear and returns the first equal row.
                if (!(rows[i] is DataSourceSpecialRow) && object.Equals(rows[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The view index of the data row with the primary key; -1 when there is none.
        /// </summary>
        public override int IndexOfKey(object[] key)
        {
            IList rows = _view.View;
            DataSourcePropertiesComparer comparer = _view.PrimaryKeyComparer;
            // With no primary key comparer the loop does not run and the result is -1.
            for (int i = 0; rows != null && comparer != null && i < rows.Count; i++)
            {
                if (!(rows[i] is DataSourceSpecialRow) && comparer.CompareToKey(rows[i], key) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public override void PinRow(object[] key)
        {
            // The base records the pin in every case; the view is told only once it has rows.
            base.PinRow(key);
            if (_view.View != null)
            {
                _view.PinRow(key);
            }
        }

        public override void UnpinRow(object[] key)
        {
            base.UnpinRow(key);
            _view.UnpinRow(key);
        }

        public override bool GetIsRowExpandedAtIndex(int rowIndex)
        {
            // Expansion state is kept by the view, per view row index.
            return _view.GetExpansionStateForRow(rowIndex);
        }

        public override void SetIsRowExpandedAtIndex(int rowIndex, bool state)
        {
            _view.SetIsRowExpandedAtIndex(rowIndex, state);
        }

        protected internal override void OnSetItemOverride(int index, object oldItem, object newItem)
        {
            base.OnSetItemOverride(index, oldItem, newItem);
            if (_view.View != null)
            {
                _view.NotifySetItem(index, oldItem, newItem);
            }
        }

        protected internal override void OnClearItemsOverride()
        {
            base.OnClearItemsOverride();
            // A clear is not passed into the view; a queued refresh rebuilds it instead.
            this.QueueAutoRefresh();
        }

        protected internal override void OnInsertItemOverride(int index, object newItem)
        {
            base.OnInsertItemOverride(index, newItem);
            if (_view.View != null)
            {
                // Insert, remove and set go into the view only after it has rows; before that
                // there are no view rows to adjust.
                _view.NotifyInsertItem(index, newItem);
            }
        }

        protected internal override void OnRemoveItemOverride(int index, object oldItem)
        {
            base.OnRemoveItemOverride(index, oldItem);
            if (_view.View != null)
            {
                _view.NotifyRemoveItem(index, oldItem);
            }
        }
    }
}
