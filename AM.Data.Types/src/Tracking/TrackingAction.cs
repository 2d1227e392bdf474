/*
 * A named, identified tracking step with a completed flag, held inside a TrackingActionSet.
 */
namespace BraviDor.Data.Tracking
{
    public class TrackingAction
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public bool Completed { get; set; }
    }
}
