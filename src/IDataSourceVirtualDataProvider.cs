using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// Serves rows a page at a time: each requested page is handed back through PageLoaded.
    /// </summary>
    public interface IDataSourceVirtualDataProvider : IDataSourceDataProvider
    {
        int PageSizeRequested { get; set; }

        DataSourcePageLoadedCallback PageLoaded { get; set; }

        void AddPageRequest(int pageIndex, DataSourcePageRequestPriority priority);

        void RemovePageRequest(int pageIndex);

        int ActualCount { get; }

        bool IsItemIndexLookupSupported { get; }

        int IndexOfItem(object item);

        bool IsKeyIndexLookupSupported { get; }

        int IndexOfKey(object[] key);
    }
}
