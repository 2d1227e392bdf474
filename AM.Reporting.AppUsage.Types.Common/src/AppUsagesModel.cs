using System.Collections.Generic;

namespace AM.Reporting.AppUsage.Types.Common
{
    /// <summary>
    /// A batch of application-usage records of one environment.
    /// </summary>
    public class AppUsagesModel
    {
        public string EnvironmentId { get; set; }
        public List<AppUsageModel> ApplicationUsages { get; set; }
    }
}
