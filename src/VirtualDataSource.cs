/*
 * Presents a data set that a virtual data provider loads in pages as one flat, indexed list, which
 * can be split into group sections that add synthetic header and footer rows. A prediction engine
 * is given the visible range, the page size, the full count and the shared section map, and it
 * calls AddCandidate and RemoveCandidate. Those methods map view pages to data pages through
 * TransformPage, count references to each page and pass only first requests on to the provider.
 * Loaded pages come back through the provider's PageLoaded callback, are cached in an LRU cache
 * keyed by data page index and are announced as an actualized display range. Reads turn a display
 * index into a page and an offset with GetPageOffset, and header and footer rows are built without
 * any page. Expansion changes rebuild the section map from the kept group information and mark the
 * next refresh so that it keeps the page cache.
 */
namespace Infragistics.Controls.DataSource.Implementation
{
    using System;
    using System.Collections.Generic;

    using Infragistics.Portable.Runtime;

    /// <summary>
    /// Acts as its own prediction engine's page candidates sink, so the engine's page decisions
    /// come back to AddCandidate and RemoveCandidate and the page reference counts stay in one
    /// place.
    /// </summary>
    class VirtualDataSource : BaseDataSource, IPageCandidatesSink
    {
        /// <summary>
        /// Wraps this instance in the public VirtualDataSource of the enclosing DataSource
        /// namespace and passes itself to that type's constructor.
        /// </summary>
        internal override BaseDataSource CreateExternalObject()
        {
            return new Infragistics.Controls.DataSource.VirtualDataSource(this);
        }

        /// <summary>
        /// Holds one flag per actual primary key property, telling whether its schema type
        /// implements IComparable. EnsureComparables refills it on every IndexOfKey call, and it is
        /// handed to the primary key comparer.
        /// </summary>
        private bool[] _schemaComparables;

        /// <summary>
        /// Created and wired in the constructor. PropertyUpdatedOverride keeps its page size,
        /// visible range, full count and execution context in step.
        /// </summary>
        protected PagePredictionEngine PredictionEngine { get; set; }

        /// <summary>
        /// The page size asked of the provider. ActualPageSize follows it when it changes, but it
        /// may instead be taken from the first page the provider delivers after a refresh.
        /// </summary>
        private int _pageSizeRequested = 50;
        private int _maxCachedPages = 200;
        private int _actualPageSize = 50;
        /// <summary>
        /// The capacity of 200 matches the MaxCachedPages default, and later changes to
        /// MaxCachedPages reset MaxItems. Keys are data page indices boxed as objects, and
        /// IndexOfItem and IndexOfKey cast them back to int.
        /// </summary>
        private LRUCache<object, Infragistics.Win.DataVisualization.DataSource.IDataSourcePage> _actualPages = new LRUCache<object, Infragistics.Win.DataVisualization.DataSource.IDataSourcePage>(200);
        /// <summary>
        /// Maps a view page index from the prediction engine to the data pages requested for it. It
        /// holds only pages that were not yet cached at that moment, so RemoveCandidate releases
        /// exactly those references.
        /// </summary>
        private Dictionary<object, int[]> _pageCandidates = new Dictionary<object, int[]>();
        /// <summary>
        /// Reference count per data page across all candidates. The provider request is added when
        /// a count becomes 1 and removed when it falls to 0 or below, whether through
        /// RemoveCandidate or through the page arriving.
        /// </summary>
        private Dictionary<int, int> _pageRequestCounts = new Dictionary<int, int>();

        /// <summary>
        /// The same instance is handed to the prediction engine, so it is only ever cleared and
        /// refilled, never replaced.
        /// </summary>
        private SectionMap _sectionMap = new SectionMap();

        /// <summary>
        /// Group ranges taken from the first page that carries them after a reset; null means the
        /// data is ungrouped. ResolveFullCount and SetIsRowExpandedAtIndex depend on it, and a
        /// refresh sets it back to null unless that refresh follows an expansion change.
        /// </summary>
        private Infragistics.Win.DataVisualization.DataSource.ISectionInformation[] _groupInformation;

        /// <summary>
        /// These record the section index, pin count, start index and end index of the first and
        /// last visible sections from the previous GetStickyRows call. Section indices start at 0,
        /// so the -1 starting values make the first call always build the list.
        /// </summary>
        private int _lastStartSection = -1;
        private int _lastEndSection = -1;
        private int _lastStartSectionPinCount = -1;
        private int _lastEndSectionPinCount = -1;
        private int _lastStartSectionStartIndex = -1;
        private int _lastEndSectionStartIndex = -1;
        private int _lastStartSectionEndIndex = -1;
        private int _lastEndSectionEndIndex = -1;

        /// <summary>
        /// Set when SetIsRowExpandedAtIndex has rebuilt the sections. The next
        /// RefreshInternalOverride reads and clears it, and in that case keeps the page cache, the
        /// group information and the section map.
        /// </summary>
        private bool _expansionStateChanged = false;

        /// <summary>
        /// Expansion state per header expansion key. It holds only states that differ from
        /// IsSectionExpandedDefault, so a header set back to the default loses its entry. Refreshes
        /// and section rebuilds never clear it.
        /// </summary>
        private Dictionary<string, bool> _expansionStates = new Dictionary<string, bool>();

        [DontObfuscate]
        protected override Infragistics.Win.DataVisualization.DataSource.IDataSourceDataProvider ActualBaseDataProvider
        {
            get
            {
                // Reading ActualDataProvider can resolve it from ExternalVirtualDataSource when
                // none has been set yet, so the base class can still get a provider.
                return this.ActualDataProvider;
            }
        }

        /// <summary>
        /// The engine receives its sink, the initial page size of 50, the shared section map and
        /// the execution context as it is at this point. Later page size and context changes reach
        /// it through PropertyUpdatedOverride.
        /// </summary>
        public VirtualDataSource()
        {
            this.PredictionEngine = new PagePredictionEngine();
            this.PredictionEngine.PageCandidatesSink = this;
            this.PredictionEngine.PageSize = this.ActualPageSize;
            this.PredictionEngine.SectionMap = this._sectionMap;
            this.PredictionEngine.ExecutionContext = this.ExecutionContext;
        }

        internal const string DataProviderPropertyName = "DataProvider";

        private Infragistics.Win.DataVisualization.DataSource.IDataSourceVirtualDataProvider _dataProvider;
        public Infragistics.Win.DataVisualization.DataSource.IDataSourceVirtualDataProvider DataProvider
        {
            get { return _dataProvider; }
            set
            {
                Infragistics.Win.DataVisualization.DataSource.IDataSourceVirtualDataProvider oldValue = _dataProvider;
                this._dataProvider = value;
                // Interface references are compared by reference, so assigning the same provider
                // again raises no update. A change is handled in PropertyUpdatedOverride, which
                // copies the value to ActualDataProvider and queues a refresh.
                if (oldValue != _dataProvider)
                {
                    this.OnPropertyUpdated(VirtualDataSource.DataProviderPropertyName, oldValue, _dataProvider);
                }
            }
        }

