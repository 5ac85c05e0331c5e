using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// The public face of a data source, asked what its implementation supports.
    /// </summary>
    public interface IExternalDataSource
    {
        bool IsSortingSupportedOverride { get; }

        bool IsFilteringSupportedOverride { get; }

        bool IsGroupingSupportedOverride { get; }
    }
}
