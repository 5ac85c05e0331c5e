/*
 * Turns the requested visible index range into view pages and hands the sink only the difference
 * from the previous set. Changing the execution context, visible indices or full count enqueues an
 * update, while setting the sink, page size or section map does not. Updates run on the execution
 * context when one is set, and two flags fold requests made during an update into another pass of
 * the same loop.
 */
using System;
using System.Collections.Generic;

namespace Infragistics.Controls.DataSource.Implementation
{
    /// <summary>
    /// Decides which view pages should be loaded: those that cover the visible range, at high
    /// priority, and the page after it, at normal priority. Each update tells the sink of the
    /// pages newly wanted and of those no longer wanted.
    /// </summary>
    internal class PagePredictionEngine
    {
        /// <summary>
        /// The pages sent to the sink by the last update, each with the priority it was added at.
        /// </summary>
        private Dictionary<int, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority> _wantedPages = new Dictionary<int, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority>();
        private bool _updatePending;
        private bool _updating;

        private Infragistics.Win.DataVisualization.DataSource.IDataSourceExecutionContext _executionContext;
        /// <summary>
        /// -1 means no index requested; UpdateCandidates reads it as 0.
        /// </summary>
        private int _firstVisibleIndexRequested = -1;
        private int _lastVisibleIndexRequested = -1;
        private int _fullCount;

        public IPageCandidatesSink PageCandidatesSink { get; set; }

        public int PageSize { get; set; }

        public SectionMap SectionMap { get; set; }

        public Infragistics.Win.DataVisualization.DataSource.IDataSourceExecutionContext ExecutionContext
        {
            get { return _executionContext; }
            set
            {
                if (_executionContext != value)
                {
                    _executionContext = value;
                    this.EnqueueUpdate();
                }
            }
        }

        public int FirstVisibleIndexRequested
        {
            get { return _firstVisibleIndexRequested; }
            set
            {
                if (_firstVisibleIndexRequested != value)
                {
                    _firstVisibleIndexRequested = value;
                    this.EnqueueUpdate();
                }
            }
        }

        public int LastVisibleIndexRequested
        {
            get { return _lastVisibleIndexRequested; }
            set
            {
                if (_lastVisibleIndexRequested != value)
                {
                    _lastVisibleIndexRequested = value;
                    this.EnqueueUpdate();
                }
            }
        }

        public int FullCount
        {
            get { return _fullCount; }
            set
            {
                if (_fullCount != value)
                {
                    _fullCount = value;
                    this.EnqueueUpdate();
                }
            }
        }

        /// <summary>
        /// Runs an update through the execution context when there is one, else at once. Only one
        /// update is pending at a time, and one asked for while another runs follows it.
        /// </summary>
        public void EnqueueUpdate()
        {
            // A request while one is pending is dropped, because the pending pass reads the newest
            // property values when it runs.
            if (_updatePending)
            {
                return;
            }
            _updatePending = true;

            if (this.ExecutionContext != null)
            {
                this.ExecutionContext.Execute(this.Update);
            }
            else
            {
                this.Update();
            }
        }

        private void Update()
        {
            // When the sink or a property setter calls back into EnqueueUpdate during a pass with
            // no execution context, this call returns at once and the loop below runs the new
            // request instead of recursing.
            if (_updating)
            {
                return;
            }
            _updating = true;
            while (_updatePending)
            {
                _updatePending = false;
                this.UpdateCandidates();
            }
            _updating = false;
        }

        private void UpdateCandidates()
        {
            // With no sink or no positive page size nothing is computed, and the recorded wanted
            // pages stay as they were.
            if (this.PageCandidatesSink == null || this.PageSize <= 0)
            {
                return;
            }

            int first = Math.Max(this.FirstVisibleIndexRequested, 0);
            int last = Math.Max(this.LastVisibleIndexRequested, first);
            // Example: PageSize 50, first 120 and last 180 give pages 2 and 3 at High; with
            // FullCount 1000, page 4 starts at 200, which is below 1000, so it is added at Normal.
            int firstPage = first / this.PageSize;
            int lastPage = last / this.PageSize;

            Dictionary<int, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority> wanted = new Dictionary<int, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority>();
            for (int page = firstPage; page <= lastPage; page++)
            {
                wanted[page] = Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority.High;
            }
            // The page after the visible ones is wanted only if its first index lies below
            // FullCount.
            if ((lastPage + 1) * this.PageSize < this.FullCount)
            {
                wanted[lastPage + 1] = Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority.Normal;
            }

            Dictionary<int, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority> previous = _wantedPages;
            _wantedPages = wanted;
            // Removals go out before additions. A page wanted both before and after is not sent
            // again even if its priority changed: going from pages 1 and 2 at High with 3 at
            // Normal to 2 and 3 at High with 4 at Normal removes page 1 and adds page 4 only.
            foreach (int page in previous.Keys)
            {
                if (!wanted.ContainsKey(page))
                {
                    this.PageCandidatesSink.RemoveCandidate(page);
                }
            }
            foreach (KeyValuePair<int, Infragistics.Win.DataVisualization.DataSource.DataSourcePageRequestPriority> page in wanted)
            {
                if (!previous.ContainsKey(page.Key))
                {
                    this.PageCandidatesSink.AddCandidate(page.Key, page.Value);
                }
            }
        }
    }
}
