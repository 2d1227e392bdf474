using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BraviDor.Data;
using BraviDor.Data.Auditing;
using BraviDor.Data.Exceptions;
using BraviDor.Data.Licensing;
using BraviDor.Data.MediaConfig;
using BraviDor.Data.Threading;
using BraviDor.Data.Types;
using DiscUtils.Iso9660;
using Xunit;
using File = System.IO.File;

namespace Net48Tests.Data
{
    /// <summary>
    /// DataManager jobs that the licence check does not guard, run to their result on a share.
    /// </summary>
    public class DataManagerJobTests
    {
        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"))).FullName;

        private static string[] RelativeFiles(string root) => Directory.GetFiles(root, "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(root.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();

        [Fact]
        public void InsertedObjectsAreWrittenReadBackAndAudited()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var category = new PackageCategory { Id = Guid.NewGuid(), Name = "Tools", ParentId = share.PackageCategoryId };
            var package = new Package { Id = Guid.NewGuid(), Name = "Notepad", Description = "Text", PackageCategory = category };
            var layer = new Layer { Id = Guid.NewGuid(), Name = "Top", Packages = { new LayerPackage(package, 3) } };
            var collection = new Collection { Id = Guid.NewGuid(), Name = "Desktops", EventMapId = share.EventMapId, Packages = { new CollectionPackage(package, 1) } };

            manager.InsertPackageCategory(category);
            manager.InsertPackage(package, ChangeType.Create);
            manager.InsertLayer(layer, ChangeType.Create);
            manager.InsertCollection(collection, ChangeType.Create);

            Assert.True(File.Exists($"{share.Config}/packages/{package.Id}/Package.xml"));
            Assert.True(File.Exists($"{share.Config}/collections/{collection.Id}.xml"));
            var reader = new DataReader(share.Root, share.EnvId);
            var env = reader.Environment;
            Assert.Equal(("Tools", share.PackageCategoryId), (env.PackageCategories.Single(c => c.Id == category.Id).Name, env.PackageCategories.Single(c => c.Id == category.Id).ParentId));
            Assert.Equal(("Notepad", "Text", "Tools"), (env.Packages.Single(p => p.Id == package.Id).Name, env.Packages.Single(p => p.Id == package.Id).Description, env.Packages.Single(p => p.Id == package.Id).PackageCategory.Name));
            Assert.Equal(("Notepad", 3), (env.Layers.Single(l => l.Id == layer.Id).Packages.Single().Package.Name, env.Layers.Single(l => l.Id == layer.Id).Packages.Single().OrderNumber));
            Assert.Equal(("Desktops", "Notepad"), (env.Collections.Single(c => c.Id == collection.Id).Name, env.Collections.Single(c => c.Id == collection.Id).Packages.Single().Package.Name));
            var audited = reader.ReadAuditingRecords().Select(r => r.Change).ToList();
            Assert.Contains(audited, c => c.Contains(package.Id.ToString()));
            Assert.Contains(audited, c => c.Contains(layer.Id.ToString()));
            Assert.Contains(audited, c => c.Contains(collection.Id.ToString()));
            Assert.Single(manager.Environment.Packages, p => p.Id == package.Id);
        }

        [Fact]
        public void AuditRecordsAreWrittenAndCleared()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var id = Guid.NewGuid();

            manager.AddAuditingRecord(id, "Word", "Package", ChangeType.Update, "jan");
            var record = manager.ReadAuditingRecords().Single();
            manager.DeleteAllAuditingRecords();

            Assert.Equal(("jan", ChangeType.Update, $"Modified Package: Word (ID: {id})"), (record.Author, record.ChangeType, record.Change));
            Assert.Equal(ChangeType.Clear, manager.ReadAuditingRecords().Single().ChangeType);
        }

