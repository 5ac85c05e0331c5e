using System;
using System.Collections.Generic;

using DataSource.Stubs;
using Infragistics.Controls.DataSource;
using BaseDataSource = Infragistics.Controls.DataSource.Implementation.BaseDataSource;
using Infragistics.Win.DataVisualization.DataSource;

namespace DataSource.Tests
{
    public class Person
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string Team { get; set; }
        public int Age { get; set; }
    }

    public class Row
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string Half { get; set; }
    }

    /// <summary>
    /// Hears every change a data source announces, as text.
    /// </summary>
    public class RecordingNotifier : IDataSourceUpdateNotifier
    {
        public List<string> Calls = new List<string>();

        public void NotifySetItem(int index, object oldItem, object newItem) { Calls.Add("set " + index); }
        public void NotifyClearItems() { Calls.Add("clear"); }
        public void NotifyInsertItem(int index, object newItem) { Calls.Add("insert " + index); }
        public void NotifyRemoveItem(int index, object oldItem) { Calls.Add("remove " + index); }
        public void RangeActualized(int startIndex, int endIndex) { Calls.Add("range " + startIndex + "-" + endIndex); }
    }

    /// <summary>
    /// Runs callbacks later, when the test says, as a caller's thread would.
    /// </summary>
    public class QueuedContext : IDataSourceExecutionContext
    {
        private List<DataSourceExecutionContextExecuteCallback> _queued = new List<DataSourceExecutionContextExecuteCallback>();

        public void Execute(DataSourceExecutionContextExecuteCallback callback)
        {
            _queued.Add(callback);
        }

        /// <summary>
        /// Runs the queued callbacks, and those they queue, and returns how many ran.
        /// </summary>
        public int RunAll()
        {
            int count = 0;
            while (_queued.Count > 0)
            {
                DataSourceExecutionContextExecuteCallback next = _queued[0];
                _queued.RemoveAt(0);
                next();
                count++;
            }
            return count;
        }
    }

    /// <summary>
    /// The data of the issues, and data sources set up over it the way a caller sets them up.
    /// </summary>
    public static class TestData
    {
        public static Person P(int id, string name, string region, string team, int age)
        {
            return new Person { ID = id, Name = name, Region = region, Team = team, Age = age };
        }

        public static List<Person> People()
        {
            return new List<Person>
            {
                P(1, "Ann", "East", "Red", 30), P(2, "Bob", "West", "Blue", 25), P(3, "Cid", "East", "Red", 41),
                P(4, "Dee", "West", "Red", 35), P(5, "Eve", "North", "Blue", 28), P(6, "Fay", "East", "Blue", 22),
            };
        }

        public static List<Row> Rows()
        {
            List<Row> rows = new List<Row>();
            string[] regions = { "East", "North", "West" };
            for (int n = 0; n < 120; n++)
            {
                rows.Add(new Row { ID = n, Name = "Row " + n, Region = regions[n % 3], Half = n < 60 ? "A" : "B" });
            }
            return rows;
        }

        public static SortDescription By(string propertyName, ListSortDirection direction = ListSortDirection.Ascending)
        {
            return new SortDescription { PropertyName = propertyName, Direction = direction };
        }

        /// <summary>
        /// The six people, grouped by the given properties (none: ungrouped) and sorted by Name,
        /// with ID as primary key, refreshed.
        /// </summary>
        public static LocalDataSource Local(List<Person> people, bool footers, params string[] groups)
        {
            LocalDataSource source = new LocalDataSource();
            source.ItemsSource = people;
            source.PrimaryKey = new string[] { "ID" };
            source.ShouldEmitSectionFooters = footers;
            foreach (string group in groups)
            {
                source.GroupDescriptions.Add(By(group));
            }
            source.SortDescriptions.Add(By("Name"));
            if (groups.Length > 1)
            {
                source.SectionHeaderDisplayMode = DataSourceSectionHeaderDisplayMode.Split;
            }
            source.FlushAutoRefresh();
            return source;
        }

        /// <summary>
        /// The 120 rows through the stand-in provider, page size 50, visible range 0 to 9, grouped
        /// by the given properties (none: ungrouped), refreshed.
        /// </summary>
        public static VirtualDataSource Virtual(bool footers, params string[] groups)
        {
            VirtualDataSource source = new VirtualDataSource();
            source.PageSizeRequested = 50;
            source.DataProvider = new InMemoryVirtualDataProvider(Rows(), typeof(Row), new string[] { "ID" });
            source.ShouldEmitSectionFooters = footers;
            foreach (string group in groups)
            {
                source.GroupDescriptions.Add(By(group));
            }
            if (groups.Length > 1)
            {
                source.SectionHeaderDisplayMode = DataSourceSectionHeaderDisplayMode.Split;
            }
            source.FirstVisibleIndexRequested = 0;
            source.LastVisibleIndexRequested = 9;
            source.FlushAutoRefresh();
            return source;
        }

        /// <summary>
        /// Appends the person to the caller's list and tells the data source, as a caller does.
        /// </summary>
        public static void Insert(LocalDataSource source, List<Person> people, Person person)
        {
            people.Add(person);
            source.NotifyInsertItem(people.Count - 1, person);
        }

        /// <summary>
        /// Removes the person of that name from the caller's list and tells the data source.
        /// </summary>
        public static void Remove(LocalDataSource source, List<Person> people, string name)
        {
            int index = people.FindIndex(p => p.Name == name);
            Person person = people[index];
            people.RemoveAt(index);
            source.NotifyRemoveItem(index, person);
        }

        /// <summary>
        /// The rows of a data source as text: a header as H(value), a footer as F(value), with the
        /// value of its level's group property, a shifted row as S(name) and a data row as its name.
        /// </summary>
        public static string Show(BaseDataSource source)
        {
            List<string> rows = new List<string>();
            for (int i = 0; i < source.ActualCount; i++)
            {
                DataSourceRowType type = source.GetRowType(i);
                if (type == DataSourceRowType.SectionHeader || type == DataSourceRowType.SectionFooter)
                {
                    string group = source.GroupDescriptions.All[source.GetRowLevel(i)].PropertyName;
                    rows.Add((type == DataSourceRowType.SectionHeader ? "H(" : "F(") + source.GetItemPropertyAtIndex(i, group) + ")");
                }
                else if (type == DataSourceRowType.ShiftedRow)
                {
                    rows.Add("S(" + source.GetItemPropertyAtIndex(i, "Name") + ")");
                }
                else
                {
                    rows.Add((string)source.GetItemPropertyAtIndex(i, "Name"));
                }
            }
            return string.Join(" ", rows);
        }
    }
}
