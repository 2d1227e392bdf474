/*
 * Progress snapshot with text, percentage, completion and failure flags, details, a task id and
 * nullable times; AMProgress fills only Text, Details, Progress and Completed.
 */
using System;

namespace BraviDor.Data.Threading
{
    public class ProgressInfo : IProgressInfo
    {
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
