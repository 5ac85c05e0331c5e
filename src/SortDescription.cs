using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// A property to sort or group by, and its direction.
    /// </summary>
    public class SortDescription
    {
        public string PropertyName { get; set; }

        public ListSortDirection Direction { get; set; }
    }
}
