using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// A source of items read by index.
    /// </summary>
    public interface IDataSourceSupportsIndexedAccess
    {
        int ActualCount { get; }

        object GetItemAtIndex(int index);
    }
}
