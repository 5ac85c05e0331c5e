/*
 * The two priority levels for a page request: Normal and High.
 */
using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    public enum DataSourcePageRequestPriority
    {
        Normal,
        High
    }
}
