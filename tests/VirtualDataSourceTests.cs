/*
 * Exercises the virtual source over 120 rows in pages of 50, mostly built through Virtual, and
 * checks counts, items, placeholders and row types at chosen indexes. The visible range 0 to 9
 * loads page 0 and the next page, rows 50 to 99. Rows from 100 stay placeholders until the range
 * reaches them.
 */
using System;
using System.Collections.Generic;

using DataSource.Stubs;
using Infragistics.Controls.DataSource;
using Infragistics.Win.DataVisualization.DataSource;
using Xunit;

using static DataSource.Tests.TestData;

namespace DataSource.Tests
{
    /// <summary>
    /// The jobs of the public virtual data source over the stand-in provider, done as a caller
    /// does them: 120 rows, page size 50, visible range 0 to 9.
    /// </summary>
    public class VirtualDataSourceTests
    {
        [Fact]
        public void PagesInTheVisibleRangeAndTheNextPage()
        {
            VirtualDataSource source = Virtual(false);
            Assert.Equal(120, source.ActualCount);
            Assert.Equal(5, ((Row)source.GetItemAtIndex(5)).ID);
            Assert.Equal("Row 5", source.GetItemPropertyAtIndex(5, "Name"));
            Assert.False(source.IsPlaceholderItem(60));
            // Row 60 is on page 1, loaded as the next page; row 110 is on page 2.
            Assert.True(source.IsPlaceholderItem(110));

            source.FirstVisibleIndexRequested = 100;
            source.LastVisibleIndexRequested = 119;
            Assert.Equal("Row 110", source.GetItemPropertyAtIndex(110, "Name"));
        }

        [Fact]
        public void RunsRefreshesAndPagesThroughTheExecutionContext()
        {
            QueuedContext context = new QueuedContext();
            VirtualDataSource source = new VirtualDataSource();
            source.ExecutionContext = context;
            source.DataProvider = new InMemoryVirtualDataProvider(Rows(), typeof(Row), new string[] { "ID" });
            source.GroupDescriptions.Add(By("Region"));
            // Nothing refreshes until the queued callbacks run, and no flush is called. There are
            // 0 rows before RunAll, then 120 rows plus 3 Region headers.
            Assert.Equal(0, source.ActualCount);

            context.RunAll();
            Assert.Equal(123, source.ActualCount);
            Assert.Equal("Row 0", source.GetItemPropertyAtIndex(1, "Name"));
        }

        [Fact]
        public void KeepsAtMostMaxCachedPages()
        {
            VirtualDataSource source = Virtual(false);
            source.MaxCachedPages = 1;
            source.FirstVisibleIndexRequested = 100;
            source.LastVisibleIndexRequested = 119;
            // With one page kept, loading rows 100–119 drops page 0, so rows 0 to 99 count as
            // unrealized.
            Assert.True(source.IsPlaceholderItem(5));
            Assert.Null(source.GetItemAtIndex(5));
            Assert.Equal(100, source.GetUnrealizedCount());
        }

        [Fact]
        public void LaysGroupSectionsOverThePages()
        {
            VirtualDataSource source = Virtual(false, "Region");
            Assert.Equal(123, source.ActualCount);
            Assert.Equal(DataSourceRowType.SectionHeader, source.GetRowType(0));
            Assert.Equal("East", source.GetItemPropertyAtIndex(0, "Region"));
            Assert.Equal("Row 0", source.GetItemPropertyAtIndex(1, "Name"));
            // East's header and 40 rows fill 0 to 40, so North's header is at 41.
            Assert.Equal("North", source.GetItemPropertyAtIndex(41, "Region"));
            Assert.Equal(DataSourceRowType.SectionHeader, source.GetRowType(41));
            Assert.Equal("Row 1", source.GetItemPropertyAtIndex(42, "Name"));
            Assert.False(source.IsPlaceholderItem(0));
            // West's header is at 82, so index 120 is West's 38th row, row 113, on unloaded page
            // 2.
            Assert.True(source.IsPlaceholderItem(120));

            // Footers add three rows: 123 + 3.
            Assert.Equal(126, Virtual(true, "Region").ActualCount);

            source = Virtual(false, "Region", "Half");
            // Each Region splits into A and B, and each of the six subsections carries a Region
            // and a Half header: 120 + 12. East's 20 A rows end at 21, so 22 repeats the Region
            // header.
            Assert.Equal(132, source.ActualCount);
            Assert.Equal(new[] { 0, 1 }, new[] { source.GetRowLevel(22), source.GetRowLevel(23) });
            Assert.Equal("B", source.GetItemPropertyAtIndex(23, "Half"));
            Assert.Equal("Row 60", source.GetItemPropertyAtIndex(24, "Name"));
        }

