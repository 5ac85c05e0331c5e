using System;
using System.Collections.Generic;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// The sections of a view, in view order, with look-ups by view index and by real index.
    /// </summary>
    internal class SectionMap
    {
        private List<SectionData> _sections = new List<SectionData>();
        private SectionDataStartIndexComparer _startIndexComparer = new SectionDataStartIndexComparer();
        private int _firstRowDisplacement;

        public List<SectionData> Sections
        {
            get { return _sections; }
        }

        public bool HasSections
        {
            get { return _sections.Count > 0; }
        }

        /// <summary>
        /// The number of view rows that the sections span.
        /// </summary>
        public int FullCount
        {
            get
            {
                if (_sections.Count == 0)
                {
                    return 0;
                }
                return _sections[_sections.Count - 1].SectionEndIndex + 1;
            }
        }

        /// <summary>
        /// Returns the section that holds the view index, or null.
        /// </summary>
        public SectionData GetSection(int viewIndex)
        {
            SectionData probe = new SectionData();
            probe.SectionStartIndex = viewIndex;

            int position = _sections.BinarySearch(probe, _startIndexComparer);
            if (position < 0)
            {
                position = ~position - 1;
            }
            if (position < 0)
            {
                return null;
            }

            SectionData section = _sections[position];
            if (viewIndex > section.SectionEndIndex)
            {
                return null;
            }
            return section;
        }

        /// <summary>
        /// Returns the section whose data rows hold the real index, counting the data rows of every
        /// section, hidden ones included; null past the last one.
        /// </summary>
        public SectionData GetSectionFromRealIndex(int realIndex)
        {
            int rowsBefore = 0;
            for (int i = 0; i < _sections.Count; i++)
            {
                rowsBefore += _sections[i].RowCount;
                if (realIndex < rowsBefore)
                {
                    return _sections[i];
                }
            }
            return null;
        }

        public SectionData GetFirstSection()
        {
            if (_sections.Count == 0)
            {
                return null;
            }
            return _sections[0];
        }

        public SectionData GetLastSection()
        {
            if (_sections.Count == 0)
            {
                return null;
            }
            return _sections[_sections.Count - 1];
        }

        public void Clear()
        {
            _sections.Clear();
            _firstRowDisplacement = 0;
        }

        public void InsertSection(int index, SectionData section)
        {
            _sections.Insert(index, section);
        }

        public void RemoveSection(int index)
        {
            _sections.RemoveAt(index);
        }

        /// <summary>
        /// Moves every section after the given one by offset, and its first-row displacement by
        /// displacementOffset.
        /// </summary>
        public void OffsetSucceedingSections(SectionData section, int offset, int displacementOffset)
        {
            this.OffsetSections(section.SectionIndex + 1, offset, displacementOffset);
        }

        /// <summary>
        /// Moves the sections after a newly inserted one, and numbers them anew.
        /// </summary>
        public void OffsetSucceedingSectionsFromNewSection(SectionData section, int offset, int displacementOffset)
        {
            this.OffsetSections(section.SectionIndex + 1, offset, displacementOffset);
        }

        /// <summary>
        /// Moves the sections that followed a removed one, and numbers them anew.
        /// </summary>
        public void OffsetSucceedingFromRemovedSection(SectionData section, int offset, int displacementOffset)
        {
            this.OffsetSections(section.SectionIndex, offset, displacementOffset);
        }

        private void OffsetSections(int firstPosition, int offset, int displacementOffset)
        {
            for (int i = firstPosition; i < _sections.Count; i++)
            {
                SectionData section = _sections[i];
                section.SectionIndex = i;
                section.SectionStartIndex += offset;
                section.SectionEndIndex += offset;
                section.FirstRowDisplacement += displacementOffset;
            }
        }

        /// <summary>
        /// Appends a section that starts at the view index, with its key values read from the
        /// representative item through the data source.
        /// </summary>
        public void StartSection(int viewIndex, Infragistics.Win.DataVisualization.DataSource.IDataSource dataSource, object representative, string[] keyNames, Infragistics.Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode mode, bool expandedDefault)
        {
            SectionData section = new SectionData();
            section.SectionIndex = _sections.Count;
            section.SectionStartIndex = viewIndex;
            section.SectionEndIndex = viewIndex;
            section.FirstRowDisplacement = _firstRowDisplacement;
            section.SectionKeyNames = keyNames;
            section.SectionKeyValues = new object[keyNames.Length];
            for (int i = 0; i < keyNames.Length; i++)
            {
                section.SectionKeyValues[i] = dataSource.GetItemProperty(representative, keyNames[i]);
            }
            section.InitializeExpandedStates(mode, expandedDefault);

            _sections.Add(section);
        }

        /// <summary>
        /// Ends the last section at the view index.
        /// </summary>
        public void EndSection(int viewIndex)
        {
            this.GetLastSection().SectionEndIndex = viewIndex;
        }

        /// <summary>
        /// Counts one more row before the data rows: the last section's displacement and the one
        /// that the next section starts with both grow by one.
        /// </summary>
        public void IncrementFirstRowDisplacement()
        {
            _firstRowDisplacement++;
            SectionData last = this.GetLastSection();
            if (last != null)
            {
                last.FirstRowDisplacement++;
            }
        }
    }
}
