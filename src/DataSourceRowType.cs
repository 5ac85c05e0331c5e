using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// Whether a row holds data or is one of the rows a data source adds around it.
    /// </summary>
    public enum DataSourceRowType
    {
        Normal,
        SectionHeader,
        SectionFooter,
        ShiftedRow
    }
}
