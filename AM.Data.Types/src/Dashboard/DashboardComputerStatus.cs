/*
 * Maintenance status of one dashboard computer, paired with that computer.
 */
using System;
using BraviDor.Data.Maintenance;

namespace BraviDor.Data.Dashboard
{
    public struct DashboardComputerStatus
    {
        /// <summary>
        /// Read through DashboardComputer on every access, so it always matches the computer held.
        /// </summary>
        public Guid Id => this.DashboardComputer.Id;
        public MaintenanceStatus MaintenanceStatus { get; set; }
        public DashboardComputer DashboardComputer { get; set; }
    }
}
