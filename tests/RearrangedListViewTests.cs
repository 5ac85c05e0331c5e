/*
 * Builds local data sources over six people, edits the caller's list through Insert and Remove,
 * which change the list and then notify the source with the list index, and compares Show's text
 * of the rearranged rows with the expected layout. Each test builds fresh lists and sources,
 * because the helpers change the list in place.
 */
using System;
using System.Collections.Generic;

using Infragistics.Controls.DataSource;
using Infragistics.Controls.DataSource.Implementation;
using Infragistics.Win.DataVisualization.DataSource;
using Xunit;

using static DataSource.Tests.TestData;

namespace DataSource.Tests
{
    /// <summary>
    /// Incremental changes, pinning and Split mode in the rearranged view, through a local data
    /// source grouped by Region and sorted by Name unless said.
    /// </summary>
    public class RearrangedListViewTests
    {
        /// <summary>
        /// Sets no groups or sorts, so rows keep list order. The ID primary key lets PinRow and
        /// UnpinRow find rows by key, and the flush builds the view before tests read it.
        /// </summary>
        private static LocalDataSource Ungrouped(List<Person> people)
        {
            LocalDataSource source = new LocalDataSource();
            source.ItemsSource = people;
            source.PrimaryKey = new string[] { "ID" };
            source.FlushAutoRefresh();
            return source;
        }

        [Fact]
        public void RemovingASectionsLastRowRemovesAllItsRows()
        {
            List<Person> people = People();
            LocalDataSource source = Local(people, true, "Region");
            Remove(source, people, "Eve");
            // Eve is North's only person, so North's header and footer go with her.
            Assert.Equal("H(East) Ann Cid Fay F(East) H(West) Bob Dee F(West)", Show(source));

            people = People();
            source = Local(people, true, "Region", "Team");
            Remove(source, people, "Eve");
            // In Split mode each Team subsection repeats its Region header, so Eve's removal drops
            // H(North) H(Blue) Eve F(Blue) F(North) whole.
            Assert.Equal("H(East) H(Blue) Fay F(Blue) F(East) H(East) H(Red) Ann Cid F(Red) F(East) H(West) H(Blue) Bob F(Blue) F(West) H(West) H(Red) Dee F(Red) F(West)", Show(source));
        }

        [Fact]
        public void InsertingIntoANewSectionBuildsItAndRemovingUndoesIt()
        {
            // South sorts between North and West, so Hal's section lands there in both footer
            // modes. Removing Hal must restore the earlier text exactly.
            foreach (bool footers in new[] { false, true })
            {
                List<Person> people = People();
                LocalDataSource source = Local(people, footers, "Region");
                string before = Show(source);
                Insert(source, people, P(8, "Hal", "South", "Red", 33));
                Assert.Contains(footers ? "F(North) H(South) Hal F(South) H(West)" : "Eve H(South) Hal H(West)", Show(source));
                Remove(source, people, "Hal");
                Assert.Equal(before, Show(source));
            }

            List<Person> others = People();
            LocalDataSource first = Local(others, false, "Region");
            // Alpha sorts before East, so the new section comes first. Eve's later removal still
            // empties North and drops it.
            Insert(first, others, P(9, "Abe", "Alpha", "Red", 40));
            Assert.StartsWith("H(Alpha) Abe H(East)", Show(first));
            Remove(first, others, "Fay");
            Remove(first, others, "Eve");
            Assert.Equal("H(Alpha) Abe H(East) Ann Cid H(West) Bob Dee", Show(first));

            List<Person> none = new List<Person>();
            LocalDataSource empty = Local(none, false, "Region");
            Insert(empty, none, P(8, "Hal", "South", "Red", 33));
            Assert.Equal("H(South) Hal", Show(empty));
        }

