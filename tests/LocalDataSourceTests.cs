/*
 * Each test drives a LocalDataSource through the TestData helpers and checks its view as one
 * string of rows. In that string, H(...) is a section header, F(...) a section footer and S(...) a
 * pinned row shown ahead of the data. Sort, filter, expansion and footer changes are checked after
 * FlushAutoRefresh.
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
    /// The jobs of a local data source, done as a caller does them.
    /// </summary>
    public class LocalDataSourceTests
    {
        [Fact]
        public void SortsBySortDescriptions()
        {
            LocalDataSource source = new LocalDataSource();
            source.ItemsSource = People();
            source.SortDescriptions.Add(By("Age"));
            // The new sort is expected in the view only after the flush.
            source.FlushAutoRefresh();
            Assert.Equal("Fay Bob Eve Ann Dee Cid", Show(source));

            source.SortDescriptions.Clear();
            source.SortDescriptions.Add(By("Age", ListSortDirection.Descending));
            source.FlushAutoRefresh();
            Assert.Equal("Cid Dee Ann Eve Bob Fay", Show(source));
        }

        [Fact]
        public void FiltersInListOrder()
        {
            LocalDataSource source = new LocalDataSource();
            source.ItemsSource = People();
            source.Filter = item => ((Person)item).Age >= 30;
            source.FlushAutoRefresh();
            // Rows with Age of at least 30 keep their list order.
            Assert.Equal("Ann Cid Dee", Show(source));
        }

        [Fact]
        public void GroupsWithHeadersAndFooters()
        {
            LocalDataSource source = Local(People(), false, "Region");
            // Headers come in ascending key order, each followed by its rows. The count of 9 is 6
            // rows plus 3 headers. Row 0 is a header, and it answers the Region of its section.
            Assert.Equal("H(East) Ann Cid Fay H(North) Eve H(West) Bob Dee", Show(source));
            Assert.Equal(9, source.ActualCount);
            Assert.Equal(DataSourceRowType.SectionHeader, source.GetRowType(0));
            Assert.Equal("East", source.GetItemPropertyAtIndex(0, "Region"));

            source.ShouldEmitSectionFooters = true;
            source.FlushAutoRefresh();
            Assert.Equal("H(East) Ann Cid Fay F(East) H(North) Eve F(North) H(West) Bob Dee F(West)", Show(source));

            source = Local(People(), false, "Region", "Team");
            // With two keys, each section shows one header per key, at levels 0 and 1.
            Assert.Equal("H(East) H(Blue) Fay H(East) H(Red) Ann Cid H(North) H(Blue) Eve H(West) H(Blue) Bob H(West) H(Red) Dee", Show(source));
            Assert.Equal(0, source.GetRowLevel(0));
            Assert.Equal(1, source.GetRowLevel(1));
        }

        [Fact]
        public void CollapsesAndExpandsASection()
        {
            LocalDataSource source = Local(People(), false, "Region");
            source.SetIsRowExpandedAtIndex(0, false);
            source.FlushAutoRefresh();
            // Collapsing header 0 hides East's three rows but keeps the header itself at view
            // index 0.
            Assert.Equal("H(East) H(North) Eve H(West) Bob Dee", Show(source));
            Assert.False(source.GetIsRowExpandedAtIndex(0));

            source.SetIsRowExpandedAtIndex(0, true);
            source.FlushAutoRefresh();
            Assert.Equal("H(East) Ann Cid Fay H(North) Eve H(West) Bob Dee", Show(source));
            Assert.True(source.GetIsRowExpandedAtIndex(0));
        }

        [Fact]
        public void PinsAndUnpinsARow()
        {
            LocalDataSource source = Local(People(), false);
            object[] key = new object[] { 3 };
            source.PinRow(key);
            // Cid appears once as a pinned row at the top and still keeps its own place among the
            // data rows. When the source is grouped, the pinned row stands after its section
            // header.
            Assert.Equal("S(Cid) Ann Bob Cid Dee Eve Fay", Show(source));
            Assert.True(source.IsRowPinned(source.IndexOfKey(key)));

            source.UnpinRow(key);
            Assert.Equal("Ann Bob Cid Dee Eve Fay", Show(source));

            source = Local(People(), false, "Region");
            source.PinRow(key);
            Assert.Equal("H(East) S(Cid) Ann Cid Fay H(North) Eve H(West) Bob Dee", Show(source));
        }

        [Fact]
        public void KeepsPinsAndChangesMadeBeforeTheFirstRefresh()
        {
            List<Person> people = People();
            LocalDataSource source = new LocalDataSource();
            source.ItemsSource = people;
            source.PrimaryKey = new string[] { "ID" };
            source.SortDescriptions.Add(By("Name"));
            source.PinRow(new object[] { 1 });
            Insert(source, people, P(7, "Gus", "West", "Blue", 50));
            Remove(source, people, "Eve");
            // Before the first flush, the view is empty. The pin, the sort, the insert and the
            // remove all show together after it: Ann pinned, Gus in, Eve out, sorted by Name.
            Assert.Equal(0, source.ActualCount);

            source.FlushAutoRefresh();
            Assert.Equal("S(Ann) Ann Bob Cid Dee Fay Gus", Show(source));
        }

        [Fact]
        public void FollowsTheCallersChanges()
        {
            List<Person> people = People();
            LocalDataSource source = Local(people, false, "Region");
            RecordingNotifier notifier = new RecordingNotifier();
            source.UpdateNotifier = notifier;

            Insert(source, people, P(7, "Gus", "West", "Blue", 50));
            // Gus joins the West section after Dee, at view index 9, which is 3 headers plus 6
            // earlier rows.
            Assert.Equal("H(East) Ann Cid Fay H(North) Eve H(West) Bob Dee Gus", Show(source));
            Assert.Equal(10, source.ActualCount);

            Remove(source, people, "Eve");
            Assert.Equal("H(East) Ann Cid Fay H(West) Bob Dee Gus", Show(source));
            // Removing Eve reports her row at 5 first, then the now empty North header at 4.
            Assert.Equal(new[] { "insert 9", "remove 5", "remove 4" }, notifier.Calls);
        }

        [Fact]
        public void FindsTheViewIndexOfAnItemOrKey()
        {
            List<Person> people = People();
            LocalDataSource source = Local(people, false, "Region");
            // people[4] is Eve, at view index 5, and key 3 is Cid, at index 2. An item or key that
            // is not in the list gives -1.
            Assert.Equal(5, source.IndexOfItem(people[4]));
            Assert.Equal(2, source.IndexOfKey(new object[] { 3 }));
            Assert.Equal(-1, source.IndexOfItem(P(7, "Gus", "West", "Blue", 50)));
            Assert.Equal(-1, source.IndexOfKey(new object[] { 7 }));
        }
    }
}
