using System;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// Returns true for an item that the view should show.
    /// </summary>
    public delegate bool RearrangedListViewFilter(object item);
}
