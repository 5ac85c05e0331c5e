/*
 * Checks where the virtual source puts footers, collapsed sections and header-less rows over the
 * 120 rows, whose Region cycles East, North, West by n % 3, giving 40 rows each. Every source
 * comes from Virtual and is read right after its refresh.
 */
using System;
using System.Collections.Generic;

using Infragistics.Controls.DataSource;
using Infragistics.Win.DataVisualization.DataSource;
using Xunit;

using static DataSource.Tests.TestData;

namespace DataSource.Tests
{
    /// <summary>
    /// Footers, collapse, ungrouped and header-less layouts of the virtual data source over the
    /// stand-in provider: 120 rows, page size 50, grouped by Region unless said.
    /// </summary>
    public class VirtualDataSourceLayoutTests
    {
        [Fact]
        public void FooterRowsStandAtEachSectionsEnd()
        {
            VirtualDataSource source = Virtual(true, "Region");
            for (int pass = 0; pass < 2; pass++)
            {
                // East takes indexes 0 to 41: header, 40 rows, footer. North's header is therefore
                // at 42.
                Assert.Equal(DataSourceRowType.SectionFooter, source.GetRowType(41));
                Assert.Equal("East", source.GetItemPropertyAtIndex(41, "Region"));
                Assert.Equal(DataSourceRowType.SectionHeader, source.GetRowType(42));
                Assert.Equal(DataSourceRowType.Normal, source.GetRowType(43));
                // The second pass repeats the checks with no cached pages allowed.
                source.MaxCachedPages = 0;
            }

            source = Virtual(true, "Region");
            source.ShouldEmitSectionHeaders = false;
            source.FlushAutoRefresh();
            Assert.Equal("Row 0", source.GetItemPropertyAtIndex(0, "Name"));
            Assert.Equal(DataSourceRowType.SectionFooter, source.GetRowType(40));

            source = Virtual(true, "Region", "Half");
            // With Half added, 0 and 1 are East's and A's headers, and East's 20 rows below 60
            // fill 2 to 21.
            Assert.Equal(new[] { 0, 1, 22 }, source.GetStickyRows(5, 10));
        }

        [Fact]
        public void CollapsingDropsTheFooterAndCollapsingTwiceChangesNothing()
        {
            VirtualDataSource source = Virtual(true, "Region");
            source.SetIsRowExpandedAtIndex(0, false);
            source.FlushAutoRefresh();
            source.SetIsRowExpandedAtIndex(0, false);
            source.FlushAutoRefresh();
            // 126 rows, less East's 40 rows and its footer, gives 85; North's header moves to 1.
            Assert.Equal(85, source.ActualCount);
            Assert.Equal(DataSourceRowType.SectionHeader, source.GetRowType(1));
            Assert.Equal("North", source.GetItemPropertyAtIndex(1, "Region"));
            Assert.Equal("Row 1", source.GetItemPropertyAtIndex(2, "Name"));
        }

        [Fact]
        public void UngroupedOrWithoutProviderNothingThrows()
        {
            VirtualDataSource source = Virtual(false);
            // An ungrouped row has no section, so it stays expanded.
            Assert.True(source.GetIsRowExpandedAtIndex(5));
            source.SetIsRowExpandedAtIndex(5, false);
            Assert.True(source.GetIsRowExpandedAtIndex(5));

            source.DataProvider = null;
            source.FlushAutoRefresh();
            Assert.Null(source.GetItemAtIndex(5));
        }

        [Fact]
        public void UnrealizedCountCountsThePartialLastPage()
        {
            VirtualDataSource source = Virtual(false);
            source.LastVisibleIndexRequested = 119;
            // Pages 0–49, 50–99 and the 20-row page 100–119 are all requested, leaving nothing
            // unrealized.
            Assert.Equal(0, source.GetUnrealizedCount());
        }
    }
}
