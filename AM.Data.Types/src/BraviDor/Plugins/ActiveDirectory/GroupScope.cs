/*
 * Group scopes with fixed values; Local is 0 and the others are large negative constants used as
 * given.
 */
namespace BraviDor.Plugins.ActiveDirectory
{
    public enum GroupScope
    {
        Local = 0,
        DomainGlobal = -2147483646,
        DomainLocal = -2147483644,
        Universal = -2147483640
    }
}
