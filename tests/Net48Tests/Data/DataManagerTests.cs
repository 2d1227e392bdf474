using System;
using System.IO;
using System.Linq;
using BraviDor.Data;
using BraviDor.Data.Exceptions;
using BraviDor.Data.Licensing;
using BraviDor.Data.Types;
using Xunit;
using File = System.IO.File;

namespace Net48Tests.Data
{
    public class DataManagerTests
    {
        private static string Snapshot(string root) => string.Join("\n", Directory.GetFiles(root, "*", SearchOption.AllDirectories)
            .OrderBy(f => f).Select(f => f + "=" + File.ReadAllText(f)));

        private static void Refused(Action job)
        {
            var refusal = Assert.Throws<InvalidOperationException>(job);
            Assert.Equal(LicenseManager.NoValidLicenseMessage, refusal.Message);
        }

        [Fact]
        public void ConstructingReadsTheEnvironmentAsTheReaderDoes()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var reader = new DataReader(share.Root, share.EnvId);

            Assert.Equal(reader.Environment.Packages.Select(p => p.Id), manager.Environment.Packages.Select(p => p.Id));
            Assert.Equal(reader.Environment.Collections.Select(c => c.Name), manager.Environment.Collections.Select(c => c.Name));
            Assert.Null(manager.ReadLicense());
            Assert.Null(manager.TryGetLicense());
        }

        [Fact]
        public void LicenceGatedJobsAreRefusedAndWriteNothing()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var env = manager.Environment;
            var variable = env.GetVariable(share.StringVarId, share.PluginId);
            var localFile = TestShare.WriteAt(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt"), "data");
            var before = Snapshot(share.Root);

            Refused(() => manager.AddCollection(new Collection { Id = Guid.NewGuid(), Name = "New", EventMapId = share.EventMapId }));
            Refused(() => manager.EditCollection(share.CollectionId));
            Refused(() => manager.DeleteCollection(share.ChildCollectionId));
            Refused(() => manager.AddPackage(new Package { Id = Guid.NewGuid(), Name = "New" }));
            Refused(() => manager.EditPackage(share.PackageId));
            Refused(() => manager.AddLayer(new Layer { Id = Guid.NewGuid(), Name = "New" }));
            Refused(() => manager.AddComputer(new Computer { Id = Guid.NewGuid(), Name = "PC", CollectionId = share.CollectionId }));
            Refused(() => manager.AddVariable(new Variable(share.PluginId) { Id = Guid.NewGuid(), Name = "New", Type = typeof(string) }));
            Refused(() => manager.SetVariableOverride(env.Computers.Single(), variable, "override"));
            Refused(() => manager.AddVariableFilter(share.PluginId, new VariableFilter(variable, "$true", "v", 1)));
            Refused(() => manager.AddPlugin(new Plugin { Id = Guid.NewGuid(), Name = "New" }));
            Refused(() => manager.AddConfigurationCategory(new ConfigurationCategory { Id = Guid.NewGuid(), Name = "New" }));
            Refused(() => manager.AddPackageCategory(new PackageCategory { Id = Guid.NewGuid(), Name = "New" }));
            Refused(() => manager.ImportFile(localFile, "*.txt", share.PackageId));

            Assert.Equal(before, Snapshot(share.Root));
        }

        [Fact]
        public void ValidationRejectsEmptyIdsDuplicatesAndBadNames()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);

            Assert.Throws<NoNullOrEmptyValueAllowed>(() => manager.ValidateCollection(new Collection { Name = "X", EventMapId = share.EventMapId }, true));
            Assert.Throws<ObjectAlreadyExistsException>(() => manager.ValidateCollection(new Collection { Id = share.CollectionId, Name = "X", EventMapId = share.EventMapId }, true));
            Assert.Throws<ObjectAlreadyExistsException>(() => manager.ValidateCollection(new Collection { Id = Guid.NewGuid(), Name = "servers", EventMapId = share.EventMapId }, true));
            manager.ValidateCollection(new Collection { Id = Guid.NewGuid(), Name = "Desktops", EventMapId = share.EventMapId }, true);

            Assert.False(manager.ValidateLayerName("", true));
            Assert.False(manager.ValidateLayerName("BASE", true));
            Assert.True(manager.ValidateLayerName("Top", true));

            Assert.Throws<NoNullOrEmptyValueAllowed>(() => manager.ValidatePackage(new Package { Id = Guid.NewGuid(), Name = "" }, true));
            Assert.Throws<ObjectAlreadyExistsException>(() => manager.ValidatePackage(new Package { Id = share.PackageId, Name = "Other" }, true));
            Assert.Throws<Exception>(() => manager.ValidatePackage(new Package { Id = Guid.NewGuid(), Name = "a/b" }, true));
            manager.ValidatePackage(new Package { Id = Guid.NewGuid(), Name = "Visio" }, true);

            Assert.Throws<ObjectAlreadyExistsException>(() => manager.ValidateVariable(new Variable(share.PluginId) { Id = share.StringVarId, Name = "Other" }, true));
            Assert.Throws<NoNullOrEmptyValueAllowed>(() => manager.ValidateVariable(new Variable(share.PluginId) { Id = Guid.NewGuid(), Name = "" }, true));
            Assert.Throws<ObjectAlreadyExistsException>(() => manager.ValidateVariable(new Variable(share.PluginId) { Id = Guid.NewGuid(), Name = "GREETING" }, true));
            Assert.Throws<Exception>(() => manager.ValidateVariable(new Variable(Guid.NewGuid()) { Id = Guid.NewGuid(), Name = "x" }, true));
        }

        [Fact]
        public void ParentCycleIsDetected()
        {
            var share = new TestShare();
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            share.Write($"config/collections/{first}.xml", $"<Collection><Id>{first}</Id><Name>A</Name><ParentId>{second}</ParentId></Collection>");
            share.Write($"config/collections/{second}.xml", $"<Collection><Id>{second}</Id><Name>B</Name><ParentId>{first}</ParentId></Collection>");
            var manager = new DataManager(share.Root, share.EnvId);

            Assert.True(manager.ParentCollectionWithIdExists(first));
            Assert.False(manager.ParentCollectionWithIdExists(share.ChildCollectionId));
        }
    }
}
