/*
 * Prints two grouped views of in-memory rows: six people through a LocalDataSource grouped by
 * Region and sorted by Name, then 120 generated rows through a VirtualDataSource grouped by Region
 * with pages of 50. Each source gets all its settings first and a single FlushAutoRefresh call
 * after them. Only then are its rows read. PrintRows reads both sources through IDataSource alone.
 */
using System;
using System.Collections.Generic;

using DataSource.Stubs;
using Infragistics.Controls.DataSource;
using Infragistics.Win.DataVisualization.DataSource;

namespace DataSource.Example
{
    /// <summary>
    /// Shows six people grouped by Region through a LocalDataSource, then 120 rows paged in from
    /// the stand-in provider through a VirtualDataSource.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            List<object> people = new List<object>
            {
                new { ID = 1, Name = "Ann", Region = "East", Team = "Red", Age = 30 },
                new { ID = 2, Name = "Bob", Region = "West", Team = "Blue", Age = 25 },
                new { ID = 3, Name = "Cid", Region = "East", Team = "Red", Age = 41 },
                new { ID = 4, Name = "Dee", Region = "West", Team = "Red", Age = 35 },
                new { ID = 5, Name = "Eve", Region = "North", Team = "Blue", Age = 28 },
                new { ID = 6, Name = "Fay", Region = "East", Team = "Blue", Age = 22 },
            };

            LocalDataSource local = new LocalDataSource();
            local.ItemsSource = people;
            local.GroupDescriptions.Add(new SortDescription { PropertyName = "Region" });
            local.SortDescriptions.Add(new SortDescription { PropertyName = "Name" });
            local.FlushAutoRefresh();

            Console.WriteLine("LocalDataSource, grouped by Region, sorted by Name:");
            // ActualCount bounds the loop, so every row the source reports is printed, header rows
            // included.
            PrintRows(local, local.ActualCount);

            string[] regions = { "East", "North", "West" };
            List<object> rows = new List<object>();
            // n % 3 cycles the regions. Rows 0, 3, 6 are East, rows 1, 4, 7 are North and rows 2,
            // 5, 8 are West, so each region gets 40 of the 120 rows.
            for (int n = 0; n < 120; n++)
            {
                rows.Add(new { ID = n, Name = "Row " + n, Region = regions[n % 3] });
            }

            VirtualDataSource remote = new VirtualDataSource();
            // Every row comes from the same anonymous-type expression, so the type of row 0 is the
            // type of all 120 rows. ID is the only key name passed.
            remote.DataProvider = new InMemoryVirtualDataProvider(rows, rows[0].GetType(), new string[] { "ID" });
            remote.PageSizeRequested = 50;
            remote.GroupDescriptions.Add(new SortDescription { PropertyName = "Region" });
            // These two requests ask for rows 0 through 9, the same ten rows that PrintRows reads
            // below.
            remote.FirstVisibleIndexRequested = 0;
            remote.LastVisibleIndexRequested = 9;
            remote.FlushAutoRefresh();

            Console.WriteLine();
            Console.WriteLine("VirtualDataSource, grouped by Region: ActualCount " + remote.ActualCount + ", first ten rows:");
            PrintRows(remote, 10);
        }

        private static void PrintRows(IDataSource source, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Only header rows print the group value. Every other row type, footers and
                // shifted rows included, goes to the Name branch.
                if (source.GetRowType(i) == DataSourceRowType.SectionHeader)
                {
                    Console.WriteLine("[" + source.GetItemProperty(source.GetItemAtIndex(i), "Region") + "]");
                }
                else
                {
                    Console.WriteLine("  " + source.GetItemProperty(source.GetItemAtIndex(i), "Name"));
                }
            }
        }
    }
}
