/*
 * Records whether the housekeeping service and the raw app and user report data services run, and
 * how many days raw report data and files are kept.
 */
namespace BraviDor.Data
{
    public class DataHouseKeepingConfiguration
    {
        public bool RawAppReportDataServiceIsRunning { get; set; }

        public bool ServiceIsRunning { get; set; }

        public bool RawUserReportDataServiceIsRunning { get; set; }

        public int AmountOfDaysToKeepRawAppReportData { get; set; }

        public int AmountOfDaysToKeepRawUserReportData { get; set; }

        public int AmountOfDaysToKeepFiles { get; set; }
    }
}
