using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// Receives notice of changes made to a list of rows.
    /// </summary>
    public interface ISupportsDataChangeNotifications
    {
        void NotifySetItem(int index, object oldItem, object newItem);

        void NotifyClearItems();

        void NotifyInsertItem(int index, object newItem);

        void NotifyRemoveItem(int index, object oldItem);
    }
}
