using System.Collections.Generic;
using TelraNia.ViewModels;

namespace TelraNia.Helpers
{
    /// <summary>
    /// The timeline items of one day (key yyyyMMdd) on the alert details page.
    /// </summary>
    public class TimelineItemGrouping : Grouping<string, TimelineItemViewModel>
    {
        public TimelineItemGrouping(string key, IEnumerable<TimelineItemViewModel> items) : base(key, items)
        {
        }
    }
}
