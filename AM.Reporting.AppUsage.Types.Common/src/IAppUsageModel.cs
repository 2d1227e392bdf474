using System;

namespace AM.Reporting.AppUsage.Types.Common
{
    public interface IAppUsageModel
    {
        string ProcessName { get; set; }
        string ProcessPath { get; set; }
        string Name { get; set; }
        string Version { get; set; }
        string Vendor { get; set; }
        int ProcessId { get; set; }
        string UserName { get; set; }
        long UserId { get; set; }
        /// <summary>
        /// Nullable, so a record may carry no start time.
        /// </summary>
        DateTime? StartTime { get; set; }
        string Command { get; set; }
        string CommandArgument { get; set; }
        string EnvironmentId { get; set; }
    }
}
