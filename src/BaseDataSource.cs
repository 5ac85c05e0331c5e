/*
 * Keeps the shared settings of a data source and turns their changes into refreshes. Each setter
 * stores the value and reports it only when it differs. The report goes to
 * PropertyUpdatedOverride, which queues a refresh for the settings that shape the rows, as do
 * edits to either description collection. QueueAutoRefresh raises one flag and, given an execution
 * context, schedules FlushAutoRefresh. Refresh clears the flag, hands the descriptions to the
 * provider and calls RefreshInternalOverride. Item notifications and the row queries are virtual
 * hooks with neutral defaults. Pinned keys are matched against rows through a comparer built from
 * the actual primary key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Infragistics.Win.DataVisualization.DataSource;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// What every data source shares: its settings, the queued refresh, the change notifications
    /// and the pinned keys. Each setting tells PropertyUpdatedOverride of its changes, and a change
    /// to a setting that shapes the rows queues a refresh.
    /// </summary>
    public abstract class BaseDataSource : IDataSource, ISupportsDataChangeNotifications
    {
        /// <summary>
        /// These names are the propertyName passed to OnPropertyUpdated and matched in
        /// PropertyUpdatedOverride, so a derived class can test for them by the same constants.
        /// </summary>
        internal const string ExecutionContextPropertyName = "ExecutionContext";
        internal const string UpdateNotifierPropertyName = "UpdateNotifier";
        internal const string FirstVisibleIndexRequestedPropertyName = "FirstVisibleIndexRequested";
        internal const string LastVisibleIndexRequestedPropertyName = "LastVisibleIndexRequested";
        internal const string ActualCountPropertyName = "ActualCount";
        internal const string PrimaryKeyPropertyName = "PrimaryKey";
        internal const string ActualSchemaPropertyName = "ActualSchema";
        internal const string SortDescriptionsPropertyName = "SortDescriptions";
        internal const string GroupDescriptionsPropertyName = "GroupDescriptions";
        internal const string ShouldEmitSectionHeadersPropertyName = "ShouldEmitSectionHeaders";
        internal const string ShouldEmitSectionFootersPropertyName = "ShouldEmitSectionFooters";
        internal const string ShouldEmitShiftedRowsPropertyName = "ShouldEmitShiftedRows";
        internal const string SectionHeaderDisplayModePropertyName = "SectionHeaderDisplayMode";
        internal const string IsSectionCollapsablePropertyName = "IsSectionCollapsable";
        internal const string IsSectionExpandedDefaultPropertyName = "IsSectionExpandedDefault";

        private IDataSourceExecutionContext _executionContext;
        private IDataSourceUpdateNotifier _updateNotifier;
        /// <summary>
        /// Both indexes start at -1, outside any row index, until a caller sets them.
        /// </summary>
        private int _firstVisibleIndexRequested = -1;
        private int _lastVisibleIndexRequested = -1;
        private int _actualCount;
        private string[] _primaryKey;
        private IDataSourceSchema _actualSchema;
        private SortDescriptionCollection _sortDescriptions;
        private SortDescriptionCollection _groupDescriptions;
        /// <summary>
        /// The defaults emit headers but not footers, emit shifted rows, use one combined header
        /// per section, and make sections collapsible and expanded.
        /// </summary>
        private bool _shouldEmitSectionHeaders = true;
        private bool _shouldEmitSectionFooters = false;
        private bool _shouldEmitShiftedRows = true;
        private DataSourceSectionHeaderDisplayMode _sectionHeaderDisplayMode = DataSourceSectionHeaderDisplayMode.Combined;
        private bool _isSectionCollapsable = true;
        private bool _isSectionExpandedDefault = true;
        /// <summary>
        /// This flag is set by QueueAutoRefresh and cleared only in Refresh. It lets many changes
        /// in a row lead to one refresh.
        /// </summary>
        private bool _autoRefreshQueued;
        private List<object[]> _pinnedKeys = new List<object[]>();

        /// <summary>
        /// Sets every field directly: a derived class may not be ready to hear of property updates
        /// yet.
        /// </summary>
        protected BaseDataSource()
        {
            // Subscribing here means that adding or removing a description queues a refresh even
            // before either collection property is ever assigned.
            _sortDescriptions = new SortDescriptionCollection();
            _sortDescriptions.CollectionChanged += this.Descriptions_CollectionChanged;
            _groupDescriptions = new SortDescriptionCollection();
            _groupDescriptions.CollectionChanged += this.Descriptions_CollectionChanged;
        }

        internal abstract BaseDataSource CreateExternalObject();

        /// <summary>
        /// The provider that a refresh hands the sort and group descriptions to, if any.
        /// </summary>
        protected abstract IDataSourceDataProvider ActualBaseDataProvider { get; }

        protected internal IExternalDataSource ExternalDataSource { get; set; }

        /// <summary>
        /// The keys of the pinned rows, in the order they were pinned.
        /// </summary>
        protected List<object[]> PinnedKeys
        {
            get { return _pinnedKeys; }
        }

        public IDataSourceExecutionContext ExecutionContext
        {
            get { return _executionContext; }
            set
            {
                // The check is by reference. ExecutionContext is not among the refresh names, so a
                // change is only reported and queues nothing.
                IDataSourceExecutionContext oldValue = _executionContext;
                _executionContext = value;
                if (oldValue != _executionContext)
                {
                    this.OnPropertyUpdated(ExecutionContextPropertyName, oldValue, _executionContext);
                }
            }
        }

        public IDataSourceUpdateNotifier UpdateNotifier
        {
            get { return _updateNotifier; }
            set
            {
                IDataSourceUpdateNotifier oldValue = _updateNotifier;
                _updateNotifier = value;
                if (oldValue != _updateNotifier)
                {
                    this.OnPropertyUpdated(UpdateNotifierPropertyName, oldValue, _updateNotifier);
                }
            }
        }

        /// <summary>
        /// The visible-index requests are not among the refresh names, so changing them queues no
        /// refresh in this class; only an override of PropertyUpdatedOverride can react to them.
        /// </summary>
        public int FirstVisibleIndexRequested
        {
            get { return _firstVisibleIndexRequested; }
            set
            {
                int oldValue = _firstVisibleIndexRequested;
                _firstVisibleIndexRequested = value;
                if (oldValue != _firstVisibleIndexRequested)
                {
                    this.OnPropertyUpdated(FirstVisibleIndexRequestedPropertyName, oldValue, _firstVisibleIndexRequested);
                }
            }
        }

        public int LastVisibleIndexRequested
        {
            get { return _lastVisibleIndexRequested; }
            set
            {
                int oldValue = _lastVisibleIndexRequested;
                _lastVisibleIndexRequested = value;
                if (oldValue != _lastVisibleIndexRequested)
                {
                    this.OnPropertyUpdated(LastVisibleIndexRequestedPropertyName, oldValue, _lastVisibleIndexRequested);
                }
            }
        }

        /// <summary>
        /// The number of rows, special rows included; set by the data source itself.
        /// </summary>
        public virtual int ActualCount
        {
            get { return _actualCount; }
            // Only code in this assembly can set the count. It is not a refresh name, so setting
            // it during a refresh does not queue another refresh.
            internal set
            {
                int oldValue = _actualCount;
                _actualCount = value;
                if (oldValue != _actualCount)
                {
                    this.OnPropertyUpdated(ActualCountPropertyName, oldValue, _actualCount);
                }
            }
        }

        public string[] PrimaryKey
        {
            get { return _primaryKey; }
            set
            {
                string[] oldValue = _primaryKey;
                _primaryKey = value;
                // Arrays compare by reference here, so assigning a new array with the same names
                // still counts as a change and queues a refresh.
                if (oldValue != _primaryKey)
                {
                    this.OnPropertyUpdated(PrimaryKeyPropertyName, oldValue, _primaryKey);
                }
            }
        }

        /// <summary>
        /// PrimaryKey when it is set, else the primary key of the actual schema.
        /// </summary>
        public string[] ActualPrimaryKey
        {
            get
            {
                // An explicit PrimaryKey wins. For example, PrimaryKey ["ID"] is returned even
                // when the schema names another key.
                if (this.PrimaryKey != null)
                {
                    return this.PrimaryKey;
                }
                if (this.ActualSchema != null)
                {
                    return this.ActualSchema.PrimaryKey;
                }
                return null;
            }
        }

        public IDataSourceSchema ActualSchema
        {
            get { return _actualSchema; }
            internal set
            {
                IDataSourceSchema oldValue = _actualSchema;
                _actualSchema = value;
                if (oldValue != _actualSchema)
                {
                    this.OnPropertyUpdated(ActualSchemaPropertyName, oldValue, _actualSchema);
                }
            }
        }

        public SortDescriptionCollection SortDescriptions
        {
            get { return _sortDescriptions; }
            // The comparison is by reference, so assigning the same collection again does nothing.
            set
            {
                SortDescriptionCollection oldValue = _sortDescriptions;
                _sortDescriptions = value;
                if (oldValue != _sortDescriptions)
                {
                    // The handler moves from the old collection to the new one, so edits to a
                    // replaced collection no longer queue refreshes, and each collection is
                    // subscribed once.
                    oldValue.CollectionChanged -= this.Descriptions_CollectionChanged;
                    _sortDescriptions.CollectionChanged += this.Descriptions_CollectionChanged;
                    this.OnPropertyUpdated(SortDescriptionsPropertyName, oldValue, _sortDescriptions);
                }
            }
        }

        public SortDescriptionCollection GroupDescriptions
        {
            get { return _groupDescriptions; }
            set
            {
                SortDescriptionCollection oldValue = _groupDescriptions;
                _groupDescriptions = value;
                if (oldValue != _groupDescriptions)
                {
                    // Like SortDescriptions, this keeps exactly one subscription, on the
                    // collection now in use.
                    oldValue.CollectionChanged -= this.Descriptions_CollectionChanged;
                    _groupDescriptions.CollectionChanged += this.Descriptions_CollectionChanged;
                    this.OnPropertyUpdated(GroupDescriptionsPropertyName, oldValue, _groupDescriptions);
                }
            }
        }

        public bool ShouldEmitSectionHeaders
        {
            get { return _shouldEmitSectionHeaders; }
            set
            {
                bool oldValue = _shouldEmitSectionHeaders;
                _shouldEmitSectionHeaders = value;
                if (oldValue != _shouldEmitSectionHeaders)
                {
                    this.OnPropertyUpdated(ShouldEmitSectionHeadersPropertyName, oldValue, _shouldEmitSectionHeaders);
                }
            }
        }

        public bool ShouldEmitSectionFooters
        {
            get { return _shouldEmitSectionFooters; }
            set
            {
                bool oldValue = _shouldEmitSectionFooters;
                _shouldEmitSectionFooters = value;
                if (oldValue != _shouldEmitSectionFooters)
                {
                    this.OnPropertyUpdated(ShouldEmitSectionFootersPropertyName, oldValue, _shouldEmitSectionFooters);
                }
            }
        }

        public bool ShouldEmitShiftedRows
        {
            get { return _shouldEmitShiftedRows; }
            set
            {
                bool oldValue = _shouldEmitShiftedRows;
                _shouldEmitShiftedRows = value;
                if (oldValue != _shouldEmitShiftedRows)
                {
                    this.OnPropertyUpdated(ShouldEmitShiftedRowsPropertyName, oldValue, _shouldEmitShiftedRows);
                }
            }
        }

        public DataSourceSectionHeaderDisplayMode SectionHeaderDisplayMode
        {
            get { return _sectionHeaderDisplayMode; }
            set
            {
                DataSourceSectionHeaderDisplayMode oldValue = _sectionHeaderDisplayMode;
                _sectionHeaderDisplayMode = value;
                if (oldValue != _sectionHeaderDisplayMode)
                {
                    this.OnPropertyUpdated(SectionHeaderDisplayModePropertyName, oldValue, _sectionHeaderDisplayMode);
                }
            }
        }

        public bool IsSectionCollapsable
        {
            get { return _isSectionCollapsable; }
            set
            {
                bool oldValue = _isSectionCollapsable;
                _isSectionCollapsable = value;
                if (oldValue != _isSectionCollapsable)
                {
                    this.OnPropertyUpdated(IsSectionCollapsablePropertyName, oldValue, _isSectionCollapsable);
                }
            }
        }

        public bool IsSectionExpandedDefault
        {
            get { return _isSectionExpandedDefault; }
            set
            {
                bool oldValue = _isSectionExpandedDefault;
                _isSectionExpandedDefault = value;
                if (oldValue != _isSectionExpandedDefault)
                {
                    this.OnPropertyUpdated(IsSectionExpandedDefaultPropertyName, oldValue, _isSectionExpandedDefault);
                }
            }
        }

        public bool HasGroups
        {
            // This only counts the descriptions; grouped rows exist only after a refresh has run.
            get { return this.GroupDescriptions.All.Count > 0; }
        }

        /// <summary>
        /// Every setter reports through this one method, so overriding PropertyUpdatedOverride sees
        /// every reported change.
        /// </summary>
        protected void OnPropertyUpdated(string propertyName, object oldValue, object newValue)
        {
            this.PropertyUpdatedOverride(propertyName, oldValue, newValue);
        }

        /// <summary>
        /// Queues a refresh when a setting that shapes the rows has changed.
        /// </summary>
        protected virtual void PropertyUpdatedOverride(string propertyName, object oldValue, object newValue)
        {
            // ExecutionContext, UpdateNotifier, the visible-index requests, ActualCount and
            // ActualSchema are not listed, so they fall through and queue nothing.
            switch (propertyName)
            {
                case PrimaryKeyPropertyName:
                case SortDescriptionsPropertyName:
                case GroupDescriptionsPropertyName:
                case ShouldEmitSectionHeadersPropertyName:
                case ShouldEmitSectionFootersPropertyName:
                case ShouldEmitShiftedRowsPropertyName:
                case SectionHeaderDisplayModePropertyName:
                case IsSectionCollapsablePropertyName:
                case IsSectionExpandedDefaultPropertyName:
                    this.QueueAutoRefresh();
                    break;
            }
        }

        private void Descriptions_CollectionChanged(object sender, EventArgs e)
        {
            this.QueueAutoRefresh();
        }

        /// <summary>
        /// Marks a refresh as pending; with an execution context, asks it to flush the refresh.
        /// </summary>
        public virtual void QueueAutoRefresh()
        {
            // A second call while a refresh is pending returns here. For example, adding a group
            // description and then a sort description gives one Execute call, not two.
            if (_autoRefreshQueued)
            {
                return;
            }
            _autoRefreshQueued = true;

            // Without an execution context nothing runs until FlushAutoRefresh or Refresh is
            // called directly, as Program does after its settings.
            if (this.ExecutionContext != null)
            {
                // The context gets FlushAutoRefresh, not Refresh. If Refresh already ran before
                // the callback fires, the flag is false and the rows are not rebuilt twice.
                this.ExecutionContext.Execute(this.FlushAutoRefresh);
            }
        }

        /// <summary>
        /// Runs a pending refresh now.
        /// </summary>
        public virtual void FlushAutoRefresh()
        {
            // With nothing queued this is a no-op, so it can be called freely after any batch of
            // settings.
            if (_autoRefreshQueued)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Hands the sort and group descriptions to the provider, if any, and rebuilds the rows.
        /// </summary>
        public virtual void Refresh()
        {
            // The flag is cleared before any work. A setting changed during the refresh therefore
            // queues a new refresh instead of being lost.
            _autoRefreshQueued = false;

            IDataSourceDataProvider provider = this.ActualBaseDataProvider;
            if (provider != null)
            {
                // The provider receives these same collection instances, not copies made here.
                provider.SortDescriptions = this.SortDescriptions;
                provider.GroupDescriptions = this.GroupDescriptions;
            }

            // This base version does nothing. The rebuild of rows happens in a derived override.
            this.RefreshInternalOverride();
        }

        protected virtual void RefreshInternalOverride()
        {
        }

        /// <summary>
        /// Each public Notify method forwards to a protected On method, which forwards to a virtual
        /// override. Only clearing does more on the way.
        /// </summary>
        public void NotifySetItem(int index, object oldItem, object newItem)
        {
            this.OnSetItem(index, oldItem, newItem);
        }

        public void NotifyClearItems()
        {
            this.OnClearItems();
        }

        public void NotifyInsertItem(int index, object newItem)
        {
            this.OnInsertItem(index, newItem);
        }

        public void NotifyRemoveItem(int index, object oldItem)
        {
            this.OnRemoveItem(index, oldItem);
        }

        protected void OnSetItem(int index, object oldItem, object newItem)
        {
            this.OnSetItemOverride(index, oldItem, newItem);
        }

        /// <summary>
        /// Also tells the update notifier that every row has gone.
        /// </summary>
        protected void OnClearItems()
        {
            // The update notifier hears of the clear before the override runs, and only when one
            // is set.
            if (this.UpdateNotifier != null)
            {
                this.UpdateNotifier.NotifyClearItems();
            }
            this.OnClearItemsOverride();
        }

        protected void OnInsertItem(int index, object newItem)
        {
            this.OnInsertItemOverride(index, newItem);
        }

        protected void OnRemoveItem(int index, object oldItem)
        {
            this.OnRemoveItemOverride(index, oldItem);
        }

        /// <summary>
        /// These default overrides ignore the change, so a data source that keeps no rows of its
        /// own needs nothing here.
        /// </summary>
        protected internal virtual void OnSetItemOverride(int index, object oldItem, object newItem)
        {
        }

        protected internal virtual void OnClearItemsOverride()
        {
        }

        protected internal virtual void OnInsertItemOverride(int index, object newItem)
        {
        }

        protected internal virtual void OnRemoveItemOverride(int index, object oldItem)
        {
        }

        public abstract object GetItemAtIndex(int index);

        public abstract object GetItemPropertyAtIndex(int index, string valueName);

        /// <summary>
        /// A special row that stands for a data row answers with that row's value, any other special
        /// row with its own value; any other item with its public property of that name, or null.
        /// </summary>
        public object GetItemProperty(object item, string propertyName)
        {
            // A null item gives null for any property name.
            if (item == null)
            {
                return null;
            }
            // A shifted row answers with its target row's values. Because this is a recursive
            // call, a target that is itself a special row is resolved in turn.
            if (item is DataSourceSpecialRow && ((DataSourceSpecialRow)item).TargetRow != null)
            {
                return this.GetItemProperty(((DataSourceSpecialRow)item).TargetRow, propertyName);
            }
            if (item is DataSourceSpecialRow)
            {
                return ((DataSourceSpecialRow)item).GetValue(propertyName);
            }

            // Reflection finds a public instance property by its exact name. The anonymous-type
            // rows in Program answer Name and Region this way, and a missing name gives null.
            PropertyInfo property = item.GetType().GetProperty(propertyName);
            if (property == null)
            {
                return null;
            }
            return property.GetValue(item);
        }

        /// <summary>
        /// These defaults describe a plain source: not virtual, with no placeholder rows and no
        /// sorting, filtering or grouping support.
        /// </summary>
        public virtual bool IsVirtual
        {
            get { return false; }
        }

        public virtual bool IsPlaceholderItem(int index)
        {
            return false;
        }

        public virtual bool IsSortingSupported
        {
            get { return false; }
        }

        public virtual bool IsFilteringSupported
        {
            get { return false; }
        }

        public virtual bool IsGroupingSupported
        {
            get { return false; }
        }

        /// <summary>
        /// The default keeps whatever full count it is given.
        /// </summary>
        protected virtual int ResolveFullCount(int currentFullCount)
        {
            return currentFullCount;
        }

        public virtual bool IsItemIndexLookupSupported
        {
            get { return false; }
        }

        public virtual bool IsKeyIndexLookupSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Without lookup support, both index lookups answer -1, as for an item that is not found.
        /// </summary>
        public virtual int IndexOfItem(object item)
        {
            return -1;
        }

        public virtual int IndexOfKey(object[] key)
        {
            return -1;
        }

        /// <summary>
        /// By default every row is a normal row at level 0, so PrintRows would print only names.
        /// </summary>
        public virtual DataSourceRowType GetRowType(int row)
        {
            return DataSourceRowType.Normal;
        }

        public virtual int GetRowLevel(int rowIndex)
        {
            return 0;
        }

        /// <summary>
        /// The defaults give no sticky rows, priority 1 for every row, no exclusively sticky row
        /// and every row expanded; SetIsRowExpandedAtIndex ignores its input.
        /// </summary>
        public virtual int[] GetStickyRows(int firstVisibleIndex, int lastVisibleIndex)
        {
            return null;
        }

        public virtual int GetStickyRowPriority(int row)
        {
            return 1;
        }

        public virtual bool IsExclusivelySticky(int row)
        {
            return false;
        }

        public virtual bool GetIsRowExpandedAtIndex(int rowIndex)
        {
            return true;
        }

        public virtual void SetIsRowExpandedAtIndex(int rowIndex, bool state)
        {
        }

        public virtual void PinRow(object[] key)
        {
            // Duplicates are kept. Pinning {5} twice and unpinning once leaves one {5} pinned.
            _pinnedKeys.Add(key);
        }

        /// <summary>
        /// Removes the first pinned key whose values equal the key's.
        /// </summary>
        public virtual void UnpinRow(object[] key)
        {
            for (int i = 0; i < _pinnedKeys.Count; i++)
            {
                // The structural comparer matches arrays element by element, so a new array {5}
                // finds a stored {5} that is a different instance.
                if (StructuralComparisons.StructuralEqualityComparer.Equals(_pinnedKeys[i], key))
                {
                    _pinnedKeys.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Compares items with keys of the actual primary key; null when there is none.
        /// </summary>
        internal DataSourcePropertiesComparer CreatePrimaryKeyComparer()
        {
            string[] primaryKey = this.ActualPrimaryKey;
            if (primaryKey == null)
            {
                return null;
            }
            // The direction array holds only default values and the comparables are null, so every
            // key property goes through Comparer<object>.Default.
            return new DataSourcePropertiesComparer(primaryKey, new ListSortDirection[primaryKey.Length], null, this);
        }

        /// <summary>
        /// Whether the item at the row has a pinned key.
        /// </summary>
        public virtual bool IsRowPinned(int row)
        {
            // The comparer is rebuilt on each call. With no actual primary key, no row counts as
            // pinned.
            DataSourcePropertiesComparer comparer = this.CreatePrimaryKeyComparer();
            if (comparer == null)
            {
                return false;
            }

            // With key ["ID"] and pinned key {3}, the item whose ID is 3 compares as 0 and is
            // reported pinned. Each key value must be comparable with the item's value by
            // Comparer<object>.Default.
            object item = this.GetItemAtIndex(row);
            for (int i = 0; i < _pinnedKeys.Count; i++)
            {
                // The scan is linear in the number of pinned keys. Only a result of zero is
                // tested, and negating a result for direction never changes whether it is zero.
                if (comparer.CompareToKey(item, _pinnedKeys[i]) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
