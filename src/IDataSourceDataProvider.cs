using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// Provides the rows of a data source; the data source hands it the sort and group
    /// descriptions on every refresh.
    /// </summary>
    public interface IDataSourceDataProvider
    {
        SortDescriptionCollection SortDescriptions { get; set; }

        SortDescriptionCollection GroupDescriptions { get; set; }
    }
}
