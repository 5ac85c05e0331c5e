/*
 * Orders two section records by the view index at which each starts, earlier start first, with
 * equal starts comparing equal.
 */
using System;
using System.Collections.Generic;

namespace Infragistics.Controls.DataSource.Implementation
{
    internal class SectionDataStartIndexComparer : IComparer<SectionData>
    {
        #region IComparer<SectionData> Members

        public int Compare(SectionData x, SectionData y)
        {
            return x.SectionStartIndex.CompareTo(y.SectionStartIndex);
        }

        #endregion
    }
}
