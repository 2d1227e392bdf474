/*
 * Minimal task result contract: an outcome and a message, both settable.
 */
namespace BraviDor.Data.Threading
{
    public interface IAmTaskResult
    {
        AmTaskResultType ResultType { get; set; }

        string Message { get; set; }
    }
}
