/*
 * Wraps an implementation VirtualDataSource and delegates to it: settings made on this object
 * reach it through PropertyUpdatedOverride, while reads of rows, counts, row types, sticky rows,
 * expansion and pinning, and refresh and item change calls, are forwarded as they are. The
 * implementation is given this object as both its external virtual and external data source, so
 * the IExternalDataSource and IExternalVirtualDataSource members at the end are what it sees of
 * this object. Subclasses change those answers through the virtual Override properties,
 * ResolveDataProvider and ResetCache.
 */
using System;

using Infragistics.Controls.DataSource.Implementation;
using Infragistics.Win.DataVisualization.DataSource;

namespace Infragistics.Controls.DataSource
{
    /// <summary>
    /// Pages rows in from a data provider and lays group sections over them. This is the public
    /// face of the implementation: every setting, call and read acts on it.
    /// </summary>
    public class VirtualDataSource : BaseDataSource, IExternalVirtualDataSource, IExternalDataSource
    {
        /// <summary>
        /// This class's only field; every forwarded value lives in the implementation.
        /// </summary>
        private Infragistics.Controls.DataSource.Implementation.VirtualDataSource _implementation;

        /// <summary>
        /// Creates a fresh implementation for this wrapper to hold.
        /// </summary>
        public VirtualDataSource()
            : this(new Infragistics.Controls.DataSource.Implementation.VirtualDataSource())
        {
        }

        /// <summary>
        /// Wraps the given implementation and registers with it. Both share the sort and group
        /// descriptions.
        /// </summary>
        internal VirtualDataSource(Infragistics.Controls.DataSource.Implementation.VirtualDataSource implementation)
        {
            _implementation = implementation;
            _implementation.ExternalVirtualDataSource = this;
            _implementation.ExternalDataSource = this;
            this.SortDescriptions = _implementation.SortDescriptions;
            this.GroupDescriptions = _implementation.GroupDescriptions;
        }

        internal override BaseDataSource CreateExternalObject()
        {
            return this;
        }

        /// <summary>
        /// Gives the base class the implementation's ActualDataProvider rather than the
        /// DataProvider property.
        /// </summary>
        protected override IDataSourceDataProvider ActualBaseDataProvider
        {
            get { return _implementation.ActualDataProvider; }
        }

        public IDataSourceVirtualDataProvider DataProvider
        {
            get { return _implementation.DataProvider; }
            set { _implementation.DataProvider = value; }
        }

        /// <summary>
        /// PageSizeRequested and MaxCachedPages are stored only in the implementation; this object
        /// keeps no copy.
        /// </summary>
        public int PageSizeRequested
        {
            get { return _implementation.PageSizeRequested; }
            set { _implementation.PageSizeRequested = value; }
        }

        public int MaxCachedPages
        {
            get { return _implementation.MaxCachedPages; }
            set { _implementation.MaxCachedPages = value; }
        }

        public int ActualPageSize
        {
            get { return _implementation.ActualPageSize; }
        }

        /// <summary>
        /// The count comes from the implementation, not from the base.
        /// </summary>
        public override int ActualCount
        {
            get { return _implementation.ActualCount; }
        }

        /// <summary>
        /// Hands every setting made here on to the implementation.
        /// </summary>
        protected override void PropertyUpdatedOverride(string propertyName, object oldValue, object newValue)
        {
            // Only the names listed are forwarded, each by reading the value back from this
            // object's property rather than using newValue; any other property change stops here,
            // and the base version is not called.
            switch (propertyName)
            {
                case ExecutionContextPropertyName:
                    _implementation.ExecutionContext = this.ExecutionContext;
                    break;
                case UpdateNotifierPropertyName:
                    _implementation.UpdateNotifier = this.UpdateNotifier;
                    break;
                case FirstVisibleIndexRequestedPropertyName:
                    _implementation.FirstVisibleIndexRequested = this.FirstVisibleIndexRequested;
                    break;
                case LastVisibleIndexRequestedPropertyName:
                    _implementation.LastVisibleIndexRequested = this.LastVisibleIndexRequested;
                    break;
                case PrimaryKeyPropertyName:
                    _implementation.PrimaryKey = this.PrimaryKey;
                    break;
                case SortDescriptionsPropertyName:
                    // Reassigning descriptions here sets the same collections on the
                    // implementation, so both keep referring to the same objects.
                    _implementation.SortDescriptions = this.SortDescriptions;
                    break;
                case GroupDescriptionsPropertyName:
                    _implementation.GroupDescriptions = this.GroupDescriptions;
                    break;
                case ShouldEmitSectionHeadersPropertyName:
                    _implementation.ShouldEmitSectionHeaders = this.ShouldEmitSectionHeaders;
                    break;
                case ShouldEmitSectionFootersPropertyName:
                    _implementation.ShouldEmitSectionFooters = this.ShouldEmitSectionFooters;
                    break;
                case ShouldEmitShiftedRowsPropertyName:
                    _implementation.ShouldEmitShiftedRows = this.ShouldEmitShiftedRows;
                    break;
                case SectionHeaderDisplayModePropertyName:
                    _implementation.SectionHeaderDisplayMode = this.SectionHeaderDisplayMode;
                    break;
                case IsSectionCollapsablePropertyName:
                    _implementation.IsSectionCollapsable = this.IsSectionCollapsable;
                    break;
                case IsSectionExpandedDefaultPropertyName:
                    _implementation.IsSectionExpandedDefault = this.IsSectionExpandedDefault;
                    break;
            }
        }

