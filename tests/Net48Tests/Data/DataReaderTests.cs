using System;
using System.IO;
using System.Linq;
using BraviDor.Data;
using BraviDor.Data.Auditing;
using BraviDor.Data.Types;
using Xunit;
using File = System.IO.File;

namespace Net48Tests.Data
{
    public class DataReaderTests
    {
        [Fact]
        public void OpeningAnEnvironmentFillsIt()
        {
            var share = new TestShare();
            var env = new DataReader(share.Root, share.EnvId).Environment;

            Assert.Equal(("Test env", "TST", EnvironmentType.Acceptance, new Version(1, 2)), (env.Name, env.Prefix, env.Type, env.Version));
            var word = env.Packages.Single(p => p.Id == share.PackageId);
            Assert.Equal(new[] { "Excel", "Word" }, env.Packages.Select(p => p.Name));
            Assert.Equal(("Editor", "Office", "jan", 4, "TST"), (word.Description, word.PackageCategory.Name, word.Metadata.Properties["Author"], word.Version.VersionNumber, word.Version.EnvironmentPrefix));
            Assert.Equal(("Install", "Apps", "$true"), (word.ActionSets.Single().Name, word.ActionSets.Single().ConfigurationCategory.Name, word.ActionSets.Single().FilterExpression));
            Assert.Equal("package value", word.OverriddenVariables.Single().Value);
            Assert.Equal("Apps", env.Plugins.Single().ActionSets.Single().ConfigurationCategory.Name);

            Assert.Equal(new[] { ("Excel", 2), ("Word", 1) }, env.Layers.Single().Packages.Select(lp => (lp.Package.Name, lp.OrderNumber)));
            var servers = env.Collections.Single(c => c.Id == share.CollectionId);
            var web = env.Collections.Single(c => c.Id == share.ChildCollectionId);
            Assert.Same(servers, web.Parent);
            Assert.Equal(("Base", 1), (servers.Layers.Single().Layer.Name, servers.Layers.Single().ProcessOrderNumber));
            Assert.Equal(("Word", 5, InstallTargetType.Appstack), (servers.Packages.Single().Package.Name, servers.Packages.Single().OrderNumber, servers.Packages.Single().InstallTarget.InstallTargetType));
            Assert.Equal("collection value", servers.OverriddenVariables.Single().Value);
            Assert.Equal("old", servers.ObsoleteOverriddenVariables.Single().VariableFilters.Single().VariableValue.Value);
            Assert.Equal(("SRV01", share.CollectionId), (env.Computers.Single().Name, env.Computers.Single().CollectionId));

            Assert.Equal("Apps", env.ConfigurationCategories.Single().Name);
            Assert.Equal("Office", env.PackageCategories.Single().Name);
            Assert.Equal("$true", env.Filters.Single().FilterExpression);
            Assert.Equal("Logon", env.Events.Single().Name);
            var map = env.EventMap.Single();
            Assert.Equal((ActionPreference.Stop, share.PluginId), (map.ErrorActionPreference, map.Events[share.EventId].Plugins.Single()));
            Assert.Equal(("Finance", "FIN", 1), (env.UserTargetedLayers.Single().Name, env.UserTargetedLayers.Single().SecurityGroup, env.UserTargetedLayers.Single().Packages.Count));
            Assert.Equal("Copy", env.ActionItemTemplates.Single().Name);

            var greeting = env.GetVariable(share.StringVarId, share.PluginId);
            Assert.Equal(("Greeting", "hello", VariableScope.Global), (greeting.Name, greeting.Value, greeting.VariableScope));
            Assert.Equal(("hi", 3), (greeting.VariableFilters.Single().VariableValue.Value, greeting.VariableFilters.Single().Priority));
            Assert.Empty(new DataReader(share.Root, share.EnvId).CorruptedXmlFiles);
        }

        [Fact]
        public void DefaultReaderUsesTheRegistryAndUnknownEnvironmentGivesNone()
        {
            var share = new TestShare();
            Assert.Equal(share.EnvId, new DataReader().Environment.Id);
            Assert.Equal(share.EnvId, new DataReader(share.Root).Environment.Id);
            Assert.Null(new DataReader(share.Root, Guid.NewGuid()).Environment);
        }

