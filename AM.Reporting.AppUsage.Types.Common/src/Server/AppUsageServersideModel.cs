using AM.Reporting.AppUsage.Types.Common;
using System;
using System.Collections.Generic;

namespace AM.Reporting.AppUsage.Types.Common.Server
{
    public class AppUsageServersideModel : AppUsagesModel
    {
        public string DtapChainId { get; set; }
        /// <summary>
        /// Copies the batch into a new list, so adding to or removing from this model leaves the
        /// base list's contents unchanged. DtapChainId starts empty.
        /// </summary>
        public AppUsageServersideModel(AppUsagesModel baseModel)
        {
            EnvironmentId = baseModel.EnvironmentId;
            ApplicationUsages = new List<AppUsageModel>();
            ApplicationUsages.AddRange(baseModel.ApplicationUsages);
            DtapChainId = String.Empty;
        }
    }
}
