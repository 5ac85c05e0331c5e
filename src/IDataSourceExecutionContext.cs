using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// Handed in by the caller: runs a callback on the caller's thread, now or later.
    /// </summary>
    public interface IDataSourceExecutionContext
    {
        void Execute(DataSourceExecutionContextExecuteCallback callback);
    }
}
