using System;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// Takes the view pages that the prediction engine wants loaded, and those it no longer wants.
    /// </summary>
    internal interface IPageCandidatesSink
    {
        bool AddCandidate(int pageIndex, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority priority);

        void RemoveCandidate(int pageIndex);

        int[] TransformPage(int viewPageIndex);
    }
}