        [Fact]
        public void CollapsesAndExpandsASectionKeepingThePages()
        {
            VirtualDataSource source = Virtual(false, "Region");
            source.SetIsRowExpandedAtIndex(0, false);
            source.FlushAutoRefresh();
            // Collapsing East hides its 40 rows: 123 − 40.
            Assert.Equal(83, source.ActualCount);
            Assert.False(source.GetIsRowExpandedAtIndex(0));
            Assert.Equal("North", source.GetItemPropertyAtIndex(1, "Region"));
            Assert.Equal("Row 1", source.GetItemPropertyAtIndex(2, "Name"));

            source.SetIsRowExpandedAtIndex(0, true);
            source.FlushAutoRefresh();
            Assert.Equal(123, source.ActualCount);
            // Row 5 needs no reload after expanding, because its page was kept.
            Assert.False(source.IsPlaceholderItem(5));
        }

        [Fact]
        public void KeepsHeadersSticky()
        {
            VirtualDataSource source = Virtual(false, "Region");
            // Rows 5 to 10 lie in East, so only its header at 0 is sticky.
            Assert.Equal(new[] { 0 }, source.GetStickyRows(5, 10));
            Assert.True(source.GetStickyRowPriority(0) > source.GetStickyRowPriority(5));
            Assert.True(source.IsExclusivelySticky(0));
            Assert.False(source.IsExclusivelySticky(5));
        }

        [Fact]
        public void FindsRowsInTheCacheOrThroughTheProvider()
        {
            VirtualDataSource source = Virtual(false);
            // Ungrouped, key 5 sits at index 5.
            Assert.Equal(5, source.IndexOfKey(new object[] { 5 }));
            Assert.Equal(5, source.IndexOfItem(source.GetItemAtIndex(5)));
            // Row 110 is still a placeholder, yet IndexOfKey finds it through the provider.
            Assert.True(source.IsPlaceholderItem(110));
            Assert.Equal(110, source.IndexOfKey(new object[] { 110 }));
        }

        [Fact]
        public void AnnouncesRefreshesAndPagesAndFollowsChanges()
        {
            VirtualDataSource source = Virtual(false, "Region");
            RecordingNotifier notifier = new RecordingNotifier();
            source.UpdateNotifier = notifier;
            source.Refresh();
            // A refresh announces a clear and then two actualized index ranges.
            Assert.Equal(new[] { "clear", "range 0-51", "range 52-102" }, notifier.Calls);

            source.NotifySetItem(5, source.GetItemAtIndex(5), null);
            // Setting row 5 to null makes it a placeholder.
            Assert.True(source.IsPlaceholderItem(5));

            notifier.Calls.Clear();
            source.NotifyInsertItem(3, new Row());
            source.FlushAutoRefresh();
            // After an insert and a flush, the source announces a full clear first.
            Assert.Equal("clear", notifier.Calls[0]);
        }

        [Fact]
        public void PinsAndUnpinsByKey()
        {
            VirtualDataSource source = Virtual(false);
            source.PinRow(new object[] { 5 });
            // Without grouping, pinned key 5 is row 5, and its neighbour at 6 stays unpinned.
            Assert.True(source.IsRowPinned(5));
            Assert.False(source.IsRowPinned(6));
            source.UnpinRow(new object[] { 5 });
            Assert.False(source.IsRowPinned(5));
        }

        [Fact]
        public void ReportsWhatTheProviderSupports()
        {
            VirtualDataSource source = new VirtualDataSource();
            Assert.True(source.IsSortingSupported);
            Assert.True(source.IsGroupingSupported);
            // A fresh source with no provider reports sorting and grouping, but not filtering.
            Assert.False(source.IsFilteringSupported);
        }
    }
}
