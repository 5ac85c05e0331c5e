/*
 * Builds a display list from an indexed source by filtering, sorting and, when grouping is set,
 * splitting it into sections framed by header and footer special rows, with shifted rows for
 * pinned keys at the top of their section. Refresh rebuilds the list and the section map from
 * scratch. The set, insert and remove notifications then patch both and forward each change to
 * UpdateNotifier. The list, section map, pinned keys and expansion states are shared by every
 * path, so any edit to the list must also adjust section ranges. DataSource and the descriptions
 * must be set before Refresh, and the notifications expect a view that Refresh has built.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// Receives the source's change notifications through the same interface it uses to report view
    /// changes to UpdateNotifier, so one source event can turn into several view events, such as a
    /// data row plus headers, footers or shifted rows.
    /// </summary>
    internal class RearrangedListView : Infragistics.Win.DataVisualization.DataSource.ISupportsDataChangeNotifications
    {


        /// <summary>
        /// The source is only read here; the view list does not exist until Refresh runs, so View
        /// returns null before the first Refresh.
        /// </summary>
        public RearrangedListView(Infragistics.Win.DataVisualization.DataSource.IDataSourceSupportsIndexedAccess sourceList)
        {
            _source = sourceList;
        }

        Infragistics.Win.DataVisualization.DataSource.IDataSourceSupportsIndexedAccess _source;
        /// <summary>
        /// Holds source items mixed with special rows; the start and end indices kept in each
        /// SectionData are indices into this list.
        /// </summary>
        List<object> _view;

        

        /// <summary>
        /// Records each section's start and end index in _view, its pinned-row count and its header
        /// states; every insertion into or removal from _view has to be mirrored here.
        /// </summary>
        SectionMap _sectionMap = new SectionMap();
        /// <summary>
        /// Each entry holds the primary-key values of one pinned item; list position is the pinning
        /// order used to place shifted rows when no sort comparer is set.
        /// </summary>
        List<object[]> _pinnedKeys = new List<object[]>();
        /// <summary>
        /// Maps section expansion keys to states; SetIsRowExpandedAtIndex writes an entry only when
        /// the state differs from IsSectionExpandedDefault. Entries survive Refresh unless sections
        /// are not collapsable.
        /// </summary>
        Dictionary<string, bool> _expansionStates = new Dictionary<string, bool>();

        public IList View { get { return _view; } }

        /// <summary>
        /// The index is a view index, so header, footer and shifted rows count toward it.
        /// </summary>
        public SectionData GetSection(int index)
        {
            return _sectionMap.GetSection(index);
        }

        DataSourcePropertiesComparer _primaryKeyComparer;
        /// <summary>
        /// Matches items to pinned keys through CompareToKey, where 0 means the item carries that
        /// key.
        /// </summary>
        public DataSourcePropertiesComparer PrimaryKeyComparer
        {
            get { return _primaryKeyComparer; }
            set { _primaryKeyComparer = value; }
        }

        IComparer<object> _sortComparer;
        /// <summary>
        /// When set, Refresh sorts the view with it, and notifications take the sorted paths, which
        /// find rows by value instead of by source index.
        /// </summary>
        public IComparer<object> SortComparer
        {
            get { return _sortComparer; }
            set { _sortComparer = value; }
        }

        IComparer<object> _groupComparer;
        /// <summary>
        /// Decides where one section ends: InsertVirtualRows starts a new section whenever two
        /// neighbouring data rows compare non-zero. It must be set whenever GroupDescriptions has
        /// entries.
        /// </summary>
        public IComparer<object> GroupComparer
        {
            get { return _groupComparer; }
            set { _groupComparer = value; }
        }

        RearrangedListViewFilter _filter;
        /// <summary>
        /// Rows for which Invoke returns false stay out of the view, both on Refresh and for
        /// inserted or replaced items.
        /// </summary>
        public RearrangedListViewFilter Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        Win.DataVisualization.DataSource.ISupportsDataChangeNotifications _updateNotifier;
        /// <summary>
        /// Receives the view-level events; when null the view still changes but nothing is
        /// reported.
        /// </summary>
        public Win.DataVisualization.DataSource.ISupportsDataChangeNotifications UpdateNotifier
        {
            get { return _updateNotifier; }
            set { _updateNotifier = value; }
        }



        /// <summary>
        /// Supplies property values, key lookups, row types, the header display mode and expansion
        /// defaults. Refresh reads it before checking the source, so it must be set even when the
        /// source is null.
        /// </summary>
        public Win.DataVisualization.DataSource.IDataSource DataSource
        {
            get;
            internal set;
        }

        /// <summary>
        /// Its property names become the section keys and the first values copied into header and
        /// footer rows; a non-empty collection turns grouping on at Refresh.
        /// </summary>
        public Win.DataVisualization.DataSource.SortDescriptionCollection GroupDescriptions 
        {
            get;
            internal set;
        }

        /// <summary>
        /// Here it only adds property names whose values are copied into header and footer rows;
        /// Refresh orders rows with SortComparer, not with these.
        /// </summary>
        public Win.DataVisualization.DataSource.SortDescriptionCollection SortDescriptions
        {
            get;
            internal set;
        }

        public bool IsGrouping 
        {
            get;
            internal set;
        }

        /// <summary>
        /// A source whose sections cannot collapse treats every section as expanded, whatever
        /// default it stores.
        /// </summary>
        private bool IsSectionExpandedDefault
        {
            get
            {
                return !DataSource.IsSectionCollapsable || DataSource.IsSectionExpandedDefault;
            }
        }

        public void Refresh()
        {
            // A separate list is made when none exists or when _view is the source object itself,
            // so the Clear below never empties the source.
            if (object.ReferenceEquals(_view, _source) || _view == null)
            {
                _view = new List<object>();
            }
            _view.Clear();

            // Stored states only matter for collapsable sections, so they are dropped otherwise.
            if (!DataSource.IsSectionCollapsable)
            {
                _expansionStates.Clear();
            }

            // With no source the view stays empty and no clear notification is sent.
            if (_source == null)
                return;

            int count = _source.ActualCount;

            if (_filter == null)
            {
                for (int z = 0; z < count; z++)
                {
                    object item = _source.GetItemAtIndex(z);
                    _view.Add(item);
                }
            }
            else
            {
                for (int z = 0; z < count; z++)
                {
                    object item = _source.GetItemAtIndex(z);
                    if (_filter.Invoke(item))
                    {
                        _view.Add(item);
                    }
                }
            }

            // List.Sort is not stable, so items the comparer ties can change their relative order
            // on each Refresh.
            if (_sortComparer != null)
            {
                _view.Sort(_sortComparer);
            }



            _hasSections = false;
            _sectionMap.Clear();
            // Grouping inserts header and footer rows and records one SectionData per group
            // through InsertVirtualRows.
            if (GroupDescriptions != null && GroupDescriptions.All.Count > 0)
            {
                _hasSections = true;

                InsertVirtualRows();
            }
            else
            {
                // Without grouping one section covers every row; for an empty view its end index
                // is -1, and it keeps no header states.
                var s = new SectionData() { SectionIndex=0, SectionKeyNames=null, SectionKeyValues=null, SectionStartIndex = 0, SectionEndIndex = _view.Count - 1, HeaderStates = new bool[0] };
                _sectionMap.Sections.Add(s);
            }


            // Each pinned key is looked up with IndexOfKey and that index is read from the view;
            // keys that return -1 are skipped but stay pinned. Passing z keeps unsorted shifted
            // rows in pinning order.
            if (_pinnedKeys.Count > 0 && ShouldEmitShiftedRows)
            {
                if (!_hasSections)
                {
                    SectionData section = _sectionMap.Sections[0];
                    for (int z = 0; z < _pinnedKeys.Count; z++)
                    {
                        int indexInView = DataSource.IndexOfKey(_pinnedKeys[z]);
                        if (indexInView != -1)
                        {
                            InjectSortedShiftedRow(section, _view[indexInView], z);
                        }
                    }
                }
                else
                {
                    for (int z = 0; z < _pinnedKeys.Count; z++)
                    {
                        int indexInView = DataSource.IndexOfKey(_pinnedKeys[z]);
                        if (indexInView != -1)
                        {
                            // With sections, the row's index decides which section receives its
                            // shifted row.
                            SectionData section = _sectionMap.GetSection(indexInView);
                            InjectSortedShiftedRow(section, _view[indexInView], z);
                        }
                    }
                }
            }
            

            // A single clear notification tells listeners to reread the whole rebuilt view instead
            // of receiving a series of inserts.
            if (UpdateNotifier != null)
                UpdateNotifier.NotifyClearItems();
        }

        /// <summary>
        /// Appends a shifted row after the section's existing pinned rows, which follow its
        /// headers. Example: start 10, headers emitted with HeaderStates.Length 2 and PinnedCount 1
        /// gives location 13; PinnedCount becomes 2 and the end index grows by one. Returns the new
        /// row's index. Passing offset false leaves moving the later sections to the caller.
        /// </summary>
        private int InjectShiftedRowAtEnd(SectionData section, object targetRow, bool offset)
        {
            int location = section.SectionStartIndex + section.PinnedCount;
            if (ShouldEmitSectionHeaders)
                location += section.HeaderStates.Length;
            InjectShiftedRowAtLocation(location, targetRow);

            section.PinnedCount++;
            section.SectionEndIndex++;
            section.FirstRowDisplacement++;

            if (offset)
                _sectionMap.OffsetSucceedingSections(section, 1, 1);

            return location;
        }

        /// <summary>
        /// Here location counts pinned positions from SectionStartIndex without headers, so the
        /// header count is added first. Unlike InjectShiftedRowAtEnd this always moves the
        /// following sections. Returns the adjusted index of the new row.
        /// </summary>
        private int InjectShiftedRowAtLocation(SectionData section, int location, object targetRow)
        {
            if (ShouldEmitSectionHeaders)
                location += section.HeaderStates.Length;
            InjectShiftedRowAtLocation(location, targetRow);

            section.PinnedCount++;
            section.SectionEndIndex++;
            section.FirstRowDisplacement++;
            _sectionMap.OffsetSucceedingSections(section, 1, 1);

            return location;
        }

        /// <summary>
        /// Returns the index just after the new row; the callers in this class keep their own
        /// location instead.
        /// </summary>
        private int InjectShiftedRowAtLocation(int location, object targetRow)
        {
            //the idea is to insert a shifted row into view on the location of the pinned row

            DataSourceSpecialRow shifted = new DataSourceSpecialRow();
            shifted.RowType = Win.DataVisualization.DataSource.DataSourceRowType.ShiftedRow;
            shifted.TargetRow = targetRow;

            _view.Insert(location, shifted);
            return location + 1; 
        }



        /// <summary>
        /// Finds targetRow's position among the pinned keys, taking the first match when a key is
        /// pinned twice. With no match index stays -1, and the overload then inserts nothing and
        /// returns -1, which lets callers pass any item through.
        /// </summary>
        private int InjectSortedShiftedRow(SectionData section, object targetRow)
        {
            //the idea is to insert a shifted row into view on the location of the pinned row
            int index = -1;
            for (int z = 0; z < _pinnedKeys.Count; z++)
            {
                if (PrimaryKeyComparer.CompareToKey(targetRow, _pinnedKeys[z]) == 0)
                {
                    index = z;
                    break;
                }
            }

            return InjectSortedShiftedRow(section, targetRow, index);
        }

        /// <summary>
        /// Walks the section's pinned area and inserts before the first shifted row that should
        /// follow targetRow; when none should, or the area is empty, the row goes at the end of the
        /// area. Returns the new row's view index, or -1 when pinnedKeyIndex is -1.
        /// </summary>
        private int InjectSortedShiftedRow(SectionData section, object targetRow, int pinnedKeyIndex)
        {
            //the idea is to insert a shifted row into view on the location of the pinned row
            int insertLocation = -1;

            if (pinnedKeyIndex != -1)
            {
                int pinnedStart = section.SectionStartIndex;
                int pinnedEnd = pinnedStart + section.PinnedCount;

                bool emittedShiftRow = false;
                for (int z = pinnedStart; z < pinnedEnd; z++)
                {
                    // z counts positions without headers; viewIndex turns it into an index in
                    // _view.
                    int viewIndex = ShouldEmitSectionHeaders ? z + section.HeaderStates.Length : z;
                    DataSourceSpecialRow special = _view[viewIndex] as DataSourceSpecialRow;


                    if (_sortComparer != null)
                    {
                        //sorted insertion
                        int vsShiftedRow = _sortComparer.Compare(targetRow, special.TargetRow);
                        // A tie returns 0 and inserts before the existing row, so a row equal to
                        // an existing shifted row goes in front of it.
                        if (vsShiftedRow <= 0)
                        {
                            insertLocation = InjectShiftedRowAtLocation(section, z, targetRow);
                            emittedShiftRow = true;
                            break;
                        }
                    }
                    else
                    {
                        //unsorted insertion
                        //we want to inject relative to the order of the pinned rows
                        int specialIndex = -1;
                        // Looks up the existing shifted row's pinning position; a row whose key is
                        // no longer pinned keeps -1 and never triggers the insertion.
                        for (int a = 0; a < _pinnedKeys.Count; a++)
                        {
                            if (PrimaryKeyComparer.CompareToKey(special.TargetRow, _pinnedKeys[a]) == 0)
                            {
                                specialIndex = a;
                                break;
                            }
                        }
                        
                        // Example: pinned keys [A, B, C] with rows for A and C in the area;
                        // inserting B (index 1) passes A (0) and goes before C (2), giving A, B,
                        // C.
                        if (specialIndex > pinnedKeyIndex)
                        {
                            insertLocation = InjectShiftedRowAtLocation(section, z, targetRow);
                            emittedShiftRow = true;
                            break;
                        }
                    }
                }
                if (!emittedShiftRow)
                {
                    // Nothing should follow the row, so it is appended, and true moves the
                    // following sections.
                    insertLocation = InjectShiftedRowAtEnd(section, targetRow, true);
                    emittedShiftRow = true;
                }
            }
            return insertLocation;
        }


        public List<SectionData> Sections { get { return _sectionMap.Sections; } }
        /// <summary>
        /// When false no header rows exist, so every conversion from pinned positions to view
        /// indices skips the HeaderStates.Length adjustment.
        /// </summary>
        public bool ShouldEmitSectionHeaders
        {
            get;
            internal set;
        }
        public bool ShouldEmitSectionFooters
        {
            get;
            internal set;
        }

        /// <summary>
        /// When false, pinned keys are still recorded but no shifted rows are placed.
        /// </summary>
        public bool ShouldEmitShiftedRows
        {
            get;
            internal set;
        }

        /// <summary>
        /// Set by Refresh when grouping applies; picks between a section-map lookup and the single
        /// section 0 in the incremental paths.
        /// </summary>
        private bool _hasSections;
        /// <summary>
        /// Walks the sorted view once, inserting headers before the first row of each group and
        /// footers after its last, and records the sections. Trace with one header and one footer
        /// per section, view [a1, a2, b1]: z=0 inserts H, giving [H, a1, a2, b1] and z=1; at b1
        /// (z=3) a footer at 3 and a header at 4 give [H, a1, a2, F, H, b1]; the end step adds F at
        /// 6. Sections span 0–3 and 4–6.
        /// </summary>
        private void InsertVirtualRows()
        {
            // An empty view records no section at all, since Refresh has just cleared the map.
            if (_view.Count == 0)
                return;

            string[] groupNames = GetGroupNames();
            string[] sectionNames = GetSectionNames();


            // lastRepresentative is the previous data row, compared with each new row;
            // currRepresentative is the first row of the current section and supplies its footer
            // values.
            object lastRepresentative = null;
            object currRepresentative = null;

            for (int z = 0; z < _view.Count; z++)
            {
                object rowData = _view[z];

                // Null rows are skipped without starting or ending a section.
                if (rowData == null)
                    continue;

                if (lastRepresentative == null)
                {
                    //begin of entire data set
                    StartSection(z, rowData, sectionNames);
                    var currSection = _sectionMap.Sections[_sectionMap.Sections.Count - 1];
                    int addedCount = InjectHeaders(currSection, z, groupNames, sectionNames);
                    // Adding the count makes z point again at the data row the headers were
                    // inserted before.
                    z += addedCount;

                    // In a collapsed section only the headers stay; removing the row and stepping
                    // z back makes the loop's z++ land on the next row.
                    if (ShouldEmitSectionHeaders && !currSection.IsSectionVisible)
                    {
                        _view.RemoveAt(z);
                        z--;
                    }

                    currRepresentative = rowData;
                }
                else
                {
                    // Neighbouring rows are compared, so a section ends at the first row that
                    // differs from the one before it.
                    if (GroupComparer.Compare(lastRepresentative, rowData) != 0)
                    {
                        //end of previous section and begin of another
                        z += InjectFooters(z, currRepresentative, groupNames, sectionNames);//here we want to insert BEFORE current row...
                        // After the footers z is the current row again, so z - 1 is the last
                        // footer, where the previous section ends.
                        EndSection(z - 1, currRepresentative, groupNames);
                        StartSection(z, rowData, sectionNames);
                        var currSection = _sectionMap.Sections[_sectionMap.Sections.Count - 1];
                        z += InjectHeaders(currSection, z, groupNames, sectionNames);

                        if (ShouldEmitSectionHeaders && !currSection.IsSectionVisible)
                        {
                            _view.RemoveAt(z);
                            z--;
                        }

                        currRepresentative = rowData;
                    }
                    else
                    {
                        //we are in the middle of a section
                        var currSection = _sectionMap.Sections[_sectionMap.Sections.Count - 1];
                        // Rows in the middle of a collapsed section are dropped one at a time.
                        if (ShouldEmitSectionHeaders && !currSection.IsSectionVisible)
                        {
                            _view.RemoveAt(z);
                            z--;
                        }   
                    }
                }

                //end of entire data set
                if (z == _view.Count - 1)
                {
                    // Reached when the current row, or after a removal the row before it, is the
                    // last in the view; footers are appended and the section ends at the last
                    // footer.
                    z += InjectFooters(z + 1, currRepresentative, groupNames, sectionNames);
                    EndSection(z, currRepresentative, groupNames);
                }


                // Records the row just handled, even one that was removed, as the base for
                // comparing the next row.
                lastRepresentative = rowData;
            }
        }

        /// <summary>
        /// Returns true for non-collapsable sources, the stored state when one exists, and the
        /// default otherwise.
        /// </summary>
        private bool GetSectionExpansionState(string sectionKey)
        {
            if( !DataSource.IsSectionCollapsable )
            {
                return true;
            }
            if (!_expansionStates.ContainsKey(sectionKey))
            {
                return IsSectionExpandedDefault;
            }

            return _expansionStates[sectionKey];
        }

        /// <summary>
        /// Inserts header rows at i, before the representative row, and returns how many were added
        /// so the caller can step past them. Combined mode adds one header for all levels; Split
        /// mode adds one per group level and stops after the first collapsed level, so with three
        /// levels and the second collapsed, two headers are added. A null section records no
        /// states, and the default decides.
        /// </summary>
        private int InjectHeaders(SectionData section, int i, string[] groupNames, string[] sectionNames)
        {
            int addedCount = 0;
            if (ShouldEmitSectionHeaders)
            {
                var representative = _view[i];

                if (DataSource.SectionHeaderDisplayMode == Infragistics.Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Combined)
                {
                    InjectHeader(i, 0, representative, groupNames, sectionNames);
                    // Called once for each header row inserted.
                    _sectionMap.IncrementFirstRowDisplacement();
                    addedCount++;

                    if (section != null)
                    {
                        string sectionKey = CombineSectionKeysAndValues(section);
                        // HeaderExpansionKeys and HeaderStates are indexed by level; Combined mode
                        // writes only slot 0.
                        section.HeaderExpansionKeys[0] = sectionKey;
                        section.HeaderStates[0] = GetSectionExpansionState(sectionKey);
                    }
                }
                else if (DataSource.SectionHeaderDisplayMode == Infragistics.Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Split)
                {
                    //level is zero based so iterate when insert
                    for (int z = 0; z < sectionNames.Length; z++)
                    {
                        addedCount++;
                        // Each level's header sits right after the previous one and carries only
                        // its own section value.
                        InjectHeader(i + z, z, representative, groupNames, new string[]{sectionNames[z]});
                        _sectionMap.IncrementFirstRowDisplacement();

                        if (section != null)
                        {
                            string sectionKey = CombineSectionKeysAndValues(section, z);
                            section.HeaderExpansionKeys[z] = sectionKey;
                            section.HeaderStates[z] = GetSectionExpansionState(sectionKey);

                            if (!section.HeaderStates[z])
                                break;
                        }
                        else
                        {
                            if( !IsSectionExpandedDefault )
                                break;
                        }
                    }
                }
            }
            return addedCount;
        }

        /// <summary>
        /// Inserts footers at i, before the row now at i, and returns the count. Split mode walks
        /// from the deepest level outward, each footer after the previous one, so the innermost
        /// footer comes first; levels collapsed in the map's last section get none.
        /// </summary>
        private int InjectFooters(int i, object item, string[] groupNames, string[] sectionNames)
        {
            int addedCount = 0;
            if (ShouldEmitSectionFooters)
            {
                if (DataSource.SectionHeaderDisplayMode == Infragistics.Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Combined)
                {
                    InjectFooter(i, 0, item, groupNames, sectionNames);
                    addedCount++;
                }
                else if (DataSource.SectionHeaderDisplayMode == Infragistics.Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Split)
                {
                    //level is zero based so iterate when insert but more importantly, loop in reverse
                    for (int z = sectionNames.Length - 1; z >= 0; z--)
                    {
                        if (_sectionMap.Sections[_sectionMap.Sections.Count - 1].HeaderStates[z])
                        {
                            InjectFooter(i, z, item, groupNames, new string[] { sectionNames[z] });
                            i++;
                            addedCount++;
                        }
                    }
                }
            }
            return addedCount;
        }

        private string[] GetGroupNames()
        {
            // Group property names come first, then sort property names; SortDescriptions must be
            // non-null here.
            string[] groupNames = new string[GroupDescriptions.All.Count + SortDescriptions.All.Count];

            int g = 0;

            for (int z = 0; z < GroupDescriptions.All.Count; z++)
            {
                groupNames[g] = GroupDescriptions.All[z].PropertyName;
                g++;
            }

            for (int z = 0; z < SortDescriptions.All.Count; z++)
            {
                groupNames[g] = SortDescriptions.All[z].PropertyName;
                g++;
            }

            return groupNames;
        }

        private string[] GetSectionNames()
        {
            // Only group properties name sections; sort properties never split a section.
            string[] sectionNames = new string[GroupDescriptions.All.Count];
            for (int z = 0; z < GroupDescriptions.All.Count; z++)
            {
                sectionNames[z] = GroupDescriptions.All[z].PropertyName;
            }

            return sectionNames;
        }

        private void EndSection(int i, object currRepresentative, string[] groupNames)
        {
            _sectionMap.EndSection(i);
        }

        /// <summary>
        /// Copies the entries into a new list, so later changes to the caller's list do not change
        /// pinning; the view itself changes only at the next Refresh.
        /// </summary>
        public void SetPinnedKeys(List<object[]> pinnedKeys)
        {
            _pinnedKeys = new List<object[]>();
            for (int z = 0; z < pinnedKeys.Count; z++)
            {
                _pinnedKeys.Add(pinnedKeys[z]);
            }
        }


        private void StartSection(int i, object currRepresentative, string[] groupNames)
        {
            // Hands the map the data source and the expansion default so it can record the new
            // section's keys and header states.
            _sectionMap.StartSection(i, DataSource, currRepresentative, groupNames, DataSource.SectionHeaderDisplayMode, IsSectionExpandedDefault);
        }

        /// <summary>
        /// Copies every group and sort value of the representative into the footer; section values
        /// are set only for indices that sectionNames also has, which in Split mode is the single
        /// level passed in.
        /// </summary>
        private void InjectFooter(int i, int level, object currRepresentative, string[] groupNames, string[] sectionNames)
        {
            DataSourceSpecialRow footer = new DataSourceSpecialRow();
            footer.Level = level;
            for (int z = 0; z < groupNames.Length; z++)
            {
                string groupName = groupNames[z];
                footer.SetValue(groupName, DataSource.GetItemProperty(currRepresentative, groupName));

                if (z < sectionNames.Length)
                {
                    string sectionName = sectionNames[z];
                    footer.SetSectionValue(sectionName, DataSource.GetItemProperty(currRepresentative, sectionName));
                }
            }
            footer.RowType = Win.DataVisualization.DataSource.DataSourceRowType.SectionFooter;

            _view.Insert(i, footer);
        }

        /// <summary>
        /// Builds a header the same way InjectFooter builds a footer; Level is the zero-based group
        /// level in Split mode and 0 in Combined mode.
        /// </summary>
        private void InjectHeader(int i, int level, object currRepresentative, string[] groupNames, string[] sectionNames)
        {
            DataSourceSpecialRow header = new DataSourceSpecialRow();
            header.Level = level;
            for (int z = 0; z < groupNames.Length; z++)
            {
                string groupName = groupNames[z];
                header.SetValue(groupName, DataSource.GetItemProperty(currRepresentative, groupName));

                if (z < sectionNames.Length)
                {
                    string sectionName = sectionNames[z];
                    header.SetSectionValue(sectionName, DataSource.GetItemProperty(currRepresentative, sectionName));
                }
            }
            header.RowType = Win.DataVisualization.DataSource.DataSourceRowType.SectionHeader;

            _view.Insert(i, header);
        }

        private void OnClearItems()
        {
            // The section map is left unchanged here.
            _view.Clear();
            if(UpdateNotifier!=null)
                UpdateNotifier.NotifyClearItems();
        }

        /// <summary>
        /// Treats a replacement as a removal followed by an insertion, so the new item can move to
        /// another position or section. Sorted views locate the old item by value, unsorted ones by
        /// source index.
        /// </summary>
        public void NotifySetItem(int index, object oldItem, object newItem)
        {
            if (_sortComparer != null)
            {
                RemoveOldFromSorted(oldItem);
                AddNewToSorted(newItem);
            }
            else
            {
                RemoveOldFromUnsorted(index, oldItem);
                AddNewToUnsorted(index, newItem);
            }
        }

        private void AddNewToUnsorted(int index, object newItem)
        {
            // Items the filter rejects never enter the view.
            if (!ShouldShow(newItem))
                return;
            int viewIndex = FindUnsortedViewIndexForSourceIndex(index);

            OnInsertItem(viewIndex, newItem);
        }

        /// <summary>
        /// First places the row and grows the section it lands in, then decides whether it needs a
        /// new section, a shifted row or hiding.
        /// </summary>
        private void OnInsertItem(int newIndex, object newItem)
        {
            //we now need to take the new item and put it into the list in the right spot
            InsertAndAdjustSectionData(newIndex, newItem);
            UpdateSectionsOnInsert(newIndex, newItem);
        }

        /// <summary>
        /// Chooses the section that absorbs the new row, moves the index past that section's
        /// headers and pinned rows when needed, grows the section, then inserts and reports the
        /// row. Without grouping only section 0 grows.
        /// </summary>
        private void InsertAndAdjustSectionData(int newIndex, object newItem)
        {
            if (_hasSections && _sectionMap.HasSections)
            {
                SectionData containingSection = _sectionMap.GetSection(newIndex);
                if (containingSection == null)
                    containingSection = _sectionMap.GetLastSection();

                if (containingSection.SectionStartIndex == newIndex)
                {//if inserting exactly on a section start index, sometimes the thing is supposed to end up at the end of the previous section instead

                    // At a section start the new item's group is compared with the row now at
                    // newIndex.
                    if (!BelongsInSection(containingSection, newItem, _view[newIndex]))
                    {
                        containingSection = _sectionMap.GetSection(newIndex - 1);
                        if (containingSection == null)
                        {
                            // There is no earlier section, so the row goes in front of the first
                            // section, whose start and, below, end both move down by one.
                            containingSection = _sectionMap.GetFirstSection();
                            containingSection.SectionStartIndex++;
                        }
                    }
                    else
                    {
                        // An item that stays in this section is placed after its headers and its
                        // pinned rows.
                        int add = ShouldEmitSectionHeaders ? containingSection.HeaderStates.Length : 0;
                        // Example: headers emitted with HeaderStates.Length 2, PinnedCount 1 and
                        // start 5 move newIndex from 5 to 8.
                        newIndex += add + containingSection.PinnedCount;
                    }
                }
                containingSection.SectionEndIndex++;
                // The new row belongs to containingSection, so only the sections after it move by
                // one.
                _sectionMap.OffsetSucceedingSections(containingSection, 1, 0);
            }
            else if (!_hasSections)
            {
                _sectionMap.Sections[0].SectionEndIndex++;
            }

            _view.Insert(newIndex, newItem);
            if (UpdateNotifier != null)
                UpdateNotifier.NotifyInsertItem(newIndex, newItem);
        }

        /// <summary>
        /// Runs after the row is in the view. If the row matches its section's first row, it is
        /// hidden in a collapsed section or, if pinned, given a shifted row; otherwise a new
        /// section is built around it with its own headers, footers and shifted row.
        /// </summary>
        private void UpdateSectionsOnInsert(int newIndex, object newItem)
        {
            SectionData containingSection = null;

            if (_hasSections)
            {
                containingSection = _sectionMap.GetSection(newIndex);
            }
            else
            {
                containingSection = _sectionMap.Sections[0];
            }


            if (containingSection == null)
            {
                // A grouped row at index 0 outside every section goes to the first section; any
                // other to the last.
                if (_hasSections && newIndex == 0)
                    containingSection = _sectionMap.GetFirstSection();
                else
                    containingSection = _sectionMap.GetLastSection();
            }

            // Compares with the section's first view row, which is its header when headers are
            // emitted.
            if (containingSection != null && BelongsInSection(containingSection, newItem, _view[containingSection.SectionStartIndex]))
            {                    
                if (!containingSection.IsSectionVisible)
                {
                    // As in a collapsed new section, the data row itself is not shown.
                    int shownIndex = _view.IndexOf(newItem, containingSection.SectionStartIndex);
                    _view.RemoveAt(shownIndex);
                    containingSection.SectionEndIndex--;
                    _sectionMap.OffsetSucceedingSections(containingSection, -1, 0);
                    if (UpdateNotifier != null)
                        UpdateNotifier.NotifyRemoveItem(shownIndex, newItem);
                }
                else if (ShouldEmitShiftedRows)
                {
                    // A shifted row is added only when newItem matches a pinned key; otherwise -1
                    // comes back and nothing is reported.
                    int injectedIndex = InjectSortedShiftedRow(containingSection, newItem);
                    if (injectedIndex != -1 && UpdateNotifier!=null)
                    {
                        UpdateNotifier.NotifyInsertItem(injectedIndex, _view[injectedIndex]);
                    }
                }
            }
            else
            {
                //now, what do we do with the rest of the section after us?  We'll need to split them into a separate section
                //we know how many we have to record doesnt belong with us, so we can use that number to split the remainder into 2.
                //(first half do nothing, decrement the end index to the start of whatever we changed sections for, second half is all in a new section)

                bool affectsExisting = false;
                // With no section, or an insert at or before its start, the new section takes the
                // existing one's place in the map instead of following it.
                if (containingSection == null || newIndex <= containingSection.SectionStartIndex)
                {
                    //this is a special case because it's neither clearly affecting the existing section nor
                    //clearly affecting a new following section. It is basically right at the beginning
                    //we need an extra boolean saying whether it affects the existing section.
                    affectsExisting = true;
                }


                int sectionDisplacement = 0;

                object insertedHeader = null;
                object insertedFooter = null;

                string[] groupNames = GetGroupNames();
                string[] sectionNames = GetSectionNames();

                SectionData newSection = new SectionData();
                newSection.SectionStartIndex = newIndex;
                newSection.SectionEndIndex = newIndex;
                newSection.SectionKeyNames = sectionNames;
                newSection.SectionKeyValues = GetSectionValues(sectionNames, newItem);
                // 0 with no section, the containing section's index when the new one goes before
                // it, otherwise the next index.
                newSection.SectionIndex = (containingSection == null) ? 0 : (affectsExisting) ? containingSection.SectionIndex : containingSection.SectionIndex + 1;
                newSection.InitializeExpandedStates(DataSource.SectionHeaderDisplayMode, IsSectionExpandedDefault);


                //migrate section object into map
                _sectionMap.InsertSection(newSection.SectionIndex, newSection);



                // A section before the new one counted the new item in its end index, so that
                // end index is decreased.
                if (!affectsExisting)
                    containingSection.SectionEndIndex--;

                if (ShouldEmitSectionHeaders)
                {
                    int addedCount = InjectHeaders(newSection, newIndex, groupNames, sectionNames);
                    // sectionDisplacement counts rows added around the data row. Example with
                    // Combined headers and footers in a visible, unpinned section: one header
                    // makes it 1 and moves the row to newIndex + 1, the footer goes to newIndex +
                    // 2, and the final 2 gives a section spanning newIndex to newIndex + 2.
                    newSection.SectionEndIndex += addedCount;
                    sectionDisplacement += addedCount;
                    insertedHeader = _view[newIndex];
                }

                if (newSection.IsSectionVisible)
                {
                    if (ShouldEmitShiftedRows)
                    {
                        for (int z = 0; z < _pinnedKeys.Count; z++)
                        {
                            if (PrimaryKeyComparer.CompareToKey(newItem, _pinnedKeys[z]) == 0)
                            {
                                // Passing false keeps later sections where they are until the
                                // single move by the total below.
                                InjectShiftedRowAtEnd(newSection, newItem, false);
                                sectionDisplacement++;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // In a collapsed new section the data row is removed and only its headers and
                    // footers stay.
                    _view.RemoveAt(newIndex + sectionDisplacement);
                    newSection.SectionEndIndex--;
                    sectionDisplacement--;
                }

                if (ShouldEmitSectionFooters)
                {
                    int addedCount = InjectFooters(newIndex + sectionDisplacement + 1, newItem, groupNames, sectionNames);
                    newSection.SectionEndIndex += addedCount;
                    sectionDisplacement += addedCount;
                    // This reads the last footer row inserted.
                    insertedFooter = _view[newIndex + sectionDisplacement];
                }


                // Moves every section after the new one by all rows added around the data row.
                _sectionMap.OffsetSucceedingSectionsFromNewSection(newSection, sectionDisplacement, sectionDisplacement);


                // The data row was already reported at newIndex by InsertAndAdjustSectionData, so
                // reporting the header at the same index places it in front of that row.
                if (UpdateNotifier != null)
                {
                    if (insertedHeader != null)
                    {
                        UpdateNotifier.NotifyInsertItem(newIndex, insertedHeader);
                    }
                    if (insertedFooter != null)
                    {
                        UpdateNotifier.NotifyInsertItem(newIndex + sectionDisplacement, insertedFooter);
                    }
                }
            }
        }

        /// <summary>
        /// Without grouping every item belongs; otherwise only a zero from GroupComparer against
        /// existingItem counts.
        /// </summary>
        private bool BelongsInSection(SectionData section, object newItem, object existingItem)
        {
            if (GroupDescriptions.All.Count == 0)
                return true;

            if (GroupComparer.Compare(newItem, existingItem) == 0)
                return true;
            return false;
        }

        private object[] GetSectionValues(string[] sectionNames, object newItem)
        {
            // Values follow sectionNames order and become the new section's key values.
            object[] values = new object[sectionNames.Length];
            for (int z = 0; z < values.Length; z++)
                values[z] = DataSource.GetItemProperty(newItem, sectionNames[z]);

            return values;
        }

        /// <summary>
        /// Two nulls are equal, a single null is not, and otherwise the first item's Equals
        /// decides.
        /// </summary>
        private bool ItemsAreEqual(object item1, object item2)
        {
            if (item1 == null && item2 == null)
                return true;

            if (item1 == null && item2 != null)
                return false;

            if (item1 != null && item2 == null)
                return false;

            return item1.Equals(item2);
        }

        /// <summary>
        /// Maps a source index to a view index by walking both lists, skipping special rows and
        /// counting source items missing from the view. Example: view [H, a, b], source [a, x, b]
        /// with x filtered out, index 2: H is skipped, a matches (view 2, found 1), x does not
        /// match b (found 2), and the result is 2, the position of b.
        /// </summary>
        private int FindUnsortedViewIndexForSourceIndex(int index)
        {
            // When the view holds exactly the source rows with no special rows, the indices
            // coincide.
            if (GroupDescriptions.All.Count == 0
                && _pinnedKeys.Count == 0
                && _filter == null
                && _source.ActualCount == _view.Count)
            {
                return index;
            }

            int numRowsFound = 0;
            int viewIndex = 0;
            int max = _view.Count;
            // Keeps going over special rows even after index source items are counted, so the
            // result is the next data-row position.
            while (viewIndex < max && (numRowsFound < index || _view[viewIndex] is DataSourceSpecialRow))
            {
                object viewItem = _view[viewIndex];
                var specialRow = viewItem as DataSourceSpecialRow;
                if (specialRow != null)
                {
                    viewIndex++;
                    continue;
                }

                
                object sourceItem = _source.GetItemAtIndex(numRowsFound);
                if (ItemsAreEqual(sourceItem, _view[viewIndex]))
                {
                    viewIndex++;
                    numRowsFound++;
                }
                else
                {
                    // The source item is not in the view, so only the source count advances.
                    numRowsFound++;
                }
            }

            return viewIndex;
        }

        private void RemoveOldFromUnsorted(int index, object oldItem)
        {
            int viewIndex = FindUnsortedViewIndexForSourceIndex(index);

            // A different item at the mapped position means oldItem was filtered out, and the view
            // stays as it is.
            if (viewIndex < _view.Count && ItemsAreEqual(oldItem, _view[viewIndex]))
            {
                OnRemoveItem(viewIndex, oldItem);
            }
        }

        /// <summary>
        /// Reports the removal before updating sections, so the data row's event comes before those
        /// for its shifted row or an emptied section.
        /// </summary>
        private void OnRemoveItem(int oldIndex, object oldItem)
        {
            _view.RemoveAt(oldIndex);
            if (UpdateNotifier != null)
                UpdateNotifier.NotifyRemoveItem(oldIndex, oldItem);

            UpdateSectionsOnRemoval(oldIndex, oldItem);
        }

        /// <summary>
        /// Shrinks the section that held the removed row, drops the shifted row that targets the
        /// item and, when grouping leaves the section with only special rows, removes its headers,
        /// footers and the section itself.
        /// </summary>
        private void UpdateSectionsOnRemoval(int oldIndex, object oldItem)
        {
            SectionData section = null;

            if (_hasSections)
            {
                // The map still has the old ranges, so oldIndex finds the section that held the
                // row.
                section = _sectionMap.GetSection(oldIndex);
            }
            else
            {
                section = _sectionMap.Sections[0];
            }
            if (section != null)
            {
                section.SectionEndIndex--;
                _sectionMap.OffsetSucceedingSections(section, -1, 0);

                if (ShouldEmitShiftedRows)
                {
                    for (int z = 0; z < section.PinnedCount; z++)
                    {
                        int offset = 0;
                        if (ShouldEmitSectionHeaders)
                            offset = section.HeaderStates.Length;
                        // Shifted rows sit right after the headers at the section start.
                        object viewItem = _view[section.SectionStartIndex + z + offset];
                        DataSourceSpecialRow shiftedRow = viewItem as DataSourceSpecialRow;

                        if (shiftedRow != null && shiftedRow.TargetRow == oldItem)
                        {
                            _view.RemoveAt(section.SectionStartIndex + z + offset);
                            section.SectionEndIndex--;

                            section.PinnedCount--;
                            section.FirstRowDisplacement--;
                            _sectionMap.OffsetSucceedingSections(section, -1, -1);
                            if (UpdateNotifier != null)
                                UpdateNotifier.NotifyRemoveItem(section.SectionStartIndex + z + offset, shiftedRow);
                        }
                    }
                }

                if (_hasSections && ContainsOnlySpecial(section))
                {
                    //remove to nuke this section
                    int offsetTotal = 0;
                    object removedHeader = null;
                    object removedFooter = null;
                    if (ShouldEmitSectionHeaders)
                    {
                        removedHeader = _view[section.SectionStartIndex];
                        // Headers are removed from the front, stopping after the first collapsed
                        // level, the same levels InjectHeaders inserts in Split mode.
                        for (int z = 0; z < section.HeaderStates.Length; z++)
                        {
                            _view.RemoveAt(section.SectionStartIndex);
                            offsetTotal++;
                            section.SectionEndIndex--;
                            if (!section.HeaderStates[z])
                                break;
                        }
                    }
                    if (ShouldEmitSectionFooters)
                    {
                        removedFooter = _view[section.SectionEndIndex];
                        // Footers are taken from the end until the first collapsed level.
                        for (int z = 0; z < section.HeaderStates.Length; z++)
                        {
                            if (!section.HeaderStates[z])
                                break;
                            _view.RemoveAt(section.SectionEndIndex);
                            offsetTotal++;
                            section.SectionEndIndex--;
                        }
                    }
                    //remove section if it's empty
                    _sectionMap.RemoveSection(section.SectionIndex);
                    // Sections after the removed one move up by all header and footer rows taken
                    // out.
                    _sectionMap.OffsetSucceedingFromRemovedSection(section, -offsetTotal, -offsetTotal);
                    if (UpdateNotifier != null)
                    {
                        if (removedHeader != null)
                            UpdateNotifier.NotifyRemoveItem(section.SectionStartIndex, removedHeader);
                        if (removedFooter != null)
                            UpdateNotifier.NotifyRemoveItem(section.SectionEndIndex, removedFooter);
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if the section contains only the header/footer/shifted rows
        /// </summary>
        private bool ContainsOnlySpecial(SectionData section)
        {
            // A section spanning more indices than its header and footer rows is treated as having
            // data without checking row types. Smaller ones are checked by row type through
            // DataSource.
            int visibleIndicesCount = (section.SectionEndIndex - section.SectionStartIndex) + 1;
            // Example: with HeaderStates.Length 1, a section spanning 4 to 6 (three indices)
            // exceeds 2 and has data; one spanning 4 to 5 is checked row by row.
            if (visibleIndicesCount > 2 * section.HeaderStates.Length)
                return false;

            for (int z = section.SectionStartIndex; z <= section.SectionEndIndex; z++)
            {
                // Row types are read from DataSource by view index.
                if (DataSource.GetRowType(z) == Win.DataVisualization.DataSource.DataSourceRowType.Normal)
                    return false;
            }

            return true;
        }

        private void AddNewToSorted(object newItem)
        {
            if (!ShouldShow(newItem))
                return;

            // BinarySearch needs _view ordered by CompareInView; a negative result is the
            // complement of the first larger row's index, where the item is inserted.
            int viewIndex = _view.BinarySearch(newItem, Comparer<object>.Create(this.CompareInView));
            if (viewIndex < 0)
            {
                viewIndex = ~viewIndex;
            }
            OnInsertItem(viewIndex, newItem);
        }

        /// <summary>
        /// The order the binary searches read the view in. Special rows carry the values of one
        /// row of their section, so they are placed by the section's group values instead: header
        /// and shifted rows before the section's data rows, footers after them.
        /// </summary>
        private int CompareInView(object x, object y)
        {
            if (!(x is DataSourceSpecialRow) && !(y is DataSourceSpecialRow))
                return _sortComparer.Compare(x, y);

            int result = GroupComparer.Compare(x, y);
            if (result == 0)
                result = GetRankInSection(x).CompareTo(GetRankInSection(y));
            return result;
        }

        private int GetRankInSection(object row)
        {
            DataSourceSpecialRow special = row as DataSourceSpecialRow;
            if (special == null)
                return 0;
            return special.RowType == Win.DataVisualization.DataSource.DataSourceRowType.SectionFooter ? 1 : -1;
        }

        /// <summary>
        /// The key is recorded even when IndexOfKey does not find it, so a later Refresh can place
        /// it; pinning the same key twice stores it twice. As in Refresh, the index found is used
        /// as a view index, both for the section lookup and for the row.
        /// </summary>
        public void PinRow(object[] key)
        {
            _pinnedKeys.Add(key);
            int sourceIndex = DataSource.IndexOfKey(key);
            if (sourceIndex == -1)
            {
                //the pinned row is not found
                return;
            }
            if (ShouldEmitShiftedRows)
            {
                var sectionData = _sectionMap.GetSection(sourceIndex);
                int insertLocation = InjectSortedShiftedRow(sectionData, _view[sourceIndex]);
                if (UpdateNotifier != null)
                    UpdateNotifier.NotifyInsertItem(insertLocation, _view[insertLocation]);
            }
        }

        public void UnpinRow(object[] key)
        {
            // Keys are compared by value, so an array equal to the pinned one unpins it too.
            if (_pinnedKeys.RemoveAll(k => StructuralComparisons.StructuralEqualityComparer.Equals(k, key)) > 0)
            {
                // Unpinning a row that cannot be found only removes its key.
                int sourceIndex = DataSource.IndexOfKey(key);
                if (sourceIndex == -1)
                {
                    //the pinned row is not found
                    return;
                }
                SectionData section = _sectionMap.GetSection(sourceIndex);


                // viewIndex is the first pinned position, just after the headers.
                int viewIndex = section.SectionStartIndex;
                if(ShouldEmitSectionHeaders)
                    viewIndex+=section.HeaderStates.Length;

                //remove the ShiftedRow for this key
                if (ShouldEmitShiftedRows)
                {
                    // The section's pinned count limits the search to its pinned area.
                    var removeResult = RemoveShiftedRow(viewIndex, _view[sourceIndex], section.PinnedCount, GetGroupNames());

                    if (removeResult != null)
                    {
                        section.SectionEndIndex--;
                        section.PinnedCount--;
                        section.FirstRowDisplacement--;

                        _sectionMap.OffsetSucceedingSections(section, -1, -1);
                        if (UpdateNotifier != null)
                            UpdateNotifier.NotifyRemoveItem(removeResult.Index, removeResult.Item);
                    }
                }
            }
        }

        /// <summary>
        /// Carries the removed shifted row and the index it had, for the removal notification.
        /// </summary>
        class RemovedShiftedRowInfo
        {
            public object Item { get; set; }
            public int Index { get; set; }
        }

        /// <summary>
        /// Searches backward from pinnedStart + pinnedCount - 1 to pinnedStart for the shifted row
        /// whose TargetRow is actualItem, removes the first found and returns it, or null when
        /// none; with pinnedCount 0 the loop does not run.
        /// </summary>
        private RemovedShiftedRowInfo RemoveShiftedRow(int pinnedStart, object actualItem, int pinnedCount, string[] groupNames)
        {
            for (int z = pinnedStart + (pinnedCount - 1); z >= pinnedStart; z--)
            {
                if (_view[z] is DataSourceSpecialRow)
                {
                    DataSourceSpecialRow item = (DataSourceSpecialRow)_view[z];
                    if (item.RowType == Win.DataVisualization.DataSource.DataSourceRowType.ShiftedRow
                        && item.TargetRow == actualItem)
                    {
                        _view.RemoveAt(z);
                        return new RemovedShiftedRowInfo() { Item = item, Index = z };
                    }
                }
            }
            return null;
        }

        private void RemoveOldFromSorted(object oldItem)
        {
            // The binary search can land on any row that ties with oldItem, so the code then
            // searches outward for the row that actually equals it.
            int removeIndex = _view.BinarySearch(oldItem, Comparer<object>.Create(this.CompareInView));
            if (removeIndex >= 0)
            {
                int viewCount = _view.Count;
                for (int z = 0; z < viewCount; z++)
                {
                    // Example: view [a, b1, b2, c] with b1 and b2 tied; the search may land on 1,
                    // and z = 1 checks 0 and then 2, finding b2 at 2. Rows above are checked first
                    // at each distance.
                    int up = removeIndex - z;
                    int down = removeIndex + z;
                    if (up < 0 && down > viewCount - 1)
                        break;

                    if (up >= 0)
                    {
                        if (_view[up] != null && _view[up].Equals(oldItem))
                        {
                            removeIndex = up;
                            break;
                        }
                    }

                    if (down < viewCount)
                    {
                        if (_view[down] != null && _view[down].Equals(oldItem))
                        {
                            removeIndex = down;
                            break;
                        }
                    }
                }

                if (removeIndex < 0 || removeIndex > viewCount - 1)
                    return;

                object removeItem = _view[removeIndex];
                // A null old item is removed only where the search itself landed on a null row.
                if (removeItem == null && oldItem == null)
                {
                    _view.RemoveAt(removeIndex);
                    if (UpdateNotifier != null)
                        UpdateNotifier.NotifyRemoveItem(removeIndex, oldItem);
                    UpdateSectionsOnRemoval(removeIndex, oldItem);

                    return;
                }
                else if (removeItem == null)
                {
                    return;
                }

                // If no row equal to oldItem was found, the row at the landing index differs and
                // nothing is removed.
                if (removeItem.Equals(oldItem))
                {
                    _view.RemoveAt(removeIndex);
                    if (UpdateNotifier != null)
                        UpdateNotifier.NotifyRemoveItem(removeIndex, oldItem);
                    UpdateSectionsOnRemoval(removeIndex, oldItem);

                    return;
                }
            }
            else
            {
                // When the binary search misses, the whole view is scanned from the front.
                for (int z = 0, max = _view.Count; z < max; z++)
                {
                    
                    object item = _view[z];

                    if (item == null && oldItem == null)
                    {
                        _view.RemoveAt(z);
                        return;
                    }
                    else if (item != null)
                    {
                        if (item.Equals(oldItem))
                        {
                            _view.RemoveAt(z);
                            if (UpdateNotifier != null)
                                UpdateNotifier.NotifyRemoveItem(z, oldItem);
                            UpdateSectionsOnRemoval(z, oldItem);

                            return;
                        }
                    }
                }
            }
        }

        private bool ShouldShow(object item)
        {
            if (_filter == null)
                return true;

            return _filter.Invoke(item);
        }


        /// <summary>
        /// Leaves the view as it is when the source is cleared; the next Refresh rebuilds it.
        /// </summary>
        public void NotifyClearItems()
        {
            
        }

        public void NotifyInsertItem(int index, object newItem)
        {
            // The sorted path ignores index and places the item by value.
            if (_sortComparer != null)
            {
                AddNewToSorted(newItem);
            }
            else
            {
                AddNewToUnsorted(index, newItem);
            }
        }

        public void NotifyRemoveItem(int index, object oldItem)
        {
            if (_sortComparer != null)
            {
                RemoveOldFromSorted(oldItem);
            }
            else
            {
                RemoveOldFromUnsorted(index, oldItem);
            }
        }

        /// <summary>
        /// Only the indices of a section's header rows, SectionStartIndex to SectionStartIndex +
        /// HeaderStates.Length - 1, change anything. The dictionary keeps only non-default states:
        /// with an expanded default, collapsing stores false and expanding again removes the entry.
        /// The view is not edited here; DataSource is asked to queue a refresh instead.
        /// </summary>
        public void SetIsRowExpandedAtIndex(int rowIndex, bool state)
        {
            SectionData section = _sectionMap.GetSection(rowIndex);
            if (section == null)
                section = _sectionMap.GetLastSection();

            for( int z =0; z < section.HeaderStates.Length; z++ )
            {
                if( rowIndex == section.SectionStartIndex + z )
                {

                    string key = section.HeaderExpansionKeys[z];
                    if (_expansionStates.ContainsKey(key) && _expansionStates[key] != state)
                    {
                        if(state == IsSectionExpandedDefault)
                            _expansionStates.Remove(key);
                        else
                            _expansionStates[key] = state;
                        DataSource.QueueAutoRefresh();
                    }
                    else if( !_expansionStates.ContainsKey(key) && state != IsSectionExpandedDefault )
                    {
                        _expansionStates.Add(key, state);
                        DataSource.QueueAutoRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Header rows report their level's state; any other row reports true.
        /// </summary>
        public bool GetExpansionStateForRow(int rowIndex)
        {
            SectionData section = _sectionMap.GetSection(rowIndex);
            if (section == null)
                section = _sectionMap.GetLastSection();

            for (int z = 0; z < section.HeaderStates.Length; z++)
            {
                if (rowIndex == section.SectionStartIndex + z)
                {
                    return section.HeaderStates[z];
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the expansion key from "name:value" pairs. One key covers the single header of
        /// Combined mode.
        /// </summary>
        private string CombineSectionKeysAndValues(SectionData section)
        {
            // Joins pairs with no separator between them: names [G1, G2] and values [x, y] give
            // "G1:xG2:y"; a null value becomes empty text.
            string sectionKey = "";
            for( int z=0;z<section.SectionKeyNames.Length;z++ )
            {
                sectionKey += section.SectionKeyNames[z] + ":" + section.SectionKeyValues[z];
            }
            return sectionKey;
        }
        /// <summary>
        /// In Split mode every name and value is followed by ":" and then the level, such as
        /// "G1:x:G2:y:1", so each header level of each distinct value combination keeps its own
        /// state.
        /// </summary>
        private string CombineSectionKeysAndValues(SectionData section, int level)
        {
            if(DataSource.SectionHeaderDisplayMode == Infragistics.Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Combined)
            {
                return CombineSectionKeysAndValues(section);
            }

            string sectionKey = "";
            for (int z = 0; z < section.SectionKeyNames.Length; z++)
            {
                sectionKey += section.SectionKeyNames[z] + ":" + section.SectionKeyValues[z] + ":";
            }
            sectionKey += level;
            return sectionKey;
        }
    }
}
