/*
 * Maintenance status of a collection together with the status of each of its computers.
 */
using System.Collections.Generic;
using BraviDor.Data.Maintenance;

namespace BraviDor.Data.Dashboard
{
    public struct DashboardCollectionStatus
    {
        public MaintenanceStatus MaintenanceStatus { get; set; }
        public List<DashboardComputerStatus> DashboardComputerStatusList { get; set; }
    }
}