        [Fact]
        public void MalformedFileIsReportedAndTheRestLoads()
        {
            var share = new TestShare();
            var broken = share.Write($"config/layers/{Guid.NewGuid()}.xml", "<Layer><Id>");
            share.Write($"config/categories/{Guid.NewGuid()}.xml", "<ConfigurationCategory><Name>no id</Name></ConfigurationCategory>");
            var reader = new DataReader(share.Root, share.EnvId);

            Assert.Equal(2, reader.CorruptedXmlFiles.Count);
            Assert.Contains(reader.CorruptedXmlFiles, c => c.Path.EndsWith(Path.GetFileName(broken)));
            Assert.Single(reader.Environment.Layers);
            Assert.Single(reader.Environment.ConfigurationCategories);
        }

        [Fact]
        public void EventMapsAreEmptyWithoutTheirFolder()
        {
            var share = new TestShare();
            Directory.Delete($"{share.Config}/eventmaps", true);
            Assert.Empty(new DataReader(share.Root, share.EnvId).Environment.EventMap);
        }

        [Fact]
        public void ActionItemsAreAttachedWithTheirVariables()
        {
            var share = new TestShare();
            var reader = new DataReader(share.Root, share.EnvId);
            reader.ReadActionItems(share.PackageId);
            reader.ReadPrivateVariables(share.PluginId);

            var item = reader.Environment.Packages.Single(p => p.Id == share.PackageId).ActionSets.Single().ActionItems.Single();
            Assert.Equal(("Copy", 2), (item.Name, item.OrderNumber));
            var path = item.Variables.Single(v => v.Id == share.PathFieldId);
            var mode = item.Variables.Single(v => v.Id == share.ModeFieldId);
            Assert.Equal((@"D:\data", true, share.PackageId), (path.Value, path.IsRequired, path.ParentId));
            Assert.Equal(("fast", item.Id), (mode.Value, mode.ActionItemId));
            Assert.Equal("s3", reader.Environment.Plugins.Single().PrivateVariables.Single().Value);
        }

        [Fact]
        public void OldFormatActionItemVariablesAreFoundByName()
        {
            var share = new TestShare();
            share.Write($"config/packages/{share.PackageId}/AI/{share.ActionItemId}/ActionItem.xml",
                $"<ActionItem><Id>{share.ActionItemId}</Id><ActionItemTemplateId>{share.TemplateId}</ActionItemTemplateId><ActionSetId>{share.PackageActionSetId}</ActionSetId>" +
                "<ActionItemVariables><ActionItemVariable><Name>mode</Name><Type>System.String</Type><Value>slow</Value></ActionItemVariable></ActionItemVariables></ActionItem>");
            var reader = new DataReader(share.Root, share.EnvId);
            reader.ReadActionItems(share.PackageId);

            var package = reader.Environment.Packages.Single(p => p.Id == share.PackageId);
            Assert.Empty(reader.CorruptedXmlFiles);
            Assert.True(package.ContainsOldFormatActionItems);
            Assert.Equal("slow", package.ActionSets.Single().ActionItems.Single().Variables.Single(v => v.Id == share.ModeFieldId).Value);
        }

        [Fact]
        public void TypedValuesComeBackAsTheirTypes()
        {
            var share = new TestShare();
            var env = new DataReader(share.Root, share.EnvId).Environment;

            var credentials = Assert.IsType<Credentials>(env.GetVariable(share.CredentialsVarId, share.PluginId).Value);
            var list = Assert.IsType<List>(env.GetVariable(share.ListVarId, share.PluginId).Value);
            Assert.Equal(@"CORP\svc", credentials.UserName);
            Assert.Equal(("L", 2), (list.Value, list.PossibleValues.Count));
            Assert.IsType<List>(env.GetVariable(share.EmptyListVarId, share.PluginId).Value);
        }

        [Fact]
        public void AuditRecordsComeNewestFirst()
        {
            var share = new TestShare();
            var older = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
            share.Write("auditing/a.xml", $"<AuditingRecord><Time>{older}</Time><Author>jan</Author><Change>made it</Change><ChangeType>Create</ChangeType></AuditingRecord>");
            share.Write("auditing/b.xml", $"<AuditingRecord><Time>{older + TimeSpan.TicksPerDay}</Time><Author>piet</Author><Change>moved it</Change><ChangeType>Update</ChangeType></AuditingRecord>");

            var records = new DataReader(share.Root, share.EnvId).ReadAuditingRecords();

            Assert.Equal(new[] { ("piet", ChangeType.Update), ("jan", ChangeType.Create) }, records.Select(r => (r.Author, r.ChangeType)));
            Assert.Equal("made it", records[1].Change);
        }

