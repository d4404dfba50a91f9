using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelraNia.Helpers
{
    /// <summary>
    /// One group of a grouped list: the items, plus the Key that the group header binds to.
    /// </summary>
    public class Grouping<TKey, TItem> : ObservableCollection<TItem>
    {
        public TKey Key { get; private set; }

        public Grouping(TKey key, IEnumerable<TItem> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
