using System;

namespace AM.Reporting.AppUsage.Types.Common.Settings
{
    public class DefaultSettings : ISettings
    {
        public int SendIntervalMilliseconds { get; set; }
        public int ChunkToSendSize { get; set; }
        public IExclusionFilter ExclusionFilter { get; set; }

        public DefaultSettings()
        {
            var random = new Random();

            // Random.Next excludes the upper bound, giving 1,200,000 to 1,799,999 ms. Each
            // instance draws its own interval.
            SendIntervalMilliseconds = random.Next(1200000, 1800000); // between 20 and 30 minutes
            // Maximum number of records sent in one batch.
            ChunkToSendSize = 100;
            ExclusionFilter = new DefaultExclusionFilter();
        }
    }
}
