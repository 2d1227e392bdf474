using System;
using AM.AppStore.Models;
using Xunit;

namespace Net10Tests
{
    public class AppStoreModelTests
    {
        [Fact]
        public void PackagePluginInfoComparesByValue()
        {
            var package = Guid.NewGuid();
            var plugin = Guid.NewGuid();
            Assert.Equal(new PackagePluginInfo(package, plugin, "jan"), new PackagePluginInfo(package, plugin, "jan"));
            Assert.NotEqual(new PackagePluginInfo(package, plugin, "jan"), new PackagePluginInfo(package, plugin, "piet"));
        }

        [Fact]
        public void PluginInvocationResultCarriesStatusAndMessage()
        {
            var empty = new PluginInvocationResult();
            var done = new PluginInvocationResult(PluginStatus.Completed, "ok");
            Assert.Equal((PluginStatus.Unknown, null), (empty.Status, empty.Message));
            Assert.Equal((PluginStatus.Completed, "ok"), (done.Status, done.Message));
        }
    }
}