        [Fact]
        public void ComputerStatusErrorsWarningsAndMetricsAreRead()
        {
            var share = new TestShare();
            var systems = $"monitoring/systems/{share.ComputerId}";
            string Item(string name, string value) => $"<Item><Name>{name}</Name><Value>{value}</Value><Backgroundcolor>2</Backgroundcolor></Item>";
            share.Write($"{systems}/status/s.xml", Item("Status", "Running"));
            share.Write($"{systems}/status/cpu/c.xml", Item("CPU", "12%"));
            share.Write($"{systems}/errors/e.xml", Item("Error", "disk full"));
            share.Write($"{systems}/w.xml", Item("Warning", "slow"));
            share.Write($"{systems}/os.xml", Item("OS", "Windows"));
            var reader = new DataReader(share.Root, share.EnvId);

            var status = reader.ReadComputerStatus(share.ComputerId);
            var quick = reader.ReadComputerStatusOpmtimized(share.ComputerId);

            Assert.Equal(("Running", 2, "SRV01"), (status.Status.Value, status.Status.BackgroundColor, status.Name));
            Assert.Equal("disk full", status.Errors.Single().Value);
            Assert.Equal("slow", status.Warnings.Single().Value);
            Assert.Equal("Windows", status.Parameters["OS"].Value);
            Assert.Equal((1, "12%"), (quick.ErrorsCount, quick.Metrics.Single().Value));
            Assert.Equal("CPU", reader.ReadComputerMetrics(share.ComputerId).Single().Name);
        }

        [Fact]
        public void MaintenanceStatusIsTheNewestMarker()
        {
            var share = new TestShare();
            var started = share.Write($"monitoring/maintenance/{share.CollectionId}/Started", "");
            File.SetLastWriteTime(started, DateTime.Now.AddMinutes(-5));
            share.Write($"monitoring/maintenance/{share.CollectionId}/Finished", "");
            share.Write($"monitoring/maintenance/{share.CollectionId}/{share.ComputerId}/Queued", "");
            var reader = new DataReader(share.Root, share.EnvId);

            Assert.Equal("Finished", reader.ReadCollectionMaintenanceStatus(share.CollectionId).Status);
            Assert.Equal("Queued", reader.ReadComputerMaintenanceStatus(share.CollectionId, share.ComputerId).Status);
            Assert.Equal("N/A", reader.ReadCollectionMaintenanceStatus(Guid.NewGuid()).Status);
        }

        [Fact]
        public void NotificationsAreReadAndOnesWithoutOutputSkipped()
        {
            var share = new TestShare();
            share.Write("monitoring/Notifications/a.xml", "<Notification><Title>no output</Title></Notification>");
            share.Write("monitoring/Notifications/b.xml",
                "<Notification><Title>Deploy</Title><ItemIsRead>False</ItemIsRead><StartTime>2024-05-06_07:08:09,010</StartTime><NotificationStatus>warning</NotificationStatus>" +
                "<Warnings><Message><Caption>Disk</Caption><Contents>low</Contents></Message></Warnings><Errors/>" +
                "<Output><Line><Message>copied</Message><Status>succeeded</Status></Line></Output></Notification>");

            var notification = new DataReader(share.Root, share.EnvId).ReadNotificationFiles().Cast<NotificationPoshAction>().Single();

            Assert.Equal(("Deploy", false, NotificationStatus.Warning), (notification.Title, notification.ItemIsRead, notification.NotificationStatus));
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, 10), notification.StartTime);
            Assert.Equal(("Disk", "low"), (notification.GetWarningMessages().Single().Key, notification.GetWarningMessages().Single().Value));
            Assert.Equal(("copied", OutputTaskStatus.Succeeded), (notification.OutputLines.Single().Task, notification.OutputLines.Single().Status));
        }

        [Fact]
        public void MediaAreListedWithRevisions()
        {
            var share = new TestShare();
            var mediaId = Guid.NewGuid();
            TestShare.WriteAt($"{share.Root}/media/{mediaId}/Media.xml", "<Media><Vendor>Contoso</Vendor><SoftwareName>Tool</SoftwareName><Language>en</Language><Version>2.0</Version></Media>");
            Directory.CreateDirectory($"{share.Root}/media/{mediaId}/1");
            Directory.CreateDirectory($"{share.Root}/media/{mediaId}/3");
            var reader = new DataReader(share.Root, share.EnvId);

            var media = reader.ReadMedia().Single();

            Assert.Equal((mediaId, "Contoso", "Tool", "2.0"), (media.Id, media.Vendor, media.SoftwareName, media.Version));
            Assert.Equal(new[] { 1, 3 }, media.Revisions.OrderBy(r => r));
            Assert.Equal($@"{share.Root}\media\{mediaId}\3", reader.GetPackageMediaRevisionPath(new MediaRevision(mediaId, 3)));
        }
    }
}
