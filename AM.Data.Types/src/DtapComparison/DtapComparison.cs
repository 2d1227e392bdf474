/*
 * Outcome of comparing an item between a source and a target DTAP environment: present in one
 * only, in both, or in both with different versions.
 */
using System.ComponentModel;

namespace BraviDor.Data.DtapComparison
{
    public enum DtapComparison
    {
        [Description("Exists in target dtap, Not in source dtap")]
        ExistsInTarget,
        [Description("Not in target dtap, Exists in source dtap")]
        ExistsInSource,
        [Description("Exists in both dtaps")]
        ExistsInBoth,
        [Description("Exists in both dtaps, Different version")]
        ExistsInBothWithDifferentVersions
    }
}
