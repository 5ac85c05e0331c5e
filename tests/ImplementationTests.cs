/*
 * Each test builds the object under test, drives it as its owner would, and checks the results.
 * The Sink records every page-candidate call as a string, so the order of adds and removes can be
 * compared. The Section helper builds sections with one header state.
 */
using System;
using System.Collections.Generic;

using Infragistics.Controls.DataSource.Implementation;
using Infragistics.Win.DataVisualization.DataSource;
using Xunit;

namespace DataSource.Tests
{
    /// <summary>
    /// The rules that the data sources rest on: section look-ups, the page cache, ordering by
    /// properties and the choice of pages to load.
    /// </summary>
    public class ImplementationTests
    {
        /// <summary>
        /// Accepts every candidate by returning true. It maps each view page to the same real page,
        /// so candidate numbers match view pages.
        /// </summary>
        private class Sink : IPageCandidatesSink
        {
            public List<string> Calls = new List<string>();

            public bool AddCandidate(int pageIndex, DataSourcePageRequestPriority priority)
            {
                Calls.Add("add " + pageIndex + " " + priority);
                return true;
            }

            public void RemoveCandidate(int pageIndex)
            {
                Calls.Add("remove " + pageIndex);
            }

            public int[] TransformPage(int viewPageIndex)
            {
                return new int[] { viewPageIndex };
            }
        }

        /// <summary>
        /// The single header state makes the visible flag decide IsSectionVisible.
        /// FirstRowDisplacement is left at 0.
        /// </summary>
        private static SectionData Section(int index, int start, int end, int rows, bool visible)
        {
            return new SectionData { SectionIndex = index, SectionStartIndex = start, SectionEndIndex = end, RowCount = rows, HeaderStates = new bool[] { visible } };
        }

        [Fact]
        public void SectionMapFindsSectionsByViewAndRealIndex()
        {
            SectionMap map = new SectionMap();
            // The sections span view rows 0–3, 4 and 5–9, with 3, 2 and 4 data rows, which are
            // real indices 0–2, 3–4 and 5–8.
            map.Sections.Add(Section(0, 0, 3, 3, true));
            map.Sections.Add(Section(1, 4, 4, 2, false));
            map.Sections.Add(Section(2, 5, 9, 4, true));

            // For GetSection(3), the binary search misses start 3 and its complement gives
            // insertion point 1; one less is section 0, whose end 3 holds the index. For 10, the
            // search lands on section 2, but 10 is past its end 9, so the result is null. For -1,
            // the position before insertion point 0 is -1, so the result is null.
            Assert.Equal(0, map.GetSection(3).SectionIndex);
            Assert.Equal(1, map.GetSection(4).SectionIndex);
            Assert.Equal(2, map.GetSection(7).SectionIndex);
            Assert.Null(map.GetSection(10));
            Assert.Null(map.GetSection(-1));
            // FullCount is the last end, 9, plus one.
            Assert.Equal(10, map.FullCount);

            // The hidden section's rows still count.
            Assert.Equal(0, map.GetSectionFromRealIndex(2).SectionIndex);
            // The running row sums are 3, 5 and 9. Real index 4 is first below 5, so it falls in
            // section 1. Index 9 is never below a sum, so the result is null.
            Assert.Equal(1, map.GetSectionFromRealIndex(4).SectionIndex);
            Assert.Equal(2, map.GetSectionFromRealIndex(5).SectionIndex);
            Assert.Null(map.GetSectionFromRealIndex(9));

            SectionData removed = map.Sections[1];
            map.RemoveSection(1);
            // The offset starts at the removed section's own index 1, where the former section 2
            // now sits. It is renumbered 1, and its start and end go from 5 and 9 to 4 and 8. Its
            // displacement goes from 0 to -1.
            map.OffsetSucceedingFromRemovedSection(removed, -1, -1);
            Assert.Equal(1, map.Sections[1].SectionIndex);
            Assert.Equal(4, map.Sections[1].SectionStartIndex);
            Assert.Equal(8, map.Sections[1].SectionEndIndex);
            Assert.Equal(-1, map.Sections[1].FirstRowDisplacement);
        }

