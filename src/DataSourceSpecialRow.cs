using System;
using System.Collections.Generic;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// A row that a data source adds around the data: a section header or footer, or a shifted
    /// row standing for a pinned data row.
    /// </summary>
    internal class DataSourceSpecialRow
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        private Dictionary<string, object> _sectionValues = new Dictionary<string, object>();

        public Infragistics.Win.DataVisualization.DataSource.DataSourceRowType RowType { get; set; }

        /// <summary>
        /// The group level of a header or footer, zero for the outermost.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// The data row that a shifted row stands for.
        /// </summary>
        public object TargetRow { get; set; }

        public void SetValue(string name, object value)
        {
            _values[name] = value;
        }

        public void SetSectionValue(string name, object value)
        {
            _sectionValues[name] = value;
        }

        /// <summary>
        /// The value stored under the name by SetValue, else the one stored by SetSectionValue,
        /// else null.
        /// </summary>
        public object GetValue(string name)
        {
            object value;
            if (_values.TryGetValue(name, out value))
            {
                return value;
            }
            if (_sectionValues.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }
    }
}
