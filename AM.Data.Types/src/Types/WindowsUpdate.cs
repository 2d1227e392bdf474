/*
 * Holds Windows Update settings as string values and can be cloned; Clone copies the four settings
 * into a new instance, and because strings are immutable the copy is independent of the original.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class WindowsUpdate : ICloneable
    {
        public WindowsUpdate()
        {
        }

        public string EnableUpdates { get; set; }
        public string IncludeMsUpdates { get; set; }
        public string IncludeRecommendedUpdates { get; set; }
        public string IncludeOtherUpdates { get; set; }

        public object Clone()
        {
            return new WindowsUpdate
            {
                EnableUpdates = this.EnableUpdates,
                IncludeMsUpdates = this.IncludeMsUpdates,
                IncludeOtherUpdates = this.IncludeOtherUpdates,
                IncludeRecommendedUpdates = this.IncludeRecommendedUpdates
            };
        }
    }
}
