// Stand-in for the remote data service that a virtual data source pages its rows in from: it
// serves pages of an in-memory list, sorted and grouped as asked, at once from inside each
// request. It is not part of the library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Infragistics.Win.DataVisualization.DataSource;

namespace DataSource.Stubs
{
    /// <summary>
    /// Serves pages of a list of items. Each page is built from a copy of the list sorted by the
    /// group descriptions, then the sort descriptions, and reads item values by property name.
    /// </summary>
    public class InMemoryVirtualDataProvider : IDataSourceVirtualDataProvider
    {
        private IList _items;
        private Schema _schema;
        private List<int> _requests = new List<int>();
        private bool _serving;

        public InMemoryVirtualDataProvider(IList items, Type itemType, string[] primaryKey)
        {
            _items = items;
            _schema = new Schema(itemType, primaryKey);
            this.PageSizeRequested = 50;
        }

        public SortDescriptionCollection SortDescriptions { get; set; }

        public SortDescriptionCollection GroupDescriptions { get; set; }

        public int PageSizeRequested { get; set; }

        public DataSourcePageLoadedCallback PageLoaded { get; set; }

        public int ActualCount
        {
            get { return _items.Count; }
        }

        public bool IsItemIndexLookupSupported
        {
            get { return true; }
        }

        public bool IsKeyIndexLookupSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Serves the page at once. A request made while a page is being handed over waits until
        /// that one is done.
        /// </summary>
        public void AddPageRequest(int pageIndex, DataSourcePageRequestPriority priority)
        {
            _requests.Add(pageIndex);
            if (_serving)
            {
                return;
            }

            _serving = true;
            while (_requests.Count > 0)
            {
                int next = _requests[0];
                _requests.RemoveAt(0);
                this.PageLoaded(this.BuildPage(next), _items.Count, this.PageSizeRequested);
            }
            _serving = false;
        }

        public void RemovePageRequest(int pageIndex)
        {
            _requests.Remove(pageIndex);
        }

        public int IndexOfItem(object item)
        {
            return this.Sorted().IndexOf(item);
        }

        public int IndexOfKey(object[] key)
        {
            List<object> sorted = this.Sorted();
            for (int i = 0; i < sorted.Count; i++)
            {
                bool equal = true;
                for (int k = 0; k < key.Length; k++)
                {
                    equal = equal && object.Equals(ValueOf(sorted[i], _schema.PrimaryKey[k]), key[k]);
                }
                if (equal)
                {
                    return i;
                }
            }
            return -1;
        }

        private static object ValueOf(object item, string propertyName)
        {
            return item.GetType().GetProperty(propertyName).GetValue(item);
        }

        private List<SortDescription> Descriptions()
        {
            List<SortDescription> descriptions = new List<SortDescription>();
            if (this.GroupDescriptions != null)
            {
                descriptions.AddRange(this.GroupDescriptions.All);
            }
            if (this.SortDescriptions != null)
            {
                descriptions.AddRange(this.SortDescriptions.All);
            }
            return descriptions;
        }

        private List<object> Sorted()
        {
            IEnumerable<object> sorted = _items.Cast<object>();
            IOrderedEnumerable<object> ordered = null;
            foreach (SortDescription description in this.Descriptions())
            {
                string name = description.PropertyName;
                bool descending = description.Direction == ListSortDirection.Descending;
                if (ordered == null)
                {
                    ordered = descending ? sorted.OrderByDescending(i => ValueOf(i, name)) : sorted.OrderBy(i => ValueOf(i, name));
                }
                else
                {
                    ordered = descending ? ordered.ThenByDescending(i => ValueOf(i, name)) : ordered.ThenBy(i => ValueOf(i, name));
                }
            }
            return (ordered ?? sorted).ToList();
        }

        private Page BuildPage(int pageIndex)
        {
            List<object> sorted = this.Sorted();
            int start = Math.Min(pageIndex * this.PageSizeRequested, sorted.Count);
            int count = Math.Min(this.PageSizeRequested, sorted.Count - start);

            SectionInformation[] groups = null;
            if (this.GroupDescriptions != null && this.GroupDescriptions.All.Count > 0)
            {
                string[] names = this.GroupDescriptions.All.Select(d => d.PropertyName).ToArray();
                List<SectionInformation> found = new List<SectionInformation>();
                for (int i = 0; i < sorted.Count; i++)
                {
                    object[] values = names.Select(n => ValueOf(sorted[i], n)).ToArray();
                    SectionInformation last = found.Count > 0 ? found[found.Count - 1] : null;
                    if (last != null && last.GroupKeyValues.SequenceEqual(values))
                    {
                        last.EndIndex = i;
                    }
                    else
                    {
                        found.Add(new SectionInformation(i, names, values));
                    }
                }
                groups = found.ToArray();
            }

            return new Page(pageIndex, sorted.GetRange(start, count), _schema, groups);
        }

        private class Schema : IDataSourceSchema
        {
            public Schema(Type itemType, string[] primaryKey)
            {
                this.PropertyNames = itemType.GetProperties().Select(p => p.Name).ToArray();
                this.PropertyTypes = itemType.GetProperties().Select(p => p.PropertyType).ToArray();
                this.PrimaryKey = primaryKey;
            }

            public string[] PropertyNames { get; private set; }

            public Type[] PropertyTypes { get; private set; }

            public string[] PrimaryKey { get; private set; }
        }

        private class SectionInformation : ISectionInformation
        {
            public SectionInformation(int startIndex, string[] properties, object[] values)
            {
                this.StartIndex = startIndex;
                this.EndIndex = startIndex;
                this.GroupKeyProperties = properties;
                this.GroupKeyValues = values;
            }

            public int StartIndex { get; private set; }

            public int EndIndex { get; set; }

            public string[] GroupKeyProperties { get; private set; }

            public object[] GroupKeyValues { get; private set; }
        }

        private class Page : IDataSourcePage
        {
            private int _pageIndex;
            private List<object> _items;
            private IDataSourceSchema _schema;
            private ISectionInformation[] _groups;

            public Page(int pageIndex, List<object> items, IDataSourceSchema schema, ISectionInformation[] groups)
            {
                _pageIndex = pageIndex;
                _items = items;
                _schema = schema;
                _groups = groups;
            }

            public int PageIndex()
            {
                return _pageIndex;
            }

            public int Count()
            {
                return _items.Count;
            }

            public object GetItemAtIndex(int index)
            {
                return _items[index];
            }

            public object GetItemValueAtIndex(int index, string valueName)
            {
                return ValueOf(_items[index], valueName);
            }

            public IDataSourceSchema Schema()
            {
                return _schema;
            }

            public ISectionInformation[] GetGroupInformation()
            {
                return _groups;
            }
        }
    }
}
