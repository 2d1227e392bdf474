/*
 * Imports a remote-export zip archive into the current environment and manages layer definitions
 * and imported media revisions on the file share. ImportCollectionFromRemoteExport extracts the
 * collections itself, then hands off to the layer, package and file importers in that order. Each
 * importer reopens the archive by path, and all of them advance the same AMProgress, whose total
 * is set once from the archive's size. Layer methods keep the XML files under the share's
 * config\layers folder in step with the in-memory Environment.Layers list. Media methods resolve a
 * media folder by its identifying fields and pick or create a numbered revision folder under it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BraviDor.Data.Auditing;
using BraviDor.Data.Extensions;
using BraviDor.Data.FileLocking;
using BraviDor.Data.MediaConfig;
using BraviDor.Data.Threading;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using BraviDor.Data.Types.Import;
using Ionic.Zip;

namespace BraviDor.Data
{
    public partial class DataManager : DataReader
    {
        /// <summary>
        /// Entry point for a remote-export archive. The archive stays open for the whole import so
        /// that ImportFilesFromRemoteExport can read from the same ZipFile before it is disposed.
        /// </summary>
        private async Task ImportCollectionFromRemoteExport(string archivePath, AMProgress progress, CancellationToken cancellationToken)
        {
            using (var zip = ZipFile.Read(archivePath))
            {
                // Entries are extracted relative to this config folder, while the share folders
                // below are only created so that they exist.
                var basePath = $"{Registry.GetCentralPath()}\\{Environment.Id}\\config";
                var collectionsPath = $"{AMFileShare}\\{Environment.Id}\\config\\collections";

                if (!Directory.Exists(collectionsPath))
                {
                    Directory.CreateDirectory(collectionsPath);
                }

                // The total is the sum of every entry's uncompressed size, summed in double and
                // cast to long. For example, entries of 100 and 250 bytes give 350. Only the
                // collection and layer loops, the package importer and its media chunks add to
                // CurrentCount; the final Files/ pass reports nothing.
                progress.TotalCount = (long)zip.Entries.Aggregate(0.0, (acc, entry) => acc + entry.UncompressedSize);
                // Excludes the bare "Collections/" directory entry so that only real files are
                // audited.
                var collectionEntries = zip.Entries.Where(e => e.FileName.StartsWith("Collections/") && e.FileName != "Collections/").ToList();

                foreach (var collectionEntry in collectionEntries)
                {
                    // Strips the 12-character "Collections/" prefix, so "Collections/x.xml"
                    // becomes "x.xml". Guid.Parse on that file name throws when the name is not a
                    // GUID, which aborts the import.
                    var relativePath = collectionEntry.FileName.Remove(0, 12);

                    ExtractEntryWithinFolder(collectionEntry, basePath);
                    progress.CurrentCount += collectionEntry.UncompressedSize;
                    progress.Report("Importing collections.", false);
                    AddAuditingRecord(Guid.Parse(Path.GetFileNameWithoutExtension(relativePath)), "Collection", "Collection", ChangeType.Import, "");
                }

                var packageEntries = zip.Entries.Where(e => e.FileName.StartsWith("Packages/")).ToList();
                var layerEntries = zip.Entries.Where(e => e.FileName.StartsWith("Layers/")).ToList();
                var filesEntries = zip.Entries.Where(e => e.FileName.StartsWith("Files/")).ToList();

                // Layers are imported before packages. Each importer opens its own ZipFile on
                // archivePath alongside the one held here.
                if (layerEntries.Any())
                {
                    ImportLayersFromRemoteExport(archivePath, progress, cancellationToken);
                }
                if (packageEntries.Any())
                {
                    await ImportPackagesFromRemoteExport(archivePath, progress, cancellationToken);
                }
                if (filesEntries.Any())
                {
                    // Runs on the thread pool with the already-open zip. It is awaited inside the
                    // using block, so the archive is still open while it reads.
                    await Task.Run(() => ImportFilesFromRemoteExport(zip));
                }
            }
        }

        /// <summary>
        /// Extracts every entry whose name starts with "Files/", including the directory entry
        /// itself, without touching progress or auditing.
        /// </summary>
        private void ImportFilesFromRemoteExport(ZipFile zip)
        {
            var basePath = $"{Registry.GetCentralPath()}\\{Environment.Id}\\config";

            var filesEntries = zip.Entries.Where(e => e.FileName.StartsWith("Files/")).ToList();

            foreach (var filesEntry in filesEntries)
            {
                ExtractEntryWithinFolder(filesEntry, basePath);
            }
        }

        /// <summary>
        /// Extracts each layer file into the config folder, advances progress and writes one Import
        /// audit record per entry.
        /// </summary>
        private void ImportLayersFromRemoteExport(string archivePath, AMProgress progress, CancellationToken cancellationToken)
        {
            using (var zip = ZipFile.Read(archivePath))
            {
                var layerPath = $"{AMFileShare}\\{Environment.Id}\\config\\layers";
                var basePath = $"{Registry.GetCentralPath()}\\{Environment.Id}\\config";

                if (!Directory.Exists(layerPath))
                {
                    Directory.CreateDirectory(layerPath);
                }

                // Drops the "Layers/" directory entry; every remaining entry name must yield a
                // GUID file name or Guid.Parse below throws.
                var layerEntries = zip.Entries.Where(e => e.FileName.StartsWith("Layers/")).ToList().Where(entry => entry.FileName != "Layers/").ToList();

                foreach (var layerEntry in layerEntries)
                {
                    ExtractEntryWithinFolder(layerEntry, basePath);
                    progress.CurrentCount += layerEntry.UncompressedSize;
                    // Strips the 7-character "Layers/" prefix, so "Layers/g.xml" yields "g.xml"
                    // and the GUID is read from "g".
                    var relativePath = layerEntry.FileName.Remove(0, 7);
                    progress.Report("Extracting Layer " + Path.GetFileNameWithoutExtension(relativePath), false);
                    AddAuditingRecord(Guid.Parse(Path.GetFileNameWithoutExtension(relativePath)), "Layer", "Layer", ChangeType.Import, "");
                }
            }
        }

        /// <summary>
        /// Replaces each package found in the archive and assigns its category. It then writes
        /// audit records, extracts Files/ entries and streams Media/ entries to the central path.
        /// Cancellation is checked before each entry or package.
        /// </summary>
        private async Task ImportPackagesFromRemoteExport(string archivePath, AMProgress progress, CancellationToken cancellationToken)
        {
            using (var zip = ZipFile.Read(archivePath))
            {
                var packagesPath = $"{AMFileShare}\\{Environment.Id}\\config\\packages";
                var basePath = $"{Registry.GetCentralPath()}\\{Environment.Id}\\config";

                // Media is written relative to the central path itself, not to its config
                // subfolder.
                var mediaRootDirectory = Registry.GetCentralPath();

                if (!Directory.Exists(packagesPath))
                {
                    Directory.CreateDirectory(packagesPath);
                }

                var packageEntries = zip.Entries
                    .Where(e => e.FileName.StartsWith("Packages/"))
                    .ToList()
                    .Where(entry => entry.FileName != "Packages/")
                    .ToList();

                // Excludes the "Files/" directory entry case-insensitively.
                var filesEntries = zip.Entries
                    .Where(e => e.FileName.StartsWith("Files/") && !e.FileName.Equals("Files/", StringComparison.OrdinalIgnoreCase))
                    .ToList();

                var packageGuids = new List<Guid>();

                progress.Report("Calculating files to import...", false);
                
                progress.Report($"Processing guids...", false);
                // Starts as a fresh instance and is replaced with the categories read from the
                // archive only when there are package entries.
                ImportedPackagesAndCategories packagesAndCategories = new ImportedPackagesAndCategories();
                

                if (packageEntries.Count > 0)
                {
                    packagesAndCategories = ReadImportedPackageCategories(zip);   
                }
                

                foreach (var packageEntry in packageEntries)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Strips the 9-character "Packages/" prefix and takes the first path segment
                    // as the package id, so "Packages/g/package.xml" gives "g". The existing
                    // package is removed only the first time an id is seen, before any of its
                    // entries are extracted. If parsing fails, importedGuid is Guid.Empty and the
                    // entry is still extracted but not tracked.
                    if (Guid.TryParse(packageEntry.FileName.Remove(0, 9).Split('/')[0], out var importedGuid) && !packageGuids.Contains(importedGuid))
                    {
                        RemovePackageFromEnvironment(importedGuid);
                    }

                    ExtractEntryWithinFolder(packageEntry, basePath);

                    if (importedGuid != Guid.Empty)
                    {
                        // Keeps packageGuids distinct, so each package is removed and audited once
                        // even though it has many entries.
                        if (packageGuids.All(id => id != importedGuid))
                        {
                            packageGuids.Add(importedGuid);
                        }

                        if (packagesAndCategories.PackageInfos.Any())
                        { 
                            // The category is applied only when the package's info carries a
                            // non-empty category id, and only on its package.xml entry, so it
                            // happens once per package.
                            if (packagesAndCategories.PackageInfos.FirstOrDefault(p => p.Package.Id == importedGuid).PackageCategoryInfo.Id != Guid.Empty)
                            {
                                if (packageEntry.FileName.EndsWith("package.xml", StringComparison.OrdinalIgnoreCase))
                                {
                                    SetPackageCategoryForImportedPackage(importedGuid,
                                        packagesAndCategories);
                                }
                            }
                        }
                    }

                    // Progress counts the whole entry at once, since ExtractEntryWithinFolder
                    // writes it in one call.
                    progress.CurrentCount += packageEntry.UncompressedSize;
                    progress.Report(false);
                }


                progress.Report("Importing packages...", false);
                // One audit record per distinct package, written after all package entries are
                // extracted.
                foreach (var packageGuid in packageGuids)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    AddAuditingRecord(packageGuid, "Package", "Package", ChangeType.Import, "");
                }
                

                progress.Report("Importing files and folders...", false);
                foreach (var filesEntry in filesEntries)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    ExtractEntryWithinFolder(filesEntry, basePath);
                    progress.CurrentCount += filesEntry.UncompressedSize;
                    progress.Report(false);
                }

                // Directory entries are skipped because only files are streamed; their folders are
                // created per file below.
                var mediaEntries = zip.Entries.Where(e => e.FileName.StartsWith("Media/") && !e.FileName.Equals("Media/", StringComparison.OrdinalIgnoreCase) && !e.IsDirectory).ToList();

                foreach (var entry in mediaEntries)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The entry name is mapped to a share-relative name. Any result that resolves
                    // outside the media root is skipped silently.
                    var resultPath = Path.Combine(mediaRootDirectory, ZipExtensions.ToShareEntryName(entry.FileName));
                    if (!IsPathInsideDirectory(resultPath, mediaRootDirectory))
                        continue;
                    CreateDirectoryForMediaImport(resultPath);
                    // FileMode.Create overwrites an existing media file of the same name.
                    using (var fileStream = new FileStream(resultPath, FileMode.Create))
                    using (var stream = entry.OpenReader())
                    {
                        // A 512 KiB buffer. Progress is advanced by each chunk read, so large
                        // media files report while they are copied.
                        var buffer = new byte[524288];
                        int bytesRead;

                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            progress.CurrentCount += bytesRead;
                            progress.Report("Extracting media file " + entry.FileName + " - ", false);
                            await fileStream.WriteAsync(buffer, 0, bytesRead);
                        }
                    }
                }

            }
            // The completion report is sent after the archive has been disposed.
            progress.Report("Finished importing", true);
        }

        /// <summary>
        /// Returns true when path resolves under directory, comparing full paths
        /// case-insensitively. An empty directory falls back to the current directory.
        /// </summary>
        private static bool IsPathInsideDirectory(string path, string directory)
        {
            var root = string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : directory;
            // The trailing separator stops a sibling folder from matching. For example, root
            // "C:\media" becomes "C:\media\", so "C:\media2\a" is rejected.
            var fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates the parent folder of filePath when it is missing. The pattern check also skips
        /// the case where FileInfo has no parent directory.
        /// </summary>
        private static void CreateDirectoryForMediaImport(string filePath)
        {
            var di = new FileInfo(filePath).Directory;
            if (di is { Exists: false })
                Directory.CreateDirectory(di.FullName);
        }

        /// <summary>
        /// Checks the license and validates the layer as new. It then writes the layer with a fresh
        /// version, adds it to Environment.Layers and audits a Create.
        /// </summary>
        public void AddLayer(Layer layer)
        {
            CheckLicense();

            ValidateLayer(layer, true);

            SaveLayerToEnvironment(layer, false);

            AddAuditingRecord(layer.Id, layer.Name, "Layer", ChangeType.Create, "");
        }

        /// <summary>
        /// Writes the layer's XML file and appends the layer to Environment.Layers without checking
        /// for an existing entry with the same Id. Callers that replace a layer must remove the old
        /// one first, as InsertLayer does.
        /// </summary>
        private void SaveLayerToEnvironment(Layer layer, bool retainVersion)
        {
            var layerPath = $"{AMFileShare}\\{Environment.Id}\\config\\layers\\{layer.Id}.xml";

            // Layers without metadata get new metadata so that GetLayerAsXElement has something to
            // serialize.
            if (layer.Metadata == null)
            {
                layer.Metadata = Metadata.CreteNewMetadata();
            }

            FixVersion(layer, retainVersion);

            XDocument xmlLayer = GetNewDocument();

            xmlLayer.Add(GetLayerAsXElement(layer));

            // The folder must exist before Save, or writing the file fails.
            CreateLayerDirectory();

            xmlLayer.Save(layerPath);

            Environment.Layers.Add(layer);

        }

        /// <summary>
        /// Same as InsertLayer but also writes an audit record with the caller's change type.
        /// </summary>
        public void InsertLayer(Layer layer, ChangeType changeType)
        {
            InsertLayer(layer);

            AddAuditingRecord(layer.Id, layer.Name, "Layer", changeType, "");
        }

        /// <summary>
        /// Replaces any layer with the same Id. It deletes the old XML file and removes the old
        /// object from the list, then saves the new one while keeping its version. No license check
        /// or validation is done here.
        /// </summary>
        public void InsertLayer(Layer layer)
        {

            var oldLayer = Environment.Layers.FirstOrDefault(l => l.Id == layer.Id);
            if (oldLayer != null)
            {
                // The throwaway collection only receives the deleted layer; the list removal is
                // done directly on the next line.
                DeleteLayer(oldLayer, new Collection<Layer>());
                Environment.Layers.Remove(oldLayer);
            }

            SaveLayerToEnvironment(layer, true);
        }

        private void CreateLayerDirectory()
        {
            var layerPath = $"{AMFileShare}\\{Environment.Id}\\config\\layers";
            if (!Directory.Exists(layerPath))
            {
                Directory.CreateDirectory(layerPath);
            }
        }

        /// <summary>
        /// Rewrites an existing layer's XML file from its in-memory state. The layer must already
        /// be in Environment.Layers and its file must exist, since XDocument.Load throws otherwise.
        /// </summary>
        public void EditLayer(Guid layerId, bool updateVersion = true)
        {
            CheckLicense();

            var layer = Environment.Layers.FirstOrDefault(o => o.Id == layerId) ??
                        throw new Exception($@"Layer object with specified ID ({layerId}) not found");

            AMFileLocker.TryLockConditions(layer);
            ValidateLayer(layer, false);
            var layerPath = $"{AMFileShare}\\{Environment.Id}\\config\\layers\\{layerId}.xml";
            XDocument xmlLayer = XDocument.Load(layerPath);

            Metadata.UpdateMetadata(layer.Metadata);

            // The version is increased through the Version type's + operator and stamped with this
            // environment's prefix.
            if (updateVersion)
            {
                layer.Version = layer.Version + 1;
                layer.Version.EnvironmentPrefix = Environment.Prefix;
            }

            // An XDocument holds one root element, so the old root is removed before the new layer
            // element is added.
            xmlLayer.Root?.Remove();

            xmlLayer.Add(GetLayerAsXElement(layer));

            xmlLayer.Save(layerPath);


            AddAuditingRecord(layer.Id, layer.Name, "Layer", ChangeType.Update, "");
        }

        /// <summary>
        /// Deletes the layer file if it exists and queues the layer for removal. Removing it from
        /// Environment.Layers is left to the caller.
        /// </summary>
        private void DeleteLayer(Layer layer, ICollection<Layer> layersToRemove)
        {
            var layerPath = $"{AMFileShare}\\{Environment.Id}\\config\\layers\\{layer.Id}.xml";

            if (File.Exists(layerPath))
            {
                File.Delete(layerPath);
            }

            layersToRemove.Add(layer);

        }

        /// <summary>
        /// Locks the layer and every collection that references it, then deletes the layer file and
        /// writes an audit record. It then removes the layer from Environment.Layers, strips it
        /// from each collection and rewrites those collections through EditCollection. Only the
        /// layer's lock is released at the end.
        /// </summary>
        public void DeleteLayer(Guid layerId)
        {
            CheckLicense();

            var layer = Environment.Layers.FirstOrDefault(o => o.Id == layerId) ??
                        throw new Exception($@"Layer object with specified ID ({layerId}) not found");

            AMFileLocker.TryLockConditions(layer);

            foreach (var collectionContainingLayer in Environment.Collections.Where(c => c.Layers.FirstOrDefault(l => l.Layer.Id == layerId) != null))
            {
                AMFileLocker.TryLockConditions(collectionContainingLayer);
            }

            ICollection<Layer> layersToRemove = new List<Layer>();

            DeleteLayer(layer, layersToRemove);
            AddAuditingRecord(layer.Id, layer.Name, "Layer", ChangeType.Delete, "");

            foreach (var item in layersToRemove)
            {
                Environment.Layers.Remove(item);
            }

            foreach (var collection in Environment.Collections)
            {
                var layerToDelete = collection.Layers.FirstOrDefault(l => l.Layer.Id == layerId);

                if (layerToDelete != null)
                {
                    collection.Layers.Remove(layerToDelete);

                    EditCollection(collection.Id);
                }
            }

            AMFileLocker.RemoveLock(layer);
        }

        /// <summary>
        /// Adds the package to the layer's in-memory list only; nothing is written to disk here.
        /// Adding a package the layer already holds, by Equals, throws.
        /// </summary>
        public void AddLayerPackage(Guid layerId, Guid packageId, int defaultOrderNumber)
        {
            CheckLicense();

            var layer = Environment.Layers.FirstOrDefault(o => o.Id == layerId) ??
                        throw new Exception($@"Layer object with specified ID ({layerId}) not found");

            var package = Environment.Packages.FirstOrDefault(o => o.Id == packageId) ??
                          throw new Exception($@"Package object with specified ID ({packageId}) not found");

            if (layer.Packages == null)
            {
                layer.Packages = new List<LayerPackage>();
            }

            if (layer.Packages.FirstOrDefault(p => p.Package.Equals(package)) == null)
            {
                var layerPackage = new LayerPackage(package, defaultOrderNumber);
                layer.Packages.Add(layerPackage);
            }
            else
            {
                throw new Exception($"The package \"{package.Name}\" cannot be added because the layer already contains it.");
            }
        }

        /// <summary>
        /// The clone gets the new id and name and updated metadata. AddLayer then runs on the
        /// thread pool, so license or validation errors surface through the awaited task.
        /// </summary>
        public async Task CopyLayer(Layer originalLayer, string nameOfCopy, Guid idOfCopy)
        {
            Layer copiedLayer = (Layer)ObjectCloner.Clone(originalLayer);

            copiedLayer.Id = idOfCopy;
            copiedLayer.Name = nameOfCopy;

            Metadata.UpdateMetadata(copiedLayer.Metadata);

            await Task.Run(() =>
            {
                AddLayer(copiedLayer);
            });
        }

        /// <summary>
        /// New layers fail on any case-insensitive name match. When editing, the layer's own name
        /// counts once, so only two or more matches fail. For example, editing "Base" while "base"
        /// also exists gives a count of 2 and returns false. Empty or null names always fail.
        /// </summary>
        public bool ValidateLayerName(string layerName, bool newLayerOrEdit)
        {
            bool returnValue = true;

            // Check for empty string.
            if (string.IsNullOrEmpty(layerName))
                returnValue = false;
            else if (newLayerOrEdit)
            {
                // Check layer name for uniqueness.
                if (Environment.Layers.Any(l => l.Name.Equals(layerName, StringComparison.OrdinalIgnoreCase)))
                    returnValue = false;
            }
            else
            if (Environment.Layers.Count(l => l.Name.Equals(layerName, StringComparison.OrdinalIgnoreCase)) > 1)
                returnValue = false;

            return returnValue;
        }



        public void ValidateLayer(Layer layer, bool isNew)
        {
            ValidateObject(layer, "Layer", isNew);
        }

        /// <summary>
        /// Builds LayerPackages with packages sorted by OrderNumber, skipping entries whose Package
        /// is null. A null package list yields an empty element.
        /// </summary>
        private static XElement GetPackagesElementAsXElement(Layer layer)
        {
            XElement resultElement = new XElement("LayerPackages");

            if (layer.Packages != null)
            {
                foreach (XElement element in layer.Packages.OrderBy(p => p.OrderNumber).Where(pkg => pkg.Package != null).Select(pkg => new XElement("Package",
                             new XElement("PackageId", pkg.Package.Id),
                             new XElement("OrderNumber", pkg.OrderNumber))))
                {
                    resultElement.Add(element);
                }
            }

            return resultElement;
        }

        /// <summary>
        /// The element shape written here is what SaveLayerToEnvironment and EditLayer store as
        /// each layer's XML file.
        /// </summary>
        private XElement GetLayerAsXElement(Layer layer)
        {
            return new XElement("Layer",
                new XElement("Id", layer.Id),
                new XElement("Name", layer.Name),
                new XElement("Version", SerializeObjectToXElement(layer.Version)), 
                new XElement(GetMetadataAsXElement(layer.Metadata)),
                GetPackagesElementAsXElement(layer));
        }

        /// <summary>
        /// Deletes the collection's maintenance checkpoint folder recursively. It does nothing when
        /// the folder is missing.
        /// </summary>
        public void ResetMaintenance(Guid collectionId)
        {
            var maintenanceCheckpointPath = $"{AMFileShare}\\{EnvironmentId}\\monitoring\\maintenance\\{collectionId}";

            if (Directory.Exists(maintenanceCheckpointPath))
            {
                Directory.Delete(maintenanceCheckpointPath, true);
            }
        }

        /// <summary>
        /// Looks for an existing media entry with the same vendor, name, version and language. If
        /// none is found, it writes a new media XML and audits a Create. If one is found,
        /// mediaInfo.Id is overwritten with the existing id. Either way the revision folder is
        /// resolved for that id.
        /// </summary>
        public string GetMediaFolder(MediaInfo mediaInfo, string pathToRevision, bool createNewMediaRevisionIfThereIsNotAny = true)
        {
            var locationMediaId = ValidateMedia(mediaInfo);

            if (locationMediaId == Guid.Empty)
            {
                var mediaXmlLocation = MediaPathResolver.GetImportedMediaXmlPath(mediaInfo.Id);
                var mediaXml = GetNewDocument();
                mediaXml.Add(GetMediaAsXElement(mediaInfo));
                var directoryOfMediaXmlLocation = Directory.GetParent(mediaXmlLocation)!.ToString();

                if (!Directory.Exists(directoryOfMediaXmlLocation))
                    Directory.CreateDirectory(directoryOfMediaXmlLocation);

                mediaXml.Save(mediaXmlLocation);

                AddAuditingRecord(mediaInfo.Id, mediaInfo.SoftwareName, "Media", ChangeType.Create, "");
            }
            else
                mediaInfo.Id = locationMediaId;

            return GetRevisionFolder(mediaInfo.Id, pathToRevision, createNewMediaRevisionIfThereIsNotAny);
        }

        /// <summary>
        /// Copies files only when a folder was resolved and the flag is true. With the flag false,
        /// GetMediaFolder returns an empty string for media that have no empty revision, and
        /// nothing is copied.
        /// </summary>
        public void AddMediaSynchronous(MediaInfo mediaInfo, string pathToRevision, bool addEmptyRevisionIfThereIsNoAny)
        {
            var mediaFolder = GetMediaFolder(mediaInfo, pathToRevision, addEmptyRevisionIfThereIsNoAny);

            if (string.IsNullOrEmpty(mediaFolder) || !addEmptyRevisionIfThereIsNoAny)
                return;

            PerformFileOperationsSynchronously(pathToRevision, mediaFolder);
        }

        /// <summary>
        /// Always allows a new revision folder, so files are copied into the latest empty revision
        /// or a new one.
        /// </summary>
        public void AddMediaSynchronous(MediaInfo mediaInfo, string pathToRevision)
        {
            var mediaFolder = GetMediaFolder(mediaInfo, pathToRevision);
            PerformFileOperationsSynchronously(pathToRevision, mediaFolder);
        }

        public void AddRevisionSynchronous(Guid mediaId, string pathToRevision)
        {
            var mediaRevisionFolder = GetRevisionFolder(mediaId, pathToRevision);
            PerformFileOperationsSynchronously(pathToRevision, mediaRevisionFolder);
        }

        /// <summary>
        /// Matches case-insensitively on all four identifying fields. Guid.Empty signals that no
        /// match was found.
        /// </summary>
        private Guid ValidateMedia(MediaInfo media)
        {
            var locationMedia = ReadMedia()
                .FirstOrDefault(m => m.Vendor.Equals(media.Vendor, StringComparison.OrdinalIgnoreCase) && m.SoftwareName.Equals(media.SoftwareName, StringComparison.OrdinalIgnoreCase) && m.Version.Equals(media.Version, StringComparison.OrdinalIgnoreCase) && m.Language.Equals(media.Language, StringComparison.OrdinalIgnoreCase));

            if (locationMedia == null)
                return Guid.Empty;

            return locationMedia.Id;
        }

        /// <summary>
        /// Reuses the highest-numbered revision when it has no files or subfolders. Otherwise it
        /// creates the next number, unless creation is disabled, in which case it returns an empty
        /// string. For example, with revisions 1, 2 and 3, where 3 is not empty, folder 4 is
        /// created; with no revisions, folder 1 is created.
        /// </summary>
        public string GetRevisionFolder(Guid mediaId, string pathToRevision, bool createNewMediaRevisionIfThereIsNotAny = true)
        {
            var mediaDirectory = MediaPathResolver.GetImportedMediaDirectoryPath(mediaId);
            var mediaRevisions = ReadRevisions(mediaDirectory);
            if (mediaRevisions.Any())
            {
                var latestRevPath = Path.Combine(mediaDirectory, mediaRevisions.Max().ToString(CultureInfo.InvariantCulture));
                if (Directory.GetFiles(latestRevPath).Length == 0 && Directory.GetDirectories(latestRevPath).Length == 0)
                    return latestRevPath;
            }

            // method should not actually create a revision on read requests, but only when an actual file is being detected (which only happens on import)
            if (!createNewMediaRevisionIfThereIsNotAny)
                return string.Empty;

            var nextRevisionNumber = mediaRevisions.Any() ? mediaRevisions.Max() + 1 : 1;
            var revisionPath = Path.Combine(mediaDirectory, nextRevisionNumber.ToString(CultureInfo.InvariantCulture));
            if (!Directory.Exists(revisionPath))
                Directory.CreateDirectory(revisionPath);

            return revisionPath;
        }

        /// <summary>
        /// Only builds the path for the given revision number; it does not check whether the folder
        /// exists.
        /// </summary>
        public string GetRevisionFolder(Guid mediaId, int revisionNo)
        {
            return Path.Combine(MediaPathResolver.GetImportedMediaDirectoryPath(mediaId), revisionNo.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Deletes the media's whole imported folder if present. The Delete audit record is written
        /// even when there was nothing to delete.
        /// </summary>
        public void DeleteMedia(MediaInfo media)
        {
            var imported = MediaPathResolver.GetImportedMediaDirectoryPath(media.Id);
            if (Directory.Exists(imported))
                Directory.Delete(imported, true);

            AddAuditingRecord(media.Id, media.SoftwareName, "Media", ChangeType.Delete, "");
        }

        /// <summary>
        /// Removes one revision folder recursively and audits it with the revision number in the
        /// object type.
        /// </summary>
        public void DeleteRevision(MediaInfo media, int revisionNo)
        {
            var directory = Path.Combine(MediaPathResolver.GetImportedMediaDirectoryPath(media.Id), revisionNo.ToString(CultureInfo.InvariantCulture));
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);

            AddAuditingRecord(media.Id, $"{media}", $"Media Revision-{revisionNo}", ChangeType.Delete, "");
        }

        private XElement GetMediaAsXElement(MediaInfo mediaInfo)
        {

            var xmlEl = new XElement("Media",
                new XElement("Vendor", mediaInfo.Vendor),
                new XElement("SoftwareName", mediaInfo.SoftwareName),
                new XElement("Language", mediaInfo.Language),
                new XElement("Version", mediaInfo.Version)
            );
            return xmlEl;
        }

        /// <summary>
        /// Sets or clears the media path stored in the media configuration XML. An empty value
        /// deletes the configuration file instead of writing it.
        /// </summary>
        public void ChangeConfigurationXmlPath(string newMediaPath)
        {
            var mediaPath = $"{AMFileShare}\\media";

            if (!Directory.Exists(mediaPath))
            {
                Directory.CreateDirectory(mediaPath);
            }

            var configPath = MediaConfigReader.GetMediaConfigurationXmlPath(AMFileShare);

            var doc = XmlUtilities.GetNewOrExistingDocument(configPath, "Configuration");
            if (string.IsNullOrEmpty(newMediaPath))
            {
                if (File.Exists(configPath))
                    File.Delete(configPath);
            }
            else
            {
                // The old MediaPath element is removed first so the document keeps a single one.
                doc.Element("Configuration")?.Element("MediaPath")?.Remove();
                doc.Element("Configuration")?.Add(new XElement("MediaPath", newMediaPath));
                doc.Save(configPath);
            }
        }
    }
}