        [Fact]
        public void LRUCacheEvictsTheLeastRecentlyUsed()
        {
            // With room for two, reading key 0 makes key 1 the least recently used, so adding key
            // 2 is expected to evict 1.
            LRUCache<object, string> cache = new LRUCache<object, string>(2);
            cache[0] = "zero";
            cache[1] = "one";
            Assert.Equal("zero", cache[0]);
            cache[2] = "two";
            Assert.False(cache.ContainsKey(1));
            Assert.True(cache.ContainsKey(0));

            // A removed slot is marked and used again, and the lists stay aligned.
            cache.Remove(0);
            Assert.True(cache.InnerCache.RemovedList[cache.InnerCache.KeyList.IndexOf(null)]);
            cache[3] = "three";
            Assert.Equal(3, cache.InnerCache.KeyList.Count);
            int slot = cache.InnerCache.KeyList.IndexOf(3);
            Assert.Equal("three", cache.InnerCache.ValueList[slot].Value);
            Assert.False(cache.InnerCache.RemovedList[slot]);

            // Lowering MaxItems is expected to shrink the cache at once and keep the most recently
            // written key, 3.
            cache.MaxItems = 1;
            Assert.Equal(1, cache.Count);
            Assert.True(cache.ContainsKey(3));
        }

        [Fact]
        public void PropertiesComparerOrdersNullsFirstAndHonoursDirectionAndComparability()
        {
            Infragistics.Controls.DataSource.VirtualDataSource source = new Infragistics.Controls.DataSource.VirtualDataSource();
            // The comparer orders Region ascending, then Age descending. A null comparability
            // array is passed.
            DataSourcePropertiesComparer comparer = new DataSourcePropertiesComparer(
                new string[] { "Region", "Age" },
                new ListSortDirection[] { ListSortDirection.Ascending, ListSortDirection.Descending },
                null,
                source);

            Person ann = TestData.P(1, "Ann", "East", "Red", 30);
            Person cid = TestData.P(3, "Cid", "East", "Red", 41);
            Person nobody = TestData.P(9, "Nobody", null, "Red", 50);
            // Nobody's null Region is expected to sort before "East". Cid and Ann tie on Region,
            // so Age descending puts 41 ahead of 30.
            Assert.True(comparer.Compare(nobody, ann) < 0);
            Assert.True(comparer.Compare(cid, ann) < 0);
            // Key values are given in property order, so {"East", 30} matches Ann exactly.
            Assert.Equal(0, comparer.CompareToKey(ann, new object[] { "East", 30 }));
            Assert.NotEqual(0, comparer.CompareToKey(ann, new object[] { "East", 31 }));

            // The comparability flag for Team is false and the direction is left at its default.
            // The test expects only equal or not equal: Red against Red gives 0, and Red against
            // Blue does not.
            DataSourcePropertiesComparer equality = new DataSourcePropertiesComparer(
                new string[] { "Team" }, new ListSortDirection[1], new bool[] { false }, source);
            Assert.Equal(0, equality.Compare(ann, cid));
            Assert.NotEqual(0, equality.Compare(ann, TestData.P(2, "Bob", "West", "Blue", 25)));
        }

        [Fact]
        public void PredictionEngineWantsTheVisiblePagesAndTheNextOne()
        {
            Sink sink = new Sink();
            PagePredictionEngine engine = new PagePredictionEngine();
            engine.PageCandidatesSink = sink;
            engine.PageSize = 50;
            // With page size 50 and no visible range set, one update is expected to ask for page 0
            // at High priority.
            engine.EnqueueUpdate();
            Assert.Equal(new[] { "add 0 High" }, sink.Calls);

            // With 120 rows, view rows 40–60 fall on pages 0 and 1. Page 0 is not added again, and
            // pages 1 and 2 (the next one) are expected at Normal.
            engine.FullCount = 120;
            engine.FirstVisibleIndexRequested = 40;
            engine.LastVisibleIndexRequested = 60;
            Assert.Equal(new[] { "add 0 High", "add 1 Normal", "add 2 Normal" }, sink.Calls);

            sink.Calls.Clear();
            // Rows 100–119 lie on page 2. With 120 rows there is no page 3, so the engine asks for
            // none, and pages 0 and 1 are dropped.
            engine.FirstVisibleIndexRequested = 100;
            engine.LastVisibleIndexRequested = 119;
            Assert.Contains("remove 0", sink.Calls);
            Assert.Contains("remove 1", sink.Calls);
            Assert.DoesNotContain("add 3 Normal", sink.Calls);

            // With an execution context, one update waits there at a time.
            QueuedContext context = new QueuedContext();
            engine.ExecutionContext = context;
            sink.Calls.Clear();
            engine.FirstVisibleIndexRequested = 0;
            engine.LastVisibleIndexRequested = 9;
            Assert.Empty(sink.Calls);
            // Both index changes are expected to leave a single queued update. RunAll reports how
            // many it ran.
            Assert.Equal(1, context.RunAll());
            Assert.Contains("add 0 High", sink.Calls);
        }
    }
}
