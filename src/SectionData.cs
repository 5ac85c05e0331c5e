using System;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// One section of a view: the view indices it spans, its group key, and the expansion state
    /// of each of its header rows.
    /// </summary>
    internal class SectionData
    {
        /// <summary>
        /// The section's position in its map.
        /// </summary>
        public int SectionIndex { get; set; }

        /// <summary>
        /// The first view index of the section, included.
        /// </summary>
        public int SectionStartIndex { get; set; }

        /// <summary>
        /// The last view index of the section, included.
        /// </summary>
        public int SectionEndIndex { get; set; }

        public string[] SectionKeyNames { get; set; }

        public object[] SectionKeyValues { get; set; }

        public bool[] HeaderStates { get; set; }

        public string[] HeaderExpansionKeys { get; set; }

        /// <summary>
        /// The number of shifted rows that stand after the section's headers.
        /// </summary>
        public int PinnedCount { get; set; }

        /// <summary>
        /// The view index less the real index of the section's data rows.
        /// </summary>
        public int FirstRowDisplacement { get; set; }

        /// <summary>
        /// The number of data rows in the section.
        /// </summary>
        public int RowCount { get; set; }

        /// <summary>
        /// A section is visible while every one of its header rows is expanded.
        /// </summary>
        public bool IsSectionVisible
        {
            get
            {
                for (int i = 0; i < this.HeaderStates.Length; i++)
                {
                    if (!this.HeaderStates[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Gives the section one header state in Combined mode and one per key name in Split mode,
        /// each set to expandedDefault.
        /// </summary>
        public void InitializeExpandedStates(Infragistics.Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode mode, bool expandedDefault)
        {
            int count = 1;
            if (mode == Infragistics.Win.DataVisualization.DataSource.DataSourceSectionHeaderDisplayMode.Split)
            {
                count = this.SectionKeyNames.Length;
            }

            this.HeaderStates = new bool[count];
            this.HeaderExpansionKeys = new string[count];
            for (int i = 0; i < count; i++)
            {
                this.HeaderStates[i] = expandedDefault;
            }
        }
    }
}
