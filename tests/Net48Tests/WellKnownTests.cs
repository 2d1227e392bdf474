using System;
using System.Linq;
using AM.Data.WellKnown;
using Xunit;

namespace Net48Tests
{
    public class WellKnownTests
    {
        [Fact]
        public void PluginsEnumerateElevenDistinctEntities()
        {
            var plugins = WellKnown.Plugins.ToList();
            Assert.Equal(11, plugins.Count);
            Assert.Equal(11, plugins.Select(p => p.Id).Distinct().Count());
            Assert.Contains(WellKnown.Plugins.ActiveDirectory, plugins);
            Assert.Equal(Guid.Parse("9662ad7d-3fb6-4180-84fd-bb4715374b0a"), WellKnown.Plugins.ActiveDirectory.Id);
        }

        [Fact]
        public void LookedUpIdsAreTheOnesTheirClassesGive()
        {
            Assert.Equal(Guid.Parse("06b8fec0-d365-4680-9e86-607adf4cf03a"), WellKnown.Filters.MemberOfFilter.Id);
            Assert.Equal("Logon", WellKnown.Events.LogonEvent.Name);
            Assert.Equal(Guid.Parse("b890c586-3807-43be-8baf-e014f61134cf"), WellKnown.Events.LogonEvent.Id);
            Assert.Equal(Guid.Parse("c040122b-8667-45ba-ab24-880c8f1d91c1"), WellKnown.EventMaps.GoldenImageEventMap.Id);
            var sccm = WellKnown.ActionItemTemplates.SccmInstallTemplate;
            Assert.Equal(Guid.Parse("48958e21-b842-4f9f-a7ba-799243c238cf"), sccm.Id);
            Assert.Equal(Guid.Parse("4f0ecc97-ed4b-42bb-8582-4950fde8af2a"), sccm.SccmPackageIdField.Id);
            Assert.Equal("SCCM Program Name", sccm.SccmProgramNameField.Name);
        }

        [Fact]
        public void EveryFilterHasItsOwnId()
        {
            var filters = typeof(AM.Data.WellKnown.Entities.Filters).GetProperties()
                .Select(p => ((AM.Data.WellKnown.Interfaces.IWellKnownEntity)p.GetValue(WellKnown.Filters)).Id).ToList();
            Assert.Equal(filters.Count, filters.Distinct().Count());
        }
    }
}
