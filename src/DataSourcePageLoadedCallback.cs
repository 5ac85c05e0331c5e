/*
 * Receives a loaded page, the current full count and the actual page size.
 */
using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    public delegate void DataSourcePageLoadedCallback(IDataSourcePage page, int currentFullCount, int actualPageSize);
}
