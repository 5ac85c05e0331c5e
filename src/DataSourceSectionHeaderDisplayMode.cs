using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// Combined gives a section one header row for all its group values; Split gives it one header
    /// row per group level.
    /// </summary>
    public enum DataSourceSectionHeaderDisplayMode
    {
        Combined,
        Split
    }
}
