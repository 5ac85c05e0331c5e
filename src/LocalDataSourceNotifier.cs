using System;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// Hears each change that a local data source's view makes to its rows: it keeps the data
    /// source's ActualCount equal to the view's count, and passes the change on to the data
    /// source's update notifier when one is set.
    /// </summary>
    internal class LocalDataSourceNotifier : Infragistics.Win.DataVisualization.DataSource.ISupportsDataChangeNotifications
    {
        private Infragistics.Controls.DataSource.LocalDataSource _dataSource;
        private RearrangedListView _view;

        public LocalDataSourceNotifier(Infragistics.Controls.DataSource.LocalDataSource dataSource, RearrangedListView view)
        {
            _dataSource = dataSource;
            _view = view;
        }

        public void NotifySetItem(int index, object oldItem, object newItem)
        {
            _dataSource.ActualCount = _view.View.Count;
            if (_dataSource.UpdateNotifier != null)
            {
                _dataSource.UpdateNotifier.NotifySetItem(index, oldItem, newItem);
            }
        }

        public void NotifyClearItems()
        {
            _dataSource.ActualCount = _view.View.Count;
            if (_dataSource.UpdateNotifier != null)
            {
                _dataSource.UpdateNotifier.NotifyClearItems();
            }
        }

        public void NotifyInsertItem(int index, object newItem)
        {
            _dataSource.ActualCount = _view.View.Count;
            if (_dataSource.UpdateNotifier != null)
            {
                _dataSource.UpdateNotifier.NotifyInsertItem(index, newItem);
            }
        }

        public void NotifyRemoveItem(int index, object oldItem)
        {
            _dataSource.ActualCount = _view.View.Count;
            if (_dataSource.UpdateNotifier != null)
            {
                _dataSource.UpdateNotifier.NotifyRemoveItem(index, oldItem);
            }
        }
    }
}
