using System;
using System.Collections.Generic;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// Orders items by a list of properties read through a data source, each in its own direction.
    /// Nulls come first. A property marked not comparable only tells equal values from unequal
    /// ones.
    /// </summary>
    internal class DataSourcePropertiesComparer : IComparer<object>
    {
        private string[] _propertyNames;
        private Infragistics.Win.DataVisualization.DataSource.ListSortDirection[] _directions;
        private bool[] _comparables;
        private Infragistics.Win.DataVisualization.DataSource.IDataSource _dataSource;

        public DataSourcePropertiesComparer(string[] propertyNames, Infragistics.Win.DataVisualization.DataSource.ListSortDirection[] directions, bool[] comparables, Infragistics.Win.DataVisualization.DataSource.IDataSource dataSource)
        {
            _propertyNames = propertyNames;
            _directions = directions;
            _comparables = comparables;
            _dataSource = dataSource;
        }

        public int Compare(object x, object y)
        {
            for (int i = 0; i < _propertyNames.Length; i++)
            {
                int result = this.CompareValues(i, _dataSource.GetItemProperty(x, _propertyNames[i]), _dataSource.GetItemProperty(y, _propertyNames[i]));
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// Compares the item's values of the properties with the key's values, in order.
        /// </summary>
        public int CompareToKey(object item, object[] key)
        {
            for (int i = 0; i < _propertyNames.Length; i++)
            {
                int result = this.CompareValues(i, _dataSource.GetItemProperty(item, _propertyNames[i]), key[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        private int CompareValues(int propertyIndex, object x, object y)
        {
            int result;
            if (_comparables != null && !_comparables[propertyIndex])
            {
                result = object.Equals(x, y) ? 0 : 1;
            }
            else
            {
                result = Comparer<object>.Default.Compare(x, y);
            }

            if (_directions[propertyIndex] == Infragistics.Win.DataVisualization.DataSource.ListSortDirection.Descending)
            {
                result = -result;
            }
            return result;
        }
    }
}
