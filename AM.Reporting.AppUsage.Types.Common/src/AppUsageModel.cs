using System;

namespace AM.Reporting.AppUsage.Types.Common
{
    /// <summary>
    /// One application-usage record.
    /// </summary>
    public class AppUsageModel : IAppUsageModel
    {
        public string ProcessName { get; set; }
        public string ProcessPath { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Vendor { get; set; }
        public int ProcessId { get; set; }
        public string UserName { get; set; }
        public long UserId { get; set; }
        public DateTime? StartTime { get; set; }
        public string Command { get; set; }
        public string CommandArgument { get; set; }
        public string EnvironmentId { get; set; }
    }
}
