/*
 * Task outcomes; Unknown is 0 and so the default of a fresh result.
 */
namespace BraviDor.Data.Threading
{
    public enum AmTaskResultType
    {
        Unknown,
        Succeeded,
        Failed,
        SucceededWithWarnings,
        Canceled
    }
}