        /// <summary>
        /// Refresh scheduling and refreshing itself are left to the implementation; the base
        /// versions are not called.
        /// </summary>
        public override void QueueAutoRefresh()
        {
            _implementation.QueueAutoRefresh();
        }

        public override void FlushAutoRefresh()
        {
            _implementation.FlushAutoRefresh();
        }

        public override void Refresh()
        {
            _implementation.Refresh();
        }

        protected internal override void OnSetItemOverride(int index, object oldItem, object newItem)
        {
            // Item change notices go straight to the implementation without passing through the
            // base overrides.
            _implementation.OnSetItemOverride(index, oldItem, newItem);
        }

        protected internal override void OnClearItemsOverride()
        {
            _implementation.OnClearItemsOverride();
        }

        protected internal override void OnInsertItemOverride(int index, object newItem)
        {
            _implementation.OnInsertItemOverride(index, newItem);
        }

        protected internal override void OnRemoveItemOverride(int index, object oldItem)
        {
            _implementation.OnRemoveItemOverride(index, oldItem);
        }

        public override object GetItemAtIndex(int index)
        {
            // Row and property reads, and placeholder checks, are answered by the implementation.
            return _implementation.GetItemAtIndex(index);
        }

        public override object GetItemPropertyAtIndex(int index, string valueName)
        {
            return _implementation.GetItemPropertyAtIndex(index, valueName);
        }

        public override bool IsVirtual
        {
            get { return _implementation.IsVirtual; }
        }

        public override bool IsPlaceholderItem(int index)
        {
            return _implementation.IsPlaceholderItem(index);
        }

        /// <summary>
        /// These support flags are the implementation's answers; the Override properties at the end
        /// are what this object reports through IExternalDataSource.
        /// </summary>
        public override bool IsSortingSupported
        {
            get { return _implementation.IsSortingSupported; }
        }

        public override bool IsFilteringSupported
        {
            get { return _implementation.IsFilteringSupported; }
        }

        public override bool IsGroupingSupported
        {
            get { return _implementation.IsGroupingSupported; }
        }

        public override bool IsItemIndexLookupSupported
        {
            get { return _implementation.IsItemIndexLookupSupported; }
        }

        public override bool IsKeyIndexLookupSupported
        {
            get { return _implementation.IsKeyIndexLookupSupported; }
        }

        /// <summary>
        /// Lookups by item or by key, and whether each is supported, are answered by the
        /// implementation.
        /// </summary>
        public override int IndexOfItem(object item)
        {
            return _implementation.IndexOfItem(item);
        }

        public override int IndexOfKey(object[] key)
        {
            return _implementation.IndexOfKey(key);
        }

        public override DataSourceRowType GetRowType(int row)
        {
            return _implementation.GetRowType(row);
        }

        public override int GetRowLevel(int rowIndex)
        {
            return _implementation.GetRowLevel(rowIndex);
        }

        public override int[] GetStickyRows(int firstVisibleIndex, int lastVisibleIndex)
        {
            // Sticky rows for the visible range, their priorities and whether a row is only sticky
            // all come from the implementation.
            return _implementation.GetStickyRows(firstVisibleIndex, lastVisibleIndex);
        }

        public override int GetStickyRowPriority(int row)
        {
            return _implementation.GetStickyRowPriority(row);
        }

        public override bool IsExclusivelySticky(int row)
        {
            return _implementation.IsExclusivelySticky(row);
        }

        /// <summary>
        /// Expansion state is read and set on the implementation, per row index.
        /// </summary>
        public override bool GetIsRowExpandedAtIndex(int rowIndex)
        {
            return _implementation.GetIsRowExpandedAtIndex(rowIndex);
        }

        public override void SetIsRowExpandedAtIndex(int rowIndex, bool state)
        {
            _implementation.SetIsRowExpandedAtIndex(rowIndex, state);
        }

        public override void PinRow(object[] key)
        {
            // Pins go only to the implementation; unlike LocalDataSource, the base version is not
            // called here.
            _implementation.PinRow(key);
        }

        public override void UnpinRow(object[] key)
        {
            _implementation.UnpinRow(key);
        }

        public override bool IsRowPinned(int row)
        {
            return _implementation.IsRowPinned(row);
        }

        public virtual int GetUnrealizedCount()
        {
            // Forwarded as is; being virtual, a subclass can report its own count.
            return _implementation.GetUnrealizedCount();
        }

        /// <summary>
        /// A data source that makes its own provider returns it here; this one makes none.
        /// </summary>
        public virtual IDataSourceVirtualDataProvider ResolveDataProvider()
        {
            return null;
        }

        /// <summary>
        /// A data source that keeps a cache of its own clears it here; this one keeps none.
        /// </summary>
        public virtual void ResetCache()
        {
        }

        /// <summary>
        /// The provider is handed the sort descriptions.
        /// </summary>
        public virtual bool IsSortingSupportedOverride
        {
            get { return true; }
        }

        public virtual bool IsFilteringSupportedOverride
        {
            // Reported as unsupported; being virtual, a subclass can report otherwise.
            get { return false; }
        }

        /// <summary>
        /// The provider is handed the group descriptions.
        /// </summary>
        public virtual bool IsGroupingSupportedOverride
        {
            get { return true; }
        }
    }
}
