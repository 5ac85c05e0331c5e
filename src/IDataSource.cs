using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// What a view over the rows asks of the data source that owns it.
    /// </summary>
    public interface IDataSource
    {
        bool IsSectionCollapsable { get; }

        bool IsSectionExpandedDefault { get; }

        DataSourceSectionHeaderDisplayMode SectionHeaderDisplayMode { get; }

        int IndexOfKey(object[] key);

        object GetItemAtIndex(int index);

        object GetItemProperty(object item, string propertyName);

        DataSourceRowType GetRowType(int row);

        void QueueAutoRefresh();
    }
}
