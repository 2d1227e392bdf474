/*
 * Progress snapshot for a hypervisor task with the same members as ProgressInfo plus the machine
 * name; the start and finish times are nullable.
 */
using System;

namespace BraviDor.Data.Threading
{
    public class HypervisorProgressInfo : IProgressInfo
    {
        public string MachineName { get; set; }
        public string Text { get; set; }
        public int Progress { get; set; }
        public bool Completed { get; set; }
        public bool Failed { get; set; }
        public string Details { get; set; }
        public Guid TaskId { get; set; }
        public DateTime? StartingTime { get; set; }
        public DateTime? FinishingTime { get; set; }
    }
}
