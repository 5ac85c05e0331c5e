using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// One group of the sorted data: its first and last row indices, both included, and its key.
    /// </summary>
    public interface ISectionInformation
    {
        int StartIndex { get; }

        int EndIndex { get; }

        string[] GroupKeyProperties { get; }

        object[] GroupKeyValues { get; }
    }
}
