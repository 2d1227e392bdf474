/*
 * Progress snapshot contract shared by ProgressInfo and HypervisorProgressInfo; it has no TaskId,
 * which both classes add themselves.
 */
using System;

namespace BraviDor.Data.Threading
{
    public interface IProgressInfo
    {
        string Text { get; set; }
        int Progress { get; set; }
        bool Completed { get; set; }
        bool Failed { get; set; }
        string Details { get; set; }
        DateTime? StartingTime { get; set; }
        DateTime? FinishingTime { get; set; }
    }
}
