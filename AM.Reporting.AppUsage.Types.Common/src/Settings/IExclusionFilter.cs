namespace AM.Reporting.AppUsage.Types.Common.Settings
{
    public interface IExclusionFilter
    {
        /// <summary>
        /// Returns true to keep the record.
        /// </summary>
        bool Filter(IAppUsageModel model);
    }
}
