using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// The public face of a virtual data source, for one that makes its own provider.
    /// </summary>
    public interface IExternalVirtualDataSource
    {
        IDataSourceVirtualDataProvider ResolveDataProvider();

        void ResetCache();
    }
}
