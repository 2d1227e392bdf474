/*
 * Holds whether the service started and how many days files are kept.
 */
namespace BraviDor.Data
{
    public class LogFileMaintenanceConfiguration
    {
        public bool ServiceStarted { get; set; }

        public int AmountOfDaysToKeepFiles { get; set; }
    }
}
