/*
 * Mutable task result with outcome, message, task id and a data string; the Set methods assign the
 * same properties as the setters, and ResultType starts as Unknown.
 */
namespace BraviDor.Data.Threading
{
    public class AmTaskResult : IAmTaskResult
    {
        public AmTaskResultType ResultType { get; set; }

        public string Message { get; set; }

        public string TaskId { get; set; }

        public string Data { get; set; }

        public void SetResultType(AmTaskResultType resultType)
        {
            this.ResultType = resultType;
        }

        public void SetMessage(string message)
        {
            this.Message = message;
        }
    }
}
