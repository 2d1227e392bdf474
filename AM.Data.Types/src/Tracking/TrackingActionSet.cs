/*
 * Groups tracking actions under a name and id; its Completed flag is stored on its own and not
 * derived from the actions.
 */
using System.Collections.Generic;

namespace BraviDor.Data.Tracking
{
    public class TrackingActionSet
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public bool Completed { get; set; }

        public IEnumerable<TrackingAction> Actions { get; set; }
    }
}
