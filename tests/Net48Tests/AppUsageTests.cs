using System;
using System.Collections.Generic;
using AM.Reporting.AppUsage.Types.Common;
using AM.Reporting.AppUsage.Types.Common.Server;
using AM.Reporting.AppUsage.Types.Common.Settings;
using Xunit;

namespace Net48Tests
{
    public class AppUsageTests
    {
        [Fact]
        public void DefaultExclusionFilterKeepsOrdinaryAndDropsListedOrEmptyRecords()
        {
            var filter = new DefaultExclusionFilter();
            Assert.True(filter.Filter(new AppUsageModel { Name = "Word", ProcessPath = @"C:\Office\winword.exe", UserName = @"DOM\jan" }));
            Assert.False(filter.Filter(new AppUsageModel { Name = "cmd", ProcessPath = @"c:\WINDOWS\system32\CMD.exe" }));
            Assert.False(filter.Filter(new AppUsageModel { Name = "svc", ProcessPath = @"C:\x.exe", UserName = @"nt authority\system" }));
            Assert.False(filter.Filter(new AppUsageModel()));
            Assert.True(filter.Filter(new AppUsageModel { StartTime = DateTime.Now }));
        }

        [Fact]
        public void DefaultExclusionFilterThrowsWhenAListIsNull()
        {
            var filter = new DefaultExclusionFilter { UserNames = null };
            Assert.Throws<ArgumentNullException>(() => filter.Filter(new AppUsageModel { Name = "a" }));
        }

        [Fact]
        public void DefaultSettingsGiveIntervalChunkAndFilter()
        {
            ISettings settings = new DefaultSettings();
            Assert.InRange(settings.SendIntervalMilliseconds, 1200000, 1799999);
            Assert.Equal(100, settings.ChunkToSendSize);
            Assert.IsType<DefaultExclusionFilter>(settings.ExclusionFilter);
        }

        [Fact]
        public void ServersideModelCopiesTheBatchIntoANewList()
        {
            var record = new AppUsageModel { Name = "a" };
            var batch = new AppUsagesModel { EnvironmentId = "env", ApplicationUsages = new List<AppUsageModel> { record } };
            var copy = new AppUsageServersideModel(batch);
            copy.ApplicationUsages.Add(new AppUsageModel());

            Assert.Equal("env", copy.EnvironmentId);
            Assert.Same(record, copy.ApplicationUsages[0]);
            Assert.Single(batch.ApplicationUsages);
            Assert.Equal(string.Empty, copy.DtapChainId);
        }
    }
}