        internal const string ActualDataProviderPropertyName = "ActualDataProvider";

        private Infragistics.Win.DataVisualization.DataSource.IDataSourceVirtualDataProvider _actualDataProvider;
        public Infragistics.Win.DataVisualization.DataSource.IDataSourceVirtualDataProvider ActualDataProvider
        {
            get
            {
                // When no provider is set, one is resolved from ExternalVirtualDataSource through
                // the setter, which raises the update that PropertyUpdatedOverride uses to wire
                // page size and PageLoaded. If resolution gives null, every later read tries
                // again.
                if (_actualDataProvider == null)
                {
                    this.ActualDataProvider = this.ResolveDataProvider();
                }

                return _actualDataProvider;
            }
            internal set
            {
                Infragistics.Win.DataVisualization.DataSource.IDataSourceVirtualDataProvider oldValue = _actualDataProvider;
                this._actualDataProvider = value;
                if (oldValue != _actualDataProvider)
                {
                    this.OnPropertyUpdated(VirtualDataSource.ActualDataProviderPropertyName, oldValue, _actualDataProvider);
                }
            }
        }

        internal const string PageSizeRequestedPropertyName = "PageSizeRequested";

        /// <summary>
        /// PropertyUpdatedOverride copies a change to ActualPageSize and to the provider, then
        /// queues a refresh.
        /// </summary>
        public int PageSizeRequested
        {
            get { return _pageSizeRequested; }
            set
            {
                int oldValue = _pageSizeRequested;
                this._pageSizeRequested = value;
                if (oldValue != _pageSizeRequested)
                {
                    this.OnPropertyUpdated(VirtualDataSource.PageSizeRequestedPropertyName, oldValue, _pageSizeRequested);
                }
            }
        }

        /// <summary>
        /// The external virtual data source resets first, then the override clears the local page
        /// cache. Request counts and candidates are left untouched, and RefreshInternalOverride
        /// sends the candidates again right after.
        /// </summary>
        [DontObfuscate]
        protected void ResetCache()
        {
            if (this.ExternalVirtualDataSource != null)
            {
                this.ExternalVirtualDataSource.ResetCache();
            }

            this.ResetCacheOverride();
        }

        /// <summary>
        /// Virtual hook for the local part of the reset; this version only empties the page cache.
        /// </summary>
        [DontObfuscate]
        protected virtual void ResetCacheOverride()
        {
            _actualPages.Clear();
        }

        internal const string MaxCachedPagesPropertyName = "MaxCachedPages";

        /// <summary>
        /// PropertyUpdatedOverride passes a change on to the page cache's MaxItems.
        /// </summary>
        public int MaxCachedPages
        {
            get { return _maxCachedPages; }
            set
            {
                int oldValue = _maxCachedPages;
                this._maxCachedPages = value;
                if (oldValue != _maxCachedPages)
                {
                    this.OnPropertyUpdated(VirtualDataSource.MaxCachedPagesPropertyName, oldValue, _maxCachedPages);
                }
            }
        }

        /// <summary>
        /// False after each refresh. The first page received afterwards may replace ActualPageSize
        /// with the size the provider reports; later pages cannot.
        /// </summary>
        [DontObfuscate]
        protected bool ActualPageSizePopulated;

        internal const string ActualPageSizePropertyName = "ActualPageSize";

        /// <summary>
        /// Every index-to-page calculation uses this size. Through PropertyUpdatedOverride, changes
        /// reach the prediction engine and queue a refresh.
        /// </summary>
        public int ActualPageSize
        {
            get { return _actualPageSize; }
            internal set
            {
                int oldValue = _actualPageSize;
                this._actualPageSize = value;
                if (oldValue != _actualPageSize)
                {
                    this.OnPropertyUpdated(VirtualDataSource.ActualPageSizePropertyName, oldValue, _actualPageSize);
                }
            }
        }

        /// <summary>
        /// Asks the external data source, with _checkingExternal guarding against re-entry: if that
        /// call reads one of these properties again, the inner read returns false instead of
        /// recursing. Without an external data source the answer is false. The filtering and
        /// grouping properties below follow the same pattern.
        /// </summary>
        public override bool IsSortingSupported
        {
            get
            {
                if (this.ExternalDataSource != null)
                {
                    if (!this._checkingExternal)
                    {
                        this._checkingExternal = true;
                        bool result = this.ExternalDataSource.IsSortingSupportedOverride;
                        this._checkingExternal = false;
                        return result;
                    }
                }
                return false;
            }
        }

        public override bool IsFilteringSupported
        {
            get
            {
                if (this.ExternalDataSource != null)
                {
                    if (!this._checkingExternal)
                    {
                        this._checkingExternal = true;
                        bool result = this.ExternalDataSource.IsFilteringSupportedOverride;
                        this._checkingExternal = false;
                        return result;
                    }
                }
                return false;
            }
        }