        [Fact]
        public void ExportedPackageImportsIntoAnotherEnvironmentWithItsCategory()
        {
            var source = new TestShare();
            var exporter = new DataManager(source.Root, source.EnvId);
            var zipPath = Path.Combine(NewFolder(), "word.zip");
            exporter.ExportPackage(exporter.Environment.Packages.Single(p => p.Id == source.PackageId), zipPath, false);

            string[] entries;
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                entries = zip.Entries.Select(e => e.FullName).ToArray();
            }
            Assert.Contains($"{source.PackageId}/Package.xml", entries);
            Assert.Contains($"{source.PackageId}/AI/{source.ActionItemId}/ActionItem.xml", entries);
            Assert.Contains("contents.xml", entries);
            Assert.Equal(source.PackageId, exporter.ReadImportManifest(zipPath).Packages.Single().Package.Id);

            var target = new TestShare();
            target.Write($"config/packagecategories/{source.PackageCategoryId}.xml", $"<PackageCategory><Id>{source.PackageCategoryId}</Id><Name>Office</Name></PackageCategory>");
            var importer = new DataManager(target.Root, target.EnvId);
            importer.ImportPackage(zipPath, null, source.PackageId.ToString(), "");

            var imported = new DataReader(target.Root, target.EnvId).Environment.Packages.Single(p => p.Id == source.PackageId);
            Assert.Equal(("Word", source.PackageCategoryId), (imported.Name, imported.PackageCategory.Id));
        }

        [Fact]
        public void UnreadableArchiveFailsTheImport()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var zipPath = TestShare.WriteAt(Path.Combine(NewFolder(), "broken.zip"), "not an archive");

            Assert.ThrowsAny<Exception>(() => manager.ImportPackage(zipPath, null, share.PackageId.ToString(), ""));
        }

        private static (TestShare source, DataManager exporter, string zipPath) ExportedCollection()
        {
            var source = new TestShare();
            var exporter = new DataManager(source.Root, source.EnvId);
            var zipPath = Path.Combine(NewFolder(), "servers.zip");
            exporter.ExportData(exporter.Environment.Collections.Single(c => c.Id == source.CollectionId), zipPath, CancellationToken.None, false, new AMProgress());
            return (source, exporter, zipPath);
        }

        [Fact]
        public async Task ExportedCollectionImportsUpToTheLicenceCheck()
        {
            var (source, exporter, zipPath) = ExportedCollection();

            var manifest = exporter.ReadImportManifest(zipPath);
            Assert.Contains(manifest.Collections, c => c.Id == source.CollectionId);
            Assert.Contains(manifest.Layers, l => l.Id == source.LayerId);

            var target = new TestShare();
            target.Write($"config/eventmaps/{source.EventMapId}/EventMap.xml", $"<EventMap><Id>{source.EventMapId}</Id><Name>Servers</Name></EventMap>");
            var importer = new DataManager(target.Root, target.EnvId);
            var refusal = Assert.Throws<InvalidOperationException>(() => importer.ImportCollection(zipPath, source.CollectionId, Guid.Empty, null, null, null));
            Assert.Equal(LicenseManager.NoValidLicenseMessage, refusal.Message);

            // The System.IO.Compression forms extract into the share's lower-case folders too.
            target = new TestShare();
            target.Write($"config/packagecategories/{source.PackageCategoryId}.xml", $"<PackageCategory><Id>{source.PackageCategoryId}</Id><Name>Office</Name></PackageCategory>");
            importer = new DataManager(target.Root, target.EnvId);
            await importer.ImportPackageAsyncMS(zipPath, null, source.PackageId.ToString(), "", new AMProgress(), CancellationToken.None, false);
            var packages = new DataReader(target.Root, target.EnvId).Environment.Packages;
            Assert.Equal(("Word", "Excel"), (packages.Single(p => p.Id == source.PackageId).Name, packages.Single(p => p.Id == source.OtherPackageId).Name));
            Assert.False(Directory.Exists($"{target.Config}/Packages"));

            // A manifest without a Packages element still imports the archive's packages.
            var paintId = Guid.NewGuid();
            var barePath = Path.Combine(NewFolder(), "paint.zip");
            using (var zip = ZipFile.Open(barePath, ZipArchiveMode.Create))
            {
                foreach (var (name, text) in new[] { ("contents.xml", "<Contents />"), ($"Packages/{paintId}/Package.xml", $"<Package><Id>{paintId}</Id><Name>Paint</Name><PackageCategoryId /></Package>") })
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        writer.Write(text);
                    }
                }
            }
            await importer.ImportPackageAsyncMS(barePath, null, paintId.ToString(), "", new AMProgress(), CancellationToken.None, false);
            Assert.Equal("Paint", new DataReader(target.Root, target.EnvId).Environment.Packages.Single(p => p.Id == paintId).Name);

            target = new TestShare();
            importer = new DataManager(target.Root, target.EnvId);
            refusal = Assert.Throws<InvalidOperationException>(() => importer.ImportLayersMS(zipPath, null, null, null, false));
            Assert.Equal(LicenseManager.NoValidLicenseMessage, refusal.Message);
            target = new TestShare();
            target.Write($"config/eventmaps/{source.EventMapId}/EventMap.xml", $"<EventMap><Id>{source.EventMapId}</Id><Name>Servers</Name></EventMap>");
            importer = new DataManager(target.Root, target.EnvId);
            refusal = Assert.Throws<InvalidOperationException>(() => importer.ImportCollectionMS(zipPath, source.CollectionId, Guid.Empty, null, null, null));
            Assert.Equal(LicenseManager.NoValidLicenseMessage, refusal.Message);
        }

        [Fact]
        public async Task RemoteExportImportsEveryCollectionLayerAndPackage()
        {
            var (source, _, zipPath) = ExportedCollection();

            var target = new TestShare();
            await new DataManager(target.Root, target.EnvId).ImportRemoteExport(zipPath, new AMProgress(), CancellationToken.None);

            var env = new DataReader(target.Root, target.EnvId).Environment;
            Assert.Contains(env.Collections, c => c.Id == source.CollectionId);
            Assert.Contains(env.Layers, l => l.Id == source.LayerId);
            Assert.Contains(env.Packages, p => p.Id == source.PackageId);
            Assert.Contains(env.Packages, p => p.Id == source.OtherPackageId);
        }

        [Fact]
        public void MediaAreAddedRevisedAndRemoved()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var content = NewFolder();
            TestShare.WriteAt($"{content}/setup/install.cmd", "echo hi");
            var media = new MediaInfo { Id = Guid.NewGuid(), Vendor = "Contoso", SoftwareName = "Tool", Language = "en", Version = "1.0" };

            manager.AddMediaSynchronous(media, content);
            manager.AddRevisionSynchronous(media.Id, content);

            Assert.True(File.Exists($"{share.Root}/media/{media.Id}/1/setup/install.cmd"));
            Assert.Equal(new[] { 1, 2 }, manager.ReadMedia().Single().Revisions.OrderBy(r => r));
            manager.DeleteRevision(media, 1);
            Assert.Equal(new[] { 2 }, manager.ReadMedia().Single().Revisions);
            manager.DeleteMedia(media);
            Assert.Empty(manager.ReadMedia());

            var elsewhere = NewFolder();
            manager.ChangeConfigurationXmlPath(elsewhere);
            Assert.Equal(elsewhere, MediaConfigReader.GetMediaPath(share.Root));
            manager.ChangeConfigurationXmlPath("");
            Assert.Equal($@"{share.Root}\media", MediaConfigReader.GetMediaPath(share.Root));
        }

        [Fact]
        public void FoldersZipsAndIsosAreCopiedToTheDestination()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var source = NewFolder();
            TestShare.WriteAt($"{source}/a.txt", "a");
            TestShare.WriteAt($"{source}/sub/b.txt", "b");
            var zipPath = Path.Combine(NewFolder(), "content.zip");
            ZipFile.CreateFromDirectory(source, zipPath);
            var isoPath = Path.Combine(NewFolder(), "content.iso");
            var builder = new CDBuilder { VolumeIdentifier = "CONTENT" };
            builder.AddFile(@"a.txt", new byte[] { 97 });
            builder.AddFile(@"sub\b.txt", new byte[] { 98 });
            builder.Build(isoPath);

            foreach (var input in new[] { source, zipPath, isoPath })
            {
                var destination = NewFolder();
                manager.PerformFileOperationsSynchronously(input, destination);
                Assert.Equal(new[] { "a.txt", "sub/b.txt" }, RelativeFiles(destination));
                Assert.Equal("b", File.ReadAllText($"{destination}/sub/b.txt"));
            }

            // A failed copy into a folder that already held files leaves those files.
            var existing = NewFolder();
            TestShare.WriteAt($"{existing}/old.txt", "old");
            var broken = TestShare.WriteAt(Path.Combine(NewFolder(), "broken.zip"), "not an archive");
            Assert.ThrowsAny<Exception>(() => manager.PerformFileOperationsSynchronously(broken, existing));
            Assert.Equal("old", File.ReadAllText($"{existing}/old.txt"));
        }

        [Fact]
        public void LocksAreRequestedSeenRefusedAndRemoved()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var locker = manager.AMFileLocker;
            var package = manager.Environment.Packages.Single(p => p.Id == share.PackageId);
            var layer = manager.Environment.Layers.Single();

            var own = locker.RequestLock(package);
            Assert.False(own.LockedUsage);
            Assert.True(File.Exists($"{share.Config}/packages/{package.Id}+{System.Environment.UserName}.lock"));
            Assert.True(locker.IsLocked(package.Id));
            locker.TryLockConditions(package);

            File.WriteAllText($"{share.Config}/layers/{layer.Id}+someone.else.lock", "");
            var foreign = locker.RequestLock(layer.Id);
            Assert.Equal((true, "someone.else"), (foreign.LockedUsage, foreign.LockingUser));
            Assert.Throws<FileLockedException>(() => locker.TryLockConditions(layer));

            locker.RemoveLock(package);
            Assert.False(locker.IsLocked(package.Id));
            locker.RemoveLocks(true);
            Assert.False(locker.IsLocked(layer.Id));
        }

        [Fact]
        public void NotificationsAreSavedMarkedReadAndDeleted()
        {
            var share = new TestShare();
            var manager = new DataManager(share.Root, share.EnvId);
            var notification = new NotificationPoshAction { ActionIsFinished = true, Title = "Deploy 1/2", StartTime = new DateTime(2024, 5, 6, 7, 8, 9, 10), NotificationStatus = NotificationStatus.Error };
            notification.AddErrorMessage("disk full", "Disk");
            notification.OutputLines.Add(new OutputLineItem("copy") { Status = OutputTaskStatus.Failed });

            manager.SaveNotificationToXml(notification);
            var saved = manager.ReadNotificationFiles().Cast<NotificationPoshAction>().Single();
            manager.EditFileAsRead(notification);

            Assert.Equal(("Deploy 1/2", NotificationStatus.Error, false), (saved.Title, saved.NotificationStatus, saved.ItemIsRead));
            Assert.Equal(("Disk", "disk full"), (saved.GetErrorMessages().Single().Key, saved.GetErrorMessages().Single().Value));
            Assert.Equal(("copy", OutputTaskStatus.Failed), (saved.OutputLines.Single().Task, saved.OutputLines.Single().Status));
            Assert.True(manager.ReadNotificationFiles().Single().ItemIsRead);
            manager.DeleteNofiticationFiles();
            Assert.Empty(manager.ReadNotificationFiles());
        }

        [Fact]
        public void MaintenanceIsResetAndTheEnvironmentDeleted()
        {
            var share = new TestShare();
            share.Write($"monitoring/maintenance/{share.CollectionId}/Started", "");
            var manager = new DataManager(share.Root, share.EnvId);

            manager.ResetMaintenance(share.CollectionId);
            Assert.Equal("N/A", manager.ReadCollectionMaintenanceStatus(share.CollectionId).Status);
            manager.DeleteEnvironment();
            Assert.False(Directory.Exists(share.Env));
        }

        [Fact]
        public void ImportedFilesAreCopiedDeletedAndMovedIntoTheirPackage()
        {
            var share = new TestShare();
            var fileId = Guid.NewGuid();
            var target = share.OtherPackageId;
            share.Write($"config/packages/{share.PackageId}/Files/setup.{fileId}.msi", "msi");
            var manager = new DataManager(share.Root, share.EnvId);

            var doc = System.Xml.Linq.XDocument.Parse($"<Variables><Variable><Value><ImportedFile><Id>{fileId}</Id><Name>setup.msi</Name><PackageGuid>{share.PackageId}</PackageGuid></ImportedFile></Value></Variable></Variables>");
            manager.CopyImportedFilesAndFolders(doc, "ImportedFile", share.PackageId.ToString(), target.ToString());
            var copiedId = doc.Root.Descendants("Id").Single().Value;
            Assert.NotEqual(fileId.ToString(), copiedId);
            Assert.Equal("msi", File.ReadAllText($"{share.Config}/packages/{target}/Files/setup.{copiedId}.msi"));

            var variable = new ActionItemVariable { Type = typeof(ImportedFile), Value = new ImportedFile { Id = fileId, Name = "setup.msi", PackageGuid = share.PackageId } };
            manager.ReplaceImportedVariables(new ActionItem { Variables = { variable } }, target);
            var replaced = (ImportedFile)variable.Value;
            Assert.Equal(target, replaced.PackageGuid);
            Assert.True(File.Exists($"{share.Config}/packages/{target}/Files/setup.{replaced.Id}.msi"));

            manager.DeleteImportedFile(new ImportedFile { Id = fileId, Name = "setup.msi", PackageGuid = share.PackageId });
            Assert.False(File.Exists($"{share.Config}/packages/{share.PackageId}/Files/setup.{fileId}.msi"));

            var oldId = Guid.NewGuid();
            share.Write($"config/files/tool.exe.{oldId}", "exe");
            share.Write($"config/packages/{share.PackageId}/GlobalVariables.xml", "<Variables>" +
                TestShare.Variable(Guid.NewGuid(), share.PackageId, "Tool", "BraviDor.Data.Types.ImportedFile", $"<ImportedFile><Id>{oldId}</Id><Name>tool.exe</Name></ImportedFile>") + "</Variables>");
            manager = new DataManager(share.Root, share.EnvId);
            manager.CheckFilesStructure();
            Assert.Equal("exe", File.ReadAllText($"{share.Config}/packages/{share.PackageId}/Files/tool.{oldId}.exe"));
            Assert.False(File.Exists($"{share.Config}/files/tool.exe.{oldId}"));

            var folderId = Guid.NewGuid();
            share.Write($"config/packages/{share.PackageId}/Files/App.Config.{folderId}.zip", "zip");
            doc = System.Xml.Linq.XDocument.Parse($"<Value><ImportedFolder><Id>{folderId}</Id><Name>App.Config</Name></ImportedFolder></Value>");
            manager.CopyImportedFilesAndFolders(doc, "ImportedFolder", share.PackageId.ToString(), target.ToString());
            Assert.Equal("zip", File.ReadAllText($"{share.Config}/packages/{target}/Files/App.Config.{doc.Root.Descendants("Id").Single().Value}.zip"));
        }

        [Fact]
        public void FileNamesWithoutExtensionKeepTheirNameOnADottedShare()
        {
            var share = new TestShare(".corp.local");
            var looseId = Guid.NewGuid();
            var usedId = Guid.NewGuid();
            share.Write($"config/files/LICENSE.{looseId}", "loose");
            share.Write($"config/files/LICENSE.{usedId}", "used");
            share.Write($"config/packages/{share.PackageId}/GlobalVariables.xml", "<Variables>" +
                TestShare.Variable(Guid.NewGuid(), share.PackageId, "Licence", "BraviDor.Data.Types.ImportedFile", $"<ImportedFile><Id>{usedId}</Id><Name>LICENSE</Name></ImportedFile>") + "</Variables>");
            var manager = new DataManager(share.Root, share.EnvId);

            manager.CheckFilesStructure();

            Assert.Equal("loose", File.ReadAllText(manager.Environment.GetImportedFilePath(new ImportedFile { Id = looseId, Name = "LICENSE" })));
            Assert.Equal("used", File.ReadAllText($"{share.Config}/packages/{share.PackageId}/Files/LICENSE.{usedId}"));
        }
    }
}
