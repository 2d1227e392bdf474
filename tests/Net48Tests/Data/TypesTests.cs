using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BraviDor.Data;
using BraviDor.Data.Types;
using BraviDor.Data.Types.Import;
using Xunit;

namespace Net48Tests.Data
{
    public class TypesTests
    {
        [Fact]
        public void DirectoryObjectNamesComeFromTheirPath()
        {
            Assert.Equal("Jan", new ActiveDirectoryObject { Path = "LDAP://CN=Jan" }.GetName());
            Assert.Equal("LDAP://OU=Staff,DC=corp", new ActiveDirectoryObject { Path = "LDAP://OU=Staff,DC=corp" }.GetName());
        }

        [Fact]
        public void ATableWithoutPairsLeavesTheRestOfTheDocumentReadable()
        {
            var serializer = new XmlSerializer(typeof(List<Table>));
            var text = new StringWriter();
            serializer.Serialize(text, new List<Table> { new Table(), new Table { Items = { { "k", "v" } } } });

            var tables = (List<Table>)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.Equal((2, "v"), (tables.Count, tables[1].Items["k"]));
        }

        [Fact]
        public void OnlyAPackageWithAMediaIdCountsAsMedia()
        {
            var import = new ImportInfo { Packages = new List<PackageInfo> { new PackageInfo() } };
            Assert.False(import.ContainsMedia);
            import.Packages.Add(new PackageInfo { MediaId = Guid.NewGuid() });
            Assert.True(import.ContainsMedia);
        }

        [Fact]
        public void APackageSavedWithoutAVersionGetsTheFirstOne()
        {
            var share = new TestShare();
            var package = new Package { Id = Guid.NewGuid(), Name = "Paint", Version = null };

            new DataManager(share.Root, share.EnvId).SavePackageToEnvironment(package, true);

            Assert.Equal((0, "TST"), (package.Version.VersionNumber, package.Version.EnvironmentPrefix));
        }
    }
}