        public override bool IsGroupingSupported
        {
            get
            {
                if (this.ExternalDataSource != null)
                {
                    if (!this._checkingExternal)
                    {
                        this._checkingExternal = true;
                        bool result = this.ExternalDataSource.IsGroupingSupportedOverride;
                        this._checkingExternal = false;
                        return result;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Shared by the sorting, filtering and grouping support properties, so while one of them
        /// is querying the external source, all three read as false.
        /// </summary>
        private bool _checkingExternal;
        private Infragistics.Win.DataVisualization.DataSource.IExternalVirtualDataSource _externalVirtualDataSource;
        /// <summary>
        /// Every assignment, even of the same value, resolves the provider again and pushes it
        /// through the ActualDataProvider setter.
        /// </summary>
        protected internal Infragistics.Win.DataVisualization.DataSource.IExternalVirtualDataSource ExternalVirtualDataSource
        {
            get { return _externalVirtualDataSource; }
            set
            {
                this._externalVirtualDataSource = value;
                this.ActualDataProvider = this.ResolveDataProvider();
            }
        }

        [DontObfuscate]
        protected Infragistics.Win.DataVisualization.DataSource.IDataSourceVirtualDataProvider ResolveDataProvider()
        {
            // Without an external virtual data source there is nothing to resolve, and the result
            // is null.
            if (this.ExternalVirtualDataSource == null)
            {
                return null;
            }

            return this.ExternalVirtualDataSource.ResolveDataProvider();
        }

        protected override void PropertyUpdatedOverride(string propertyName, object oldValue, object newValue)
        {
            // Base handling runs first. The cases below then keep the provider, the prediction
            // engine and the page cache in step with the changed property, and queue a refresh
            // where the visible data can change.
            base.PropertyUpdatedOverride(propertyName, oldValue, newValue);

            switch (propertyName)
            {
                case VirtualDataSource.DataProviderPropertyName:
                    {
                        // Setting ActualDataProvider raises its own update when the value differs,
                        // which runs the ActualDataProviderPropertyName case below.
                        this.ActualDataProvider = this.DataProvider;
                        this.QueueAutoRefresh();
                        break;
                    }
                case VirtualDataSource.ExecutionContextPropertyName:
                    {
                        this.PredictionEngine.ExecutionContext = this.ExecutionContext;
                        break;
                    }
                case VirtualDataSource.ActualDataProviderPropertyName:
                    {
                        if (this.ActualDataProvider != null)
                        {
                            this.ActualDataProvider.PageSizeRequested = this.PageSizeRequested;
                            // PageLoaded is assigned, not added to, so the provider reports to
                            // this one handler.
                            this.ActualDataProvider.PageLoaded = this.DataProvider_PageLoaded;
                        }
                        this.QueueAutoRefresh();
                        break;
                    }
                case VirtualDataSource.PageSizeRequestedPropertyName:
                    {
                        // Setting ActualPageSize raises its own update, which also passes the size
                        // to the prediction engine and queues a refresh.
                        this.ActualPageSize = this.PageSizeRequested;
                        if (this.ActualDataProvider != null)
                        {
                            this.ActualDataProvider.PageSizeRequested = this.PageSizeRequested;
                        }
                        this.QueueAutoRefresh();
                        break;
                    }
                case VirtualDataSource.ActualPageSizePropertyName:
                    {
                        this.PredictionEngine.PageSize = this.ActualPageSize;
                        this.QueueAutoRefresh();
                        break;
                    }
                case VirtualDataSource.FirstVisibleIndexRequestedPropertyName:
                    {
                        // The requested visible range goes straight to the prediction engine,
                        // which then picks candidate pages around it.
                        this.PredictionEngine.FirstVisibleIndexRequested = this.FirstVisibleIndexRequested;
                        break;
                    }
                case VirtualDataSource.LastVisibleIndexRequestedPropertyName:
                    {
                        this.PredictionEngine.LastVisibleIndexRequested = this.LastVisibleIndexRequested;
                        break;
                    }
                case VirtualDataSource.ActualCountPropertyName:
                    {
                        // Ungrouped, the engine plans against the provider's own count. With
                        // sections, ActualCount already holds the section map's full count,
                        // headers and footers included, so that value is passed instead.
                        if (ActualDataProvider != null && !_sectionMap.HasSections)
                        {
                            this.PredictionEngine.FullCount = ActualDataProvider.ActualCount;
                        }
                        else
                        {
                            this.PredictionEngine.FullCount = ActualCount;
                        }
                        this.QueueAutoRefresh();
                        break;
                    }
                case VirtualDataSource.MaxCachedPagesPropertyName:
                    {
                        this._actualPages.MaxItems = this.MaxCachedPages;
                        break;
                    }
            }
        }

        /// <summary>
        /// Turns a display index into a data index by removing the synthetic rows before it. In a
        /// section whose FirstRowDisplacement is 3, display index 8 gives data index 5. An index
        /// past every section uses the last section.
        /// </summary>
        private int GetRealIndex(int index)
        {
            if (HasGroups && _sectionMap.HasSections)
            {
                SectionData section = GetSection(index);
                if (section == null)
                {
                    section = _sectionMap.GetLastSection();
                }
                return index - section.FirstRowDisplacement;
            }
            else
            {
                return index;
            }
        }

        /// <summary>
        /// When an execution context is set, ReceivePage runs through that context rather than
        /// directly in the callback; otherwise it runs at once.
        /// </summary>
        private void DataProvider_PageLoaded(Infragistics.Win.DataVisualization.DataSource.IDataSourcePage page, int currentFullCount, int actualPageSize)
        {
            Infragistics.Win.DataVisualization.DataSource.IDataSourceExecutionContext ctx = this.ExecutionContext;
            if (ctx != null)
            {
                ctx.Execute(()=> { this.ReceivePage(page, currentFullCount, actualPageSize); });
            }
            else
            {
                this.ReceivePage(page, currentFullCount, actualPageSize);
            }
        }

        private void ReceivePage(Infragistics.Win.DataVisualization.DataSource.IDataSourcePage page, int currentFullCount, int actualPageSize)
        {
            // A null page carries only a count update. The count is resolved as for a real page
            // and applied, and nothing is cached or announced.
            if (page == null)
            {
                currentFullCount = ResolveFullCount(currentFullCount);
                if (this.ActualCount != currentFullCount)
                {
                    this.ActualCount = currentFullCount;
                }
                return;
            }
            // Only the first page after a refresh may take on the page size the provider reports;
            // later pages with a different size leave it unchanged.
            if (actualPageSize != this.ActualPageSize && !this.ActualPageSizePopulated)
            {
                this.ActualPageSize = actualPageSize;
            }
            this.ActualPageSizePopulated = true;

            int pageIndex = page.PageIndex();
            // The arrival uses up one reference, so when no other candidate still holds the page,
            // its provider request is removed.
            DecrementPageCount(pageIndex);

            this._actualPages[pageIndex] = page;

            Infragistics.Win.DataVisualization.DataSource.IDataSourceSchema schema = page.Schema();
            if (schema != null)
            {
                this.ActualSchema = schema;
            }

            Infragistics.Win.DataVisualization.DataSource.ISectionInformation[] grpInfo = page.GetGroupInformation();
            // Sections are built once per reset, from the first page that reports group
            // information; later pages' group information is ignored until a refresh clears the
            // field. The map must be empty here, because PopulateSections only appends.
            if (_groupInformation == null && grpInfo != null)
            {
                _groupInformation = grpInfo;
                PopulateSections();
                _expansionStateChanged = false;
            }
            // Resolved after the sections exist, so grouped data reports the section map's full
            // count, synthetic rows included, rather than the provider's count.
            currentFullCount = ResolveFullCount(currentFullCount);
            if (this.ActualCount != currentFullCount)
            {
                this.ActualCount = currentFullCount;
            }
            this.NotifyPageContentChanged(page);
        }

        /// <summary>
        /// With group information, the full count comes from the section map, which counts headers,
        /// footers and only the rows of visible sections. Otherwise the provider's count is used as
        /// it is.
        /// </summary>
        protected override int ResolveFullCount(int currentFullCount)
        {
            if (_groupInformation != null)
            {
                return _sectionMap.FullCount;
            }
            return currentFullCount;
        }

        /// <summary>
        /// Lays out the sections back to back in display order. SectionEndIndex is inclusive, and
        /// FirstRowDisplacement is the running number of synthetic rows, less hidden ones, to
        /// subtract from a display index to reach the data index. With one Combined header and a
        /// footer, groups 0..4 and 5..7 give section 0 at 0..6 with displacement 1, and section 1
        /// at 7..11 with displacement 3.
        /// </summary>
        private void PopulateSections()
        {
            // startIndex is the display index where the next section begins; shift is the running
            // displacement carried from section to section.
            int startIndex = 0;
            int shift = 0;
            int sectionShift = 0;

            // sectionShift is the number of synthetic rows per section: one header row in Combined
            // mode or one per group description in Split mode, plus one footer row.
            if (this.ShouldEmitSectionHeaders)
            {
                switch (this.SectionHeaderDisplayMode)
                {
                    case Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Combined: sectionShift++; break;
                    case Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Split: sectionShift += this.GroupDescriptions.All.Count; break;
                }
            }
            if (this.ShouldEmitSectionFooters)
            {
                sectionShift++;
            }

            bool shouldEmitSectionHeaders = this.ShouldEmitSectionHeaders;
            bool shouldEmitSectionFooters = this.ShouldEmitSectionFooters;

            for (int i = 0; i < _groupInformation.Length; i++)
            {
                SectionData section = new SectionData();
                if (shouldEmitSectionHeaders)
                {
                    switch (this.SectionHeaderDisplayMode)
                    {
                        case Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Combined: shift++; break;
                        case Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Split: shift += this.GroupDescriptions.All.Count; break;
                    }
                }

                // EndIndex is inclusive, so a group from 5 to 7 has rowCount 2 and RowCount 3.
                int rowCount = _groupInformation[i].EndIndex - _groupInformation[i].StartIndex;

                section.SectionStartIndex = startIndex;
                section.SectionIndex = i;
                section.RowCount = rowCount + 1;
                section.SectionEndIndex = startIndex + rowCount;

                // The end index now covers the data rows plus this section's own headers and
                // footer.
                section.SectionEndIndex += sectionShift;

                // Taken after this section's headers are added but before its footer, so it counts
                // every earlier synthetic row plus this section's own headers.
                section.FirstRowDisplacement = shift;

                section.SectionKeyNames = _groupInformation[i].GroupKeyProperties;
                section.SectionKeyValues = _groupInformation[i].GroupKeyValues;
                section.InitializeExpandedStates(this.SectionHeaderDisplayMode, this.IsSectionExpandedDefault);

                // The footer's shift applies from the next section onward.
                if (shouldEmitSectionFooters)
                {
                    shift++;
                }

                // adjust end index based on expansion state
                // adjust shift based on expansion state
                for (int j = 0; j < section.HeaderStates.Length; j++)
                {
                    string expansionKey = CombineSectionKeysAndValues(section, j);

                    section.HeaderExpansionKeys[j] = expansionKey;

                    if (this._expansionStates.ContainsKey(expansionKey))
                    {
                        section.HeaderStates[j] = this._expansionStates[expansionKey];
                    }
                    else
                    {
                        section.HeaderStates[j] = this.IsSectionExpandedDefault;
                    }

                    // A collapsed level hides every deeper header level. The end index and shift
                    // lose those jumpTo rows, and j skips past them, so their states and keys are
                    // not set in this pass. With three Split levels and level 0 collapsed, jumpTo
                    // is 2.
                    if (section.HeaderStates[j] == false)
                    {
                        int jumpTo = section.HeaderStates.Length - 1 - j;

                        section.SectionEndIndex -= jumpTo;
                        shift -= jumpTo;

                        // When a section is collapsed its footer also disappears, so the footer
                        // shift added above is taken back, and the footer leaves the end index.
                        if (shouldEmitSectionFooters)
                        {
                            shift--;
                            section.SectionEndIndex--;
                        }

                        j += jumpTo;
                    }
                }

                // When the section then reports itself not visible, its data rows also leave the
                // layout, and shift may go negative. With one collapsed header level and footers
                // on, section 0 of the example above shrinks to its single row at 0 and shift
                // falls from 2 to -4. The next section starts at 1, and its first data row, at
                // display 2, maps to data index 5.
                if (!section.IsSectionVisible)
                {
                    section.SectionEndIndex -= section.RowCount;
                    shift -= section.RowCount;
                }

                // Sections are contiguous, so the next one starts right after this one's end.
                startIndex = section.SectionEndIndex + 1;

                _sectionMap.Sections.Add(section);
            }
        }

        private void NotifyPageContentChanged(Infragistics.Win.DataVisualization.DataSource.IDataSourcePage page)
        {
            // Without an update notifier, nothing is announced.
            if (UpdateNotifier != null)
            {
                // The page's rows are first placed by data index, then converted to display
                // indices. A page that starts past the provider's count is ignored.
                int start = page.PageIndex() * this.ActualPageSize;
                if (ActualDataProvider != null && start > ActualDataProvider.ActualCount)
                    return;
                int displacedStartIndex = this.GetDisplacedIndex(start);
                int displacedEndIndex = this.GetDisplacedIndex(start + page.Count() - 1);

                // When the row just before the range is a section header, the range grows by one
                // so that header is announced with the page. GetRowType builds that row's item to
                // decide this.
                if (displacedStartIndex > 0 && this.GetRowType(displacedStartIndex - 1) == Win.DataVisualization.DataSource.DataSourceRowType.SectionHeader)
                {
                    displacedStartIndex--;
                }

                // An empty data set with an empty page is announced as a clear rather than as a
                // range.
                if (ActualCount == 0 && page.Count() == 0)
                {
                    OnClearItems();
                    return;
                }

                UpdateNotifier.RangeActualized(displacedStartIndex, displacedEndIndex);
            }
        }

        /// <summary>
        /// The reverse of the display-to-data mapping: a data index plus its section's
        /// FirstRowDisplacement, with the section found by data index. A row in a section that is
        /// not visible maps to that section's start. For example, data index 5 in a section
        /// displaced by 3 shows at display index 8.
        /// </summary>
        private int GetDisplacedIndex(int startIndex)
        {
            if (HasGroups && _sectionMap.HasSections)
            {
                SectionData section = _sectionMap.GetSectionFromRealIndex(startIndex);
                if (section == null)
                {
                    section = _sectionMap.GetLastSection();
                }
                if (!section.IsSectionVisible)
                {
                    return section.SectionStartIndex;
                }
                return startIndex + section.FirstRowDisplacement;
            }
            return startIndex;
        }

        /// <summary>
        /// Runs the callback at once, on the calling thread.
        /// </summary>
        private void DirectlyExecute(Infragistics.Win.DataVisualization.DataSource.DataSourceExecutionContextExecuteCallback callback)
        {
            callback();
        }

        [SuppressWidgetMember]
        public override bool IsVirtual
        {
            get { return true; }
        }

        public override bool IsPlaceholderItem(int index)
        {
            // Only a data row whose page is not cached, meaning GetPageOffset gives it a real
            // offset, counts as a placeholder.
            int[] pageOffset = this.GetPageOffset(index);

            int pageIndex = pageOffset[0];

            // A header, footer or shifted row is built without its page, so it is never a placeholder.
            if (this._actualPages.ContainsKey(pageIndex) == false && pageOffset[1] != -1)
            {
                return true;
            }
            return false;
        }

        public override object GetItemAtIndex(int index)
        {
            // Data rows come from the cached page at the computed offset. Rows marked -1 are
            // synthetic and are built by GetVirtualItem whether or not their page is cached. A
            // data row whose page is missing yields null until that page arrives.
            int[] pageOffset = this.GetPageOffset(index);

            int pageIndex = pageOffset[0];

            if (this._actualPages.ContainsKey(pageIndex) == false)
            {
                if (pageOffset[1] == -1)
                {
                    return this.GetVirtualItem(index);
                }
                return null;
            }

            Infragistics.Win.DataVisualization.DataSource.IDataSourcePage page = _actualPages[pageIndex];

            int indexInPage = pageOffset[1];

            if (indexInPage == -1)
            {
                return this.GetVirtualItem(index);
            }

            return page.GetItemAtIndex(indexInPage);
        }

        private object GetVirtualItem(int index)
        {
            // A row within the first HeaderStates.Length rows of its section is a header, and its
            // level is its offset from the section start. The section's end row is the footer. Any
            // other index, such as a shifted row, gives null.
            SectionData section = GetSection(index);
            // if the index is a section header row, return a header row
            if (index >= section.SectionStartIndex && index < section.SectionStartIndex + section.HeaderStates.Length)
            {
                int level = index - section.SectionStartIndex;
                DataSourceSpecialRow row = new DataSourceSpecialRow();
                row.RowType = Win.DataVisualization.DataSource.DataSourceRowType.SectionHeader;
                row.Level = level;

                // A Combined header carries every group value. A Split header carries only the
                // value of its own level, under the property name of the group description at that
                // level.
                if (this.SectionHeaderDisplayMode == Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Combined)
                {
                    for (int i = 0; i < this.GroupDescriptions.All.Count; i++)
                    {
                        row.SetSectionValue(this.GroupDescriptions.All[i].PropertyName, section.SectionKeyValues[i]);
                    }
                }
                else
                {
                    row.SetSectionValue(this.GroupDescriptions.All[level].PropertyName, section.SectionKeyValues[level]);
                }

                return row;
            }
            else if (index == section.SectionEndIndex)
            {
                // A footer carries every group value of its section.
                DataSourceSpecialRow row = new DataSourceSpecialRow();
                row.RowType = Win.DataVisualization.DataSource.DataSourceRowType.SectionFooter;
                for (int i = 0; i < this.GroupDescriptions.All.Count; i++)
                {
                    row.SetSectionValue(this.GroupDescriptions.All[i].PropertyName, section.SectionKeyValues[i]);
                }
                return row;
            }
            return null;
        }

        /// <summary>
        /// Returns a two-element array holding the data page index and the offset within that page;
        /// an offset of -1 marks a synthetic row that no page holds. Grouped indices are first
        /// shifted back by their section's FirstRowDisplacement.
        /// </summary>
        private int[] GetPageOffset(int index)
        {
            if (HasGroups && _sectionMap.HasSections)
            {
                SectionData section = GetSection(index);
                // An index past the last section is measured against the last section.
                if (section == null)
                {
                    section = _sectionMap.GetLastSection();
                }
                int sectionStartIndex = section.SectionStartIndex;
                bool isSpecialRow = false;
                if (index >= sectionStartIndex && index < sectionStartIndex + section.HeaderStates.Length && ShouldEmitSectionHeaders)
                {
                    isSpecialRow = true;
                }

                // This also marks the section's shifted or pinned rows right after the headers, and
                // its footer row, as not coming from a page. For indices before the headers the
                // difference is negative, so it is always at most PinnedCount.
                int headerCount = ShouldEmitSectionHeaders ? section.HeaderStates.Length : 0;
                // For a section at 10 with two header rows and PinnedCount 0, indices 10 and 11
                // are special (11 - 11 = 0), while 12 gives 1 and is a data row.
                if ((index - (sectionStartIndex + headerCount - 1)) <= section.PinnedCount
                    || (ShouldEmitSectionFooters && index == section.SectionEndIndex))
                {
                    isSpecialRow = true;
                }

                int realIndex = index - section.FirstRowDisplacement;

                // Math.Floor on a double keeps rounding downward for negative data indices.
                // Display 123 with displacement 3 and page size 50 gives data index 120, which is
                // page 2, offset 20.
                int pageIndex = (int)Math.Floor(realIndex / (double)this.ActualPageSize);
                int indexInPage = realIndex % this.ActualPageSize;

                if (isSpecialRow)
                {
                    indexInPage = -1;
                }

                return new int[] { pageIndex, indexInPage };
            }
            else
            {
                // Ungrouped, display and data indices are the same: index 120 with page size 50 is
                // page 2, offset 20.
                int pageIndex = (int)Math.Floor(index / (double)this.ActualPageSize);
                int indexInPage = index % this.ActualPageSize;

                return new int[] { pageIndex, indexInPage };
            }
        }

        /// <summary>
        /// Looks up a section by display index and may return null when the index falls outside
        /// every section. GetPageOffset, GetRealIndex and the expansion methods fall back to the
        /// last section in that case.
        /// </summary>
        private SectionData GetSection(int index)
        {
            return _sectionMap.GetSection(index);
        }

        public override object GetItemPropertyAtIndex(int index, string valueName)
        {
            // Works like GetItemAtIndex but reads one named value. A cached data row reads from
            // its page, a header or footer reads from the synthetic row, and anything else gives
            // null.
            int[] pageOffset = this.GetPageOffset(index);

            int pageIndex = pageOffset[0];

            if (this._actualPages.ContainsKey(pageIndex) == false)
            {
                if (pageOffset[1] == -1)
                {
                    return this.GetVirtualItemValueAtIndex(index, valueName);
                }
                return null;
            }

            Infragistics.Win.DataVisualization.DataSource.IDataSourcePage page = _actualPages[pageIndex];

            int indexInPage = pageOffset[1];

            if (indexInPage == -1)
            {
                return this.GetVirtualItemValueAtIndex(index, valueName);
            }

            return page.GetItemValueAtIndex(indexInPage, valueName);
        }

        private object GetVirtualItemValueAtIndex(int index, string valueName)
        {
            // Only synthetic header and footer rows have values here; a null item or any other
            // item gives null.
            object item = GetVirtualItem(index);
            if (item is DataSourceSpecialRow)
            {
                return ((DataSourceSpecialRow)item).GetValue(valueName);
            }
            return null;
        }

        /// <summary>
        /// Counts how many candidates currently want a data page. AddCandidate sends the provider
        /// request only on the first reference.
        /// </summary>
        private void IncrementPageCount(int page)
        {
            if (this._pageRequestCounts.ContainsKey(page) == false)
            {
                this._pageRequestCounts.Add(page, 1);
            }
            else
            {
                this._pageRequestCounts[page] = this._pageRequestCounts[page] + 1;
            }
        }

        private void DecrementPageCount(int page)
        {
            // Pages without a count are ignored, so the arrival or release of an untracked page
            // changes nothing.
            if (this._pageRequestCounts.ContainsKey(page))
            {
                this._pageRequestCounts[page] = this._pageRequestCounts[page] - 1;

                // The provider request is dropped only once no reference remains.
                if (this._pageRequestCounts[page] <= 0)
                {
                    this._pageRequestCounts.Remove(page);

                    if (this.ActualDataProvider != null)
                    {
                        this.ActualDataProvider.RemovePageRequest(page);
                    }
                }
            }
        }

        /// <summary>
        /// A view page that is already recorded is skipped and reports false. Otherwise each
        /// uncached data page of it gets a reference, and the provider is asked only on a page's
        /// first reference, so the given priority counts only then. The view page is recorded only
        /// if at least one data page was needed, and the result says whether any reference was
        /// added.
        /// </summary>
        [SuppressWidgetMember]
        public bool AddCandidate(int pageIndex, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority priority)
        {
            bool requestMade = false;
            if (this._pageCandidates.ContainsKey(pageIndex) == false)
            {
                List<int> pageList = new List<int>();
                int[] transformedPages = this.TransformPage(pageIndex);

                foreach (int page in transformedPages)
                {
                    if (!_actualPages.ContainsKey(page))
                    {
                        pageList.Add(page);

                        this.IncrementPageCount(page);

                        if (this._pageRequestCounts[page] == 1)
                        {
                            if (this.ActualDataProvider != null)
                            {
                                this.ActualDataProvider.AddPageRequest(page, priority);
                            }
                        }
                        requestMade = true;
                    }
                }
                if (pageList.Count > 0)
                {
                    this._pageCandidates.Add(pageIndex, pageList.ToArray());
                }
            }
            return requestMade;
        }

        [SuppressWidgetMember]
        public void RemoveCandidate(int pageIndex)
        {
            // Releases one reference for each data page recorded under this view page, so pages
            // that reach zero have their provider request removed. Unknown view pages are ignored.
            if (this._pageCandidates.ContainsKey(pageIndex))
            {
                for (int i = 0; i < this._pageCandidates[pageIndex].Length; i++)
                {
                    int p = this._pageCandidates[pageIndex][i];
                    this.DecrementPageCount(p);
                }
                this._pageCandidates.Remove(pageIndex);
            }
        }

        /// <summary>
        /// Ungrouped, a view page is its own data page. Grouped, each display row of the view page
        /// is walked section by section, skipping sections that are not visible and header and
        /// pinned rows. The data pages of the rows left are collected without duplicates, in
        /// first-seen order. With page size 50, view page 1 (rows 50 to 99) in a section displaced
        /// by 3 covers data rows 47 to 96, which gives data pages 0 and 1.
        /// </summary>
        public int[] TransformPage(int viewPageIndex)
        {
            int[] transformedPages = new int[] { viewPageIndex };

            if (HasGroups && _sectionMap.HasSections)
            {
                int viewIndex = viewPageIndex * ActualPageSize;
                int viewEndIndex = viewIndex + ActualPageSize - 1;
                SectionData sectionForViewIndex = GetSection(viewIndex);
                List<int> pages = new List<int>();
                for (int i = viewIndex; i <= viewEndIndex; i++)
                {
                    // A view page that starts beyond the section map yields no data pages.
                    if (sectionForViewIndex == null)
                    {
                        break;
                    }
                    // Moves to the next section once past the current one's end; after the last
                    // section the walk stops.
                    if (i > sectionForViewIndex.SectionEndIndex)
                    {
                        if (sectionForViewIndex.SectionIndex >= _sectionMap.Sections.Count - 1)
                            break;
                        sectionForViewIndex = _sectionMap.Sections[sectionForViewIndex.SectionIndex + 1];
                    }

                    if (!sectionForViewIndex.IsSectionVisible)
                        continue;

                    if (!(i >= sectionForViewIndex.SectionStartIndex && i <= sectionForViewIndex.SectionStartIndex + (sectionForViewIndex.HeaderStates.Length - 1) + sectionForViewIndex.PinnedCount))
                    {
                        int realIndex = i - sectionForViewIndex.FirstRowDisplacement;
                        int realPage = realIndex / ActualPageSize;

                        if (!pages.Contains(realPage))
                            pages.Add(realPage);
                    }
                }

                transformedPages = pages.ToArray();
            }

            return transformedPages;
        }

        /// <summary>
        /// Counts the rows of every cached page, so a partial last page counts only the rows it
        /// holds.
        /// </summary>
        public virtual int GetUnrealizedCount()
        {
            // Entries flagged in RemovedList are stale slots of the cache's inner lists and are
            // skipped. For example, an ActualCount of 1000 with cached pages of 50 and 30 rows
            // gives 920.
            int actualSizeWithoutUnrealized = 0;
            var cache = this._actualPages.InnerCache;
            for (int i = 0; i < cache.ValueList.Count; i++)
            {
                if (!cache.RemovedList[i])
                    actualSizeWithoutUnrealized += cache.ValueList[i].Value.Count();
            }
            return ActualCount - actualSizeWithoutUnrealized;
        }

        [DontObfuscate]
        protected internal override void OnSetItemOverride(int index, object oldItem, object newItem)
        {
            // The changed row's page is evicted, so reads of that page's rows stop coming from the
            // old page object until the page is cached again.
            base.OnSetItemOverride(index, oldItem, newItem);

            int[] pageOffset = GetPageOffset(index);
            int pageIndex = pageOffset[0];
            if (this._actualPages.ContainsKey(pageIndex))
            {
                this._actualPages.Remove(pageIndex);
            }
        }

        /// <summary>
        /// True only while RefreshInternalOverride runs, so its own clear does not queue yet
        /// another refresh through OnClearItemsOverride.
        /// </summary>
        private bool _dontQueueOnClear = false;

        [DontObfuscate]
        protected override void RefreshInternalOverride()
        {
            // Consumers are cleared only when there were rows. Then the cache, group information
            // and sections are dropped, or, right after an expansion change, kept while the flag
            // is cleared. Last, outstanding candidates go to the provider again and the engine is
            // queued to recompute.
            base.RefreshInternalOverride();

            // The next page delivered may set the page size again.
            this.ActualPageSizePopulated = false;

            bool raiseClear = this.ActualCount != 0;

            this._dontQueueOnClear = true;

            if (raiseClear)
            {
                this.OnClearItems();
            }

            if (!this._expansionStateChanged)
            {
                this.ResetCache();
                this._groupInformation = null;
                this._sectionMap.Clear();
            }
            else
            {
                this._expansionStateChanged = false;
            }

            this.ReRequestCandidates();

            this.PredictionEngine.EnqueueUpdate();

            this._dontQueueOnClear = false;
        }

        /// <summary>
        /// Sends every data page still recorded under any candidate again, at Normal priority,
        /// without changing the reference counts. Nothing is sent when there is no provider.
        /// </summary>
        private void ReRequestCandidates()
        {
            if (this.ActualDataProvider != null)
            {
                foreach (int[] candidateArray in this._pageCandidates.Values)
                {
                    foreach (int page in candidateArray)
                    {
                        this.ActualDataProvider.AddPageRequest(page, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority.Normal);
                    }
                }
            }
        }

        [DontObfuscate]
        protected internal override void OnClearItemsOverride()
        {
            base.OnClearItemsOverride();

            // A clear from outside queues a refresh; the clear raised by RefreshInternalOverride
            // does not.
            if (this._dontQueueOnClear == false)
            {
                this.QueueAutoRefresh();
            }
        }

        [DontObfuscate]
        protected internal override void OnInsertItemOverride(int index, object newItem)
        {
            base.OnInsertItemOverride(index, newItem);

            // An insert moves later rows across page boundaries, so cached pages no longer line up
            // with their indices and a refresh is queued.
            this.QueueAutoRefresh();
        }

        [DontObfuscate]
        protected internal override void OnRemoveItemOverride(int index, object oldItem)
        {
            base.OnRemoveItemOverride(index, oldItem);

            // A removal moves later rows in the same way, so a refresh is queued here too.
            this.QueueAutoRefresh();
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
        /// Scans the cached pages first and falls back to the provider's own lookup when the
        /// provider supports one; -1 means not found. Pages are scanned in the cache's inner list
        /// order, so with duplicates the first match in that order wins. The result is page key
        /// times page size plus offset, a data index with no section displacement applied.
        /// </summary>
        public override int IndexOfItem(object item)
        {
            // fast local search, since we cache whole pages frequently:
            var cache = this._actualPages.InnerCache;
            var keys = cache.KeyList;
            var values = cache.ValueList;
            int pageCount = values.Count;
            var removedItems = cache.RemovedList;
            for (int i = 0; i < pageCount; i++)
            {
                if (removedItems[i]) continue;
                var page = values[i].Value;
                for (int j = 0, count = page.Count(); j < count; j++)
                {
                    if (this.AreEqual(page.GetItemAtIndex(j), item))
                        return (int)keys[i] * this.ActualPageSize + j;
                }
            }

            if (this.ActualDataProvider != null && this.ActualDataProvider.IsItemIndexLookupSupported)
                return this.ActualDataProvider.IndexOfItem(item);
            return -1;
        }

        /// <summary>
        /// Two nulls are equal; otherwise the cached item's Equals decides.
        /// </summary>
        private bool AreEqual(object currItem, object item)
        {
            if (currItem == null && item == null)
                return true;
            if (currItem == null || item == null)
                return false;
            return currItem.Equals(item);
        }

        public override int IndexOfKey(object[] key)
        {
            // Without a primary key or a base provider, no key lookup is possible and the result
            // is -1.
            string[] primaryKey = this.ActualPrimaryKey;
            if (primaryKey == null ||
                primaryKey.Length < 1 ||
                this.ActualBaseDataProvider == null)
            {
                return -1;
            }

            // Refreshed from the current ActualSchema on every call, so the comparer gets flags
            // that match the latest schema.
            this.EnsureComparables(ActualSchema);

            var comparer = this.GetPrimaryKeyComparer();

            // fast local search, since we cache whole pages frequently:
            var cache = this._actualPages.InnerCache;
            var keys = cache.KeyList;
            var values = cache.ValueList;
            int pageCount = values.Count;
            var removedItems = cache.RemovedList;
            for (int i = 0; i < pageCount; i++)
            {
                if (removedItems[i]) continue;
                var page = values[i].Value;
                for (int j = 0, count = page.Count(); j < count; j++)
                {
                    // A zero comparison means every primary key value matches. The index is
                    // computed as in IndexOfItem, without section displacement.
                    if (comparer.CompareToKey(page.GetItemAtIndex(j), key) == 0)
                        return (int)keys[i] * this.ActualPageSize + j;
                }
            }

            if (this.ActualDataProvider != null && this.ActualDataProvider.IsKeyIndexLookupSupported)
                return this.ActualDataProvider.IndexOfKey(key);
            return -1;
        }

        /// <summary>
        /// Records, for each property of the actual primary key, whether the schema's type for it
        /// is comparable; null when there is no schema.
        /// </summary>
        private void EnsureComparables(Infragistics.Win.DataVisualization.DataSource.IDataSourceSchema schema)
        {
            // Without a schema, the flags are set to null.
            if (schema == null)
            {
                this._schemaComparables = null;
                return;
            }

            string[] primaryKey = this.ActualPrimaryKey;
            this._schemaComparables = new bool[primaryKey.Length];
            for (int i = 0; i < primaryKey.Length; i++)
            {
                int propertyIndex = Array.IndexOf(schema.PropertyNames, primaryKey[i]);
                // A key property that the schema does not list counts as not comparable.
                this._schemaComparables[i] = propertyIndex != -1 && typeof(IComparable).IsAssignableFrom(schema.PropertyTypes[propertyIndex]);
            }
        }

        private DataSourcePropertiesComparer GetPrimaryKeyComparer()
        {
            // Every direction is ascending. IndexOfKey only tests for a zero result, which the
            // direction does not change.
            var directions = new Infragistics.Win.DataVisualization.DataSource.ListSortDirection[this.ActualPrimaryKey.Length];
            for (int i = 0; i < directions.Length; i++)
            {
                directions[i] = Infragistics.Win.DataVisualization.DataSource.ListSortDirection.Ascending;
            }
            return new DataSourcePropertiesComparer(this.ActualPrimaryKey, directions, this._schemaComparables, this);
        }

        public override int GetStickyRowPriority(int row)
        {
            // Header and footer rows get 100 minus their level, so level 0 gives 100 and level 2
            // gives 98. Shifted rows get 2 and any other row gets 1. Each GetRowType call builds
            // the row item again.
            if (this.GetRowType(row) == Win.DataVisualization.DataSource.DataSourceRowType.SectionHeader ||
                this.GetRowType(row) == Win.DataVisualization.DataSource.DataSourceRowType.SectionFooter)
                return 100 - this.GetRowLevel(row);
            else if (this.GetRowType(row) == Win.DataVisualization.DataSource.DataSourceRowType.ShiftedRow)
                return 2;
            else
                return 1;
        }

        public override void UnpinRow(object[] key)
        {
            base.UnpinRow(key);
        }

        public override void PinRow(object[] key)
        {
            base.PinRow(key);
        }

        public override bool IsRowPinned(int row)
        {
            return base.IsRowPinned(row);
        }

        /// <summary>
        /// The last list GetStickyRows built, returned again while the boundary sections match. The
        /// same array instance goes to every caller that gets it.
        /// </summary>
        private int[] _pinnedRowsInOrder;

        public override int[] GetStickyRows(int firstVisibleIndex, int lastVisibleIndex)
        {
            // Ungrouped sources have no sticky rows and return null.
            if (GroupDescriptions == null || GroupDescriptions.All.Count == 0)
            {
                return null;
            }

            SectionData firstSection = GetSection(firstVisibleIndex);
            SectionData lastSection = GetSection(lastVisibleIndex);

            // An index outside every section gives null rather than a partial list.
            if (firstSection == null || lastSection == null)
            {
                return null;
            }

            // Reuses the previous list when both boundary sections match the previous call in
            // section index, pin count, start index and end index.
            if (
                firstSection.SectionIndex == _lastStartSection && 
                firstSection.PinnedCount == _lastStartSectionPinCount && 
                firstSection.SectionStartIndex == _lastStartSectionStartIndex &&
                firstSection.SectionEndIndex == _lastStartSectionEndIndex &&
                lastSection.SectionIndex == _lastEndSection && 
                lastSection.PinnedCount == _lastEndSectionPinCount &&
                lastSection.SectionStartIndex == _lastEndSectionStartIndex &&
                lastSection.SectionEndIndex == _lastEndSectionEndIndex
                )
            {
                return _pinnedRowsInOrder;
            }

            _lastStartSection = firstSection.SectionIndex;
            _lastEndSection = lastSection.SectionIndex;
            _lastStartSectionPinCount = firstSection.PinnedCount;
            _lastEndSectionPinCount = lastSection.PinnedCount;
            _lastStartSectionStartIndex = firstSection.SectionStartIndex;
            _lastEndSectionStartIndex = lastSection.SectionStartIndex;
            _lastStartSectionEndIndex = firstSection.SectionEndIndex;
            _lastEndSectionEndIndex = lastSection.SectionEndIndex;
            // Rows are listed section by section in display order: header rows, then shifted rows,
            // then the footer.
            List<int> rows = new List<int>();

            for (int sectionIndex = firstSection.SectionIndex; sectionIndex <= lastSection.SectionIndex; sectionIndex++)
            {
                SectionData section = _sectionMap.Sections[sectionIndex];
                if (ShouldEmitSectionHeaders && HasGroups)
                {
                    // Header levels are listed down to and including the first collapsed one,
                    // because that level hides the deeper ones.
                    for (int i = 0; i < section.HeaderStates.Length; i++)
                    {
                        rows.Add(section.SectionStartIndex + i);
                        if (section.HeaderStates[i] == false)
                        {
                            break;
                        }
                    }
                }
                if (ShouldEmitShiftedRows)
                {
                    // Shifted rows sit right after the header rows, so their positions are offset
                    // by the header count.
                    int headerCount = section.HeaderStates.Length;
                    for (int i = 0; i < section.PinnedCount; i++)
                    {
                        rows.Add(section.SectionStartIndex + i + headerCount);
                    }
                }
                if (ShouldEmitSectionFooters && HasGroups)
                {
                    // A section has one footer row, at its end, shown while every level is
                    // expanded.
                    if (section.IsSectionVisible)
                    {
                        rows.Add(section.SectionEndIndex);
                    }
                }
            }

            _pinnedRowsInOrder = rows.ToArray();
            return _pinnedRowsInOrder;
        }

        public override bool IsExclusivelySticky(int row)
        {
            // True only for section header and footer rows; the row item is built once for each
            // GetRowType call.
            return GetRowType(row) == Win.DataVisualization.DataSource.DataSourceRowType.SectionHeader || 
                GetRowType(row) == Win.DataVisualization.DataSource.DataSourceRowType.SectionFooter;
        }

        public override Infragistics.Win.DataVisualization.DataSource.DataSourceRowType GetRowType(int row)
        {
            // Negative indices count as normal rows, and no item is built for them.
            if (row < 0)
                return Win.DataVisualization.DataSource.DataSourceRowType.Normal;
            // Synthetic rows carry their own type. Cached data rows, and rows whose page is
            // missing (which read as null), are Normal.
            object item = GetItemAtIndex(row);
            if (item is DataSourceSpecialRow)
            {
                return ((DataSourceSpecialRow)item).RowType;
            }
            return Win.DataVisualization.DataSource.DataSourceRowType.Normal;
        }

        /// <summary>
        /// Joins name:value pairs with nothing between the pairs, so keys Region and Size with
        /// values East and 7 give "Region:EastSize:7". This is the expansion key in Combined mode.
        /// </summary>
        private string CombineSectionKeysAndValues(SectionData section)
        {
            string key = "";
            for (int j = 0; j < section.SectionKeyNames.Length; j++)
            {
                key += section.SectionKeyNames[j] + ":" + section.SectionKeyValues[j];
            }
            return key;
        }

        /// <summary>
        /// Combined mode uses one key per section, shared by every level. Split mode ends each pair
        /// with a colon and appends the level, so the same values give "Region:East:Size:7:1" for
        /// level 1, and each level keeps its own state.
        /// </summary>
        private string CombineSectionKeysAndValues(SectionData section, int level)
        {
            if (this.SectionHeaderDisplayMode == Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Combined)
            {
                return CombineSectionKeysAndValues(section);
            }

            string key = "";
            for (int j = 0; j < section.SectionKeyNames.Length; j++)
            {
                key += section.SectionKeyNames[j] + ":" + section.SectionKeyValues[j] + ":";
            }

            key += level;
            return key;
        }

        public override bool GetIsRowExpandedAtIndex(int rowIndex)
        {
            // Only header rows carry an expansion state here. An index past the map is checked
            // against the last section, and any other row is answered by the base class.
            SectionData section = _sectionMap.GetSection(rowIndex);
            if (section == null)
            {
                section = _sectionMap.GetLastSection();
            }

            for (int i = 0; section != null && i < section.HeaderStates.Length; i++)
            {
                if (rowIndex == section.SectionStartIndex + i)
                {
                    return section.HeaderStates[i];
                }
            }
            return base.GetIsRowExpandedAtIndex(rowIndex);
        }

        public override void SetIsRowExpandedAtIndex(int rowIndex, bool state)
        {
            SectionData section = _sectionMap.GetSection(rowIndex);
            if (section == null)
            {
                section = _sectionMap.GetLastSection();
            }

            for (int i = 0; section != null && i < section.HeaderStates.Length; i++)
            {
                if (rowIndex == section.SectionStartIndex + i)
                {
                    bool stateChanged = false;
                    string expansionKey = section.HeaderExpansionKeys[i];
                    // The dictionary keeps only non-default states. A change back to
                    // IsSectionExpandedDefault removes the entry, a change away from it adds or
                    // updates the entry, and repeating the current state does nothing.
                    if (_expansionStates.ContainsKey(expansionKey) && _expansionStates[expansionKey] != state)
                    {
                        if (state == IsSectionExpandedDefault)
                            _expansionStates.Remove(expansionKey);
                        else
                            _expansionStates[expansionKey] = state;
                        stateChanged = true;
                    }
                    else if (!_expansionStates.ContainsKey(expansionKey) && state != IsSectionExpandedDefault)
                    {
                        _expansionStates.Add(expansionKey, state);
                        stateChanged = true;
                    }

                    if (stateChanged == false)
                        break;

                    // The map is emptied before PopulateSections because that method only appends.
                    // The flag makes the next refresh keep the page cache and the rebuilt
                    // sections, and the new full count is then published as ActualCount.
                    _sectionMap.Clear();
                    this.PopulateSections();
                    _expansionStateChanged = true;
                    this.ActualCount = _sectionMap.FullCount;
                    break;
                }
            }
        }

        public override int GetRowLevel(int rowIndex)
        {
            // Negative indices and data rows are level 0. Synthetic rows report their own level,
            // which for a header is its offset from the section start.
            if (rowIndex < 0)
                return 0;

            object item = GetItemAtIndex(rowIndex);
            if (item is DataSourceSpecialRow)
            {
                return ((DataSourceSpecialRow)item).Level;
            }
            return 0;
        }
    }
}
