/*
 * Adapts a plain IList to indexed access for the rearranged view of a local data source.
 */
using System;
using System.Collections;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// Reads a caller's list by index; no list reads as empty.
    /// </summary>
    internal class LocalDataSourceList : Infragistics.Win.DataVisualization.DataSource.IDataSourceSupportsIndexedAccess
    {
        public IList List { get; set; }

        public int ActualCount
        {
            get
            {
                if (this.List == null)
                {
                    return 0;
                }
                return this.List.Count;
            }
        }

        public object GetItemAtIndex(int index)
        {
            // With no list set, ActualCount is 0, so a caller that keeps the index below it never
            // reads here.
            return this.List[index];
        }
    }
}
