/*
 * Typed task result carrying a Result value beside the outcome and message; unlike AmTaskResult it
 * has no task id or data string.
 */
namespace BraviDor.Data.Threading
{
    public class AmTaskResult<TResult> : IAmTaskResultT<TResult>
    {
        public AmTaskResultType ResultType { get; set; }

        public string Message { get; set; }

        public void SetResultType(AmTaskResultType resultType)
        {
            this.ResultType = resultType;
        }

        public void SetMessage(string message)
        {
            this.Message = message;
        }

        public TResult Result { get; set; }
    }
}
