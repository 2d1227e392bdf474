/*
 * Task result that also records the machine a hypervisor task targeted and which kind of task it
 * was; ResultType starts as Unknown.
 */
namespace BraviDor.Data.Threading
{
    public class AmHypervisorTaskResult : AmTaskResult
    {
        public AmHypervisorTaskResult(string machineName, AmHypervisorTaskType taskType)
        {
            this.MachineName = machineName;
            this.TaskType = taskType;
        }

        public AmHypervisorTaskType TaskType { get; set; }

        public string MachineName { get; set; }
    }
}
