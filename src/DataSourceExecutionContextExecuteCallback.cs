/*
 * Takes no arguments; BaseDataSource hands FlushAutoRefresh to Execute as one.
 */
using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    public delegate void DataSourceExecutionContextExecuteCallback();
}
