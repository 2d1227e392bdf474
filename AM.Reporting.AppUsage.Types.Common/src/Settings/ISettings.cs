namespace AM.Reporting.AppUsage.Types.Common.Settings
{
    public interface ISettings
    {
        int SendIntervalMilliseconds { get; set; }
        int ChunkToSendSize { get; set; }
        IExclusionFilter ExclusionFilter { get; set; }
    }
}
