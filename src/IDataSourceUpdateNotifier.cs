using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// Handed in by the control that shows the rows, so that it hears of every change to them.
    /// </summary>
    public interface IDataSourceUpdateNotifier : ISupportsDataChangeNotifications
    {
        /// <summary>
        /// The rows from startIndex to endIndex, both included, now hold their real values.
        /// </summary>
        void RangeActualized(int startIndex, int endIndex);
    }
}
