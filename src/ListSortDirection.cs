/*
 * The order in which a sort description arranges its property's values.
 */
using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }
}
