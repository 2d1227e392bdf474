/*
 * Top of the tracking hierarchy: a named, categorized item holding action sets, which in turn hold
 * actions.
 */
using System.Collections.Generic;

namespace BraviDor.Data.Tracking
{
    public class TrackingDataItem
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string Category { get; set; }

        public IEnumerable<TrackingActionSet> ActionSets { get; set; }
    }
}