        [Fact]
        public void PinningFollowsInsertsRemovalsAndEqualKeys()
        {
            List<Person> people = People();
            LocalDataSource source = Ungrouped(people);
            Insert(source, people, P(7, "Gus", "West", "Blue", 50));
            Insert(source, people, P(8, "Hal", "South", "Red", 33));
            // Key 8 is Hal: a shifted copy S(Hal) goes on top while Hal keeps his list position.
            source.PinRow(new object[] { 8 });
            Assert.Equal("S(Hal) Ann Bob Cid Dee Eve Fay Gus Hal", Show(source));

            people = People();
            source = Ungrouped(people);
            source.PinRow(new object[] { 3 });
            // Removing Ann at index 0 shifts pinned Cid's list index; the pin follows the key, not
            // the index.
            Remove(source, people, "Ann");
            Assert.Equal("S(Cid) Bob Cid Dee Eve Fay", Show(source));

            source = Local(People(), false, "Region");
            source.PinRow(new object[] { 3 });
            // Unpin gets a new array that is equal in content, so pins match by key values.
            source.UnpinRow(new object[] { 3 });
            Assert.Equal("H(East) Ann Cid Fay H(North) Eve H(West) Bob Dee", Show(source));
        }

        [Fact]
        public void InsertsInSortOrderBetweenAHeaderAndAFooter()
        {
            List<Person> people = People();
            LocalDataSource source = Local(people, true, "Region");
            Insert(source, people, P(7, "Gus", "East", "Red", 50));
            // The three are appended out of order, and each lands by Name inside East, before
            // F(East).
            Insert(source, people, P(8, "Abe", "East", "Red", 50));
            Insert(source, people, P(9, "Ada", "East", "Red", 50));
            Assert.StartsWith("H(East) Abe Ada Ann Cid Fay Gus F(East) H(North)", Show(source));
        }

        [Fact]
        public void CollapsingTwiceOrInsertingKeepsASectionCollapsed()
        {
            List<Person> people = People();
            LocalDataSource source = Local(people, false, "Region");
            // Index 0 is East's header. Collapsing it again after a flush leaves it collapsed, and
            // Gus, inserted into East, stays hidden.
            source.SetIsRowExpandedAtIndex(0, false);
            source.FlushAutoRefresh();
            source.SetIsRowExpandedAtIndex(0, false);
            source.FlushAutoRefresh();
            Insert(source, people, P(7, "Gus", "East", "Red", 50));
            Assert.Equal("H(East) H(North) Eve H(West) Bob Dee", Show(source));
        }

        [Fact]
        public void RemovesFromASortedViewWithoutANotifier()
        {
            List<Person> people = People();
            LocalDataSource source = Local(people, false);
            // This view is built by hand, sorted by Name, with no update notifier assigned.
            // NotifyRemoveItem alone must take it from six rows to five.
            RearrangedListView view = new RearrangedListView(new LocalDataSourceList { List = people });
            view.DataSource = source;
            view.GroupDescriptions = source.GroupDescriptions;
            view.SortDescriptions = source.SortDescriptions;
            view.SortComparer = new DataSourcePropertiesComparer(new[] { "Name" }, new[] { ListSortDirection.Ascending }, null, source);
            view.Refresh();
            view.NotifyRemoveItem(0, people[0]);
            Assert.Equal(5, view.View.Count);
        }

        [Fact]
        public void SplitModeCountsEveryHeaderRow()
        {
            List<Person> people = People();
            LocalDataSource source = Local(people, false, "Region", "Team");
            Insert(source, people, P(10, "Ada", "East", "Red", 50));
            Assert.StartsWith("H(East) H(Blue) Fay H(East) H(Red) Ada Ann Cid H(North)", Show(source));

            people = People();
            source = Local(people, false, "Region", "Team");
            source.PinRow(new object[] { 3 });
            // Cid is pinned before Ann, yet the shifted rows read S(Ann) S(Cid) under East/Red's
            // headers, in Name order. Removing Cid drops its copy too.
            source.PinRow(new object[] { 1 });
            Assert.StartsWith("H(East) H(Blue) Fay H(East) H(Red) S(Ann) S(Cid) Ann Cid H(North)", Show(source));
            Remove(source, people, "Cid");
            Assert.StartsWith("H(East) H(Blue) Fay H(East) H(Red) S(Ann) Ann H(North)", Show(source));
        }
    }
}
