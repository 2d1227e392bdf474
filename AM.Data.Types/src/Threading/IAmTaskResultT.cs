/*
 * Adds a typed, settable Result to the basic task result.
 */
namespace BraviDor.Data.Threading
{
    public interface IAmTaskResultT<TResult> : IAmTaskResult
    {
        TResult Result { get; set; }
    }
}
