using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// One page of rows served by a virtual data provider.
    /// </summary>
    public interface IDataSourcePage
    {
        int PageIndex();

        int Count();

        object GetItemAtIndex(int index);

        object GetItemValueAtIndex(int index, string valueName);

        IDataSourceSchema Schema();

        /// <summary>
        /// The groups of the whole sorted data, or null when not grouping.
        /// </summary>
        ISectionInformation[] GetGroupInformation();
    }
}
