/*
 * Imports the contents of a zip export into the current environment, sorting entries by their
 * top-level folder (Collections/, Layers/, Packages/, Files/, Media/). A collection import
 * extracts collections, runs the layer import on the same archive path, and then runs the package
 * import. The layer import extracts layers and also imports packages. After each step the
 * environment is reloaded, and links to layers or packages that did not resolve are pruned and
 * saved. Manifest readers parse contents.xml to describe what an archive holds. The single-package
 * import sets the _doNotCreatePackageCategory flag, which makes the shared package routine skip
 * manifest category assignment. The synchronous wrappers block on the async methods with runSync
 * set to true.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BraviDor.Data.Auditing;
using BraviDor.Data.Extensions;
using BraviDor.Data.Threading;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using BraviDor.Data.Types.Import;
using BraviDor.Data.Utilities;
using PackageInfo = BraviDor.Data.Types.Import.PackageInfo;

#endregion

namespace BraviDor.Data
{
    public partial class DataManager
    {
        #region Import Multi-Selection

        /// <summary>
        /// Imports a whole collection export. It extracts Collection entries, sets the ParentId of
        /// the target collection's file, then runs the layer and package imports, which read the
        /// archive by path and by open handle. Last, it prunes dangling links from collections that
        /// have event maps. The zip stays open until every awaited step returns. The lists passed
        /// in are forwarded unchanged as exclusion lists to the nested imports. With runSync true,
        /// every nested step runs on the caller's thread.
        /// </summary>
        public async Task ImportCollectionAsyncMS(string archivePath,
                                                  Guid collectionId,
                                                  Guid parentCollectionId,
                                                  List<string> layerList,
                                                  List<string> packageList,
                                                  List<string> fileList,
                                                  AMProgress progress,
                                                  CancellationToken cancellationToken,
                                                  bool includeMedia,
                                                  bool runSync = false)
        {
            using (ZipArchive zip = ZipFile.OpenRead(archivePath))
            {
                // Entries are extracted under the central path's config folder. The collection XML
                // that is edited later is looked up under AMFileShare.
                string destination = $"{Registry.GetCentralPath()}\\{Environment.Id}\\config";
                string collectionDirectoryPath = $@"{AMFileShare}\{Environment.Id}\config\collections";
                if (!Directory.Exists(collectionDirectoryPath))
                {
                    Directory.CreateDirectory(collectionDirectoryPath);
                }

                // When the target collection already exists, each of its current children is
                // detached (Parent set to null) and saved through EditCollection before the
                // archive's collections are extracted.
                Collection collection = Environment.Collections.FirstOrDefault(c => c.Id == collectionId);
                if (collection != null)
                {
                    foreach (Collection child in Environment.Collections.Where(c => c.ParentId == collectionId))
                    {
                        child.Parent = null;
                        EditCollection(child.Id);
                    }
                }

                // The bare "Collections/" directory entry is skipped. Matching is case-sensitive.
                // ToList materialises the filter before extraction starts.
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName.StartsWith("Collections/") && e.FullName != "Collections/").ToList())
                {
                    // "Collections/" is 12 characters long, so "Collections/<id>.xml" becomes
                    // "<id>.xml". GetFileNameWithoutExtension then yields "<id>" for the audit
                    // record.
                    string zipArchiveEntryName = entry.FullName.Remove(0, 12);
                    ExtractEntryWithinDirectory(entry, destination);
                    // Guid.Parse throws when an entry's file name is not a Guid. Entries extracted
                    // before that point stay on disk.
                    AddAuditingRecord(Guid.Parse(Path.GetFileNameWithoutExtension(zipArchiveEntryName)), "Collection", "Collection", ChangeType.Create);
                }

                string collectionFilePath = Path.Combine(collectionDirectoryPath, collectionId + ".xml");
                // The ParentId is rewritten only when the collection file exists.
                // XElement.SetValue on a missing ParentId element would fail, so the file must
                // contain that element.
                if (File.Exists(collectionFilePath))
                {
                    XDocument doc = XDocument.Load(collectionFilePath);
                    doc.Root.Element("ParentId").SetValue(parentCollectionId);
                    doc.Save(collectionFilePath);
                }

                // The layer import reopens the archive from archivePath rather than reusing this
                // handle. When Packages/ entries are present, it runs the package import as part
                // of its own work.
                if (zip.Entries.Any(e => e.FullName.StartsWith("Layers/")))
                {
                    if (runSync)
                    {
                        ImportLayersMS(archivePath, layerList, packageList, fileList, includeMedia);
                    }
                    else
                    {
                        await ImportLayersAsyncMS(archivePath, layerList, packageList, fileList, progress,
                                                  cancellationToken,
                                                  includeMedia);
                    }
                }

                // This step runs whether or not the archive had layers. It reuses the open zip
                // handle and the same exclusion lists.
                if (zip.Entries.Any(e => e.FullName.StartsWith("Packages/")))
                {
                    if (runSync)
                    {
                        ImportPackagesMS(zip, packageList, fileList, progress, cancellationToken, includeMedia);
                    }
                    else
                    {
                        await ImportPackagesAsyncMS(zip, packageList, fileList, progress, cancellationToken,
                                                    includeMedia);
                    }
                }

                ReadEnvironment(EnvironmentId, true); // Get update environment after layers and packages import
                // Only collections whose EventMapId matches an entry in the reloaded EventMap are
                // pruned and saved. Other collections are left untouched.
                List<Collection> collectionsWithEventMap = Environment.Collections
                                                                      .Where(col => Environment.EventMap.Any(ev => ev.Id == col.EventMapId))
                                                                      .ToList();
                foreach (Collection showFile in collectionsWithEventMap)
                {
                    // ToList copies the matches first, so removing from showFile.Layers does not
                    // alter the sequence being enumerated. A null Layer means the link did not
                    // resolve after the reload.
                    foreach (CollectionLayer collectionLayer in showFile.Layers.Where(l => l.Layer == null).ToList())
                    {
                        showFile.Layers.Remove(collectionLayer);
                    }
                    foreach (CollectionPackage collectionPackage in showFile.Packages.Where(p => p.Package == null).ToList())
                    {
                        showFile.Packages.Remove(collectionPackage);
                    }

                    // Each qualifying collection is saved even when nothing was removed from it.
                    EditCollection(showFile.Id);
                }
            }
        }

        /// <summary>
        /// This is a workaround to resurrect sync import. This might need to be re-addressed at some point.
        /// </summary>
        /// <param name="archivePath"></param>
        /// <param name="collectionId"></param>
        /// <param name="parentCollectionId"></param>
        /// <param name="layerList"></param>
        /// <param name="packageList"></param>
        /// <param name="fileList"></param>
        /// <param name="includeMedia"></param>
        public void ImportCollectionMS(string archivePath,
                                       Guid collectionId,
                                       Guid parentCollectionId,
                                       List<string> layerList,
                                       List<string> packageList,
                                       List<string> fileList,
                                       bool includeMedia = false)
        {
            // The progress object only satisfies the async signature. Nothing outside this method
            // reads it.
            AMProgress progress = new AMProgress();
            // The call is waited for, so its errors reach the caller. It passes runSync = true so
            // the nested layer and package imports take their synchronous branches, and an
            // uncancellable token is supplied.
            ImportCollectionAsyncMS(archivePath, collectionId, parentCollectionId, layerList,
                                    packageList,
                                    fileList, progress, new CancellationToken(), includeMedia, true).GetAwaiter().GetResult();
        }


        /// <summary>
        /// Extracts Layer entries, imports packages when the archive has any, then reloads the
        /// environment and removes package links with no resolved package from every layer.
        /// layerList acts as an exclusion list, not a selection. When called from the collection
        /// import, runSync is passed through, so the package step matches the caller's mode.
        /// </summary>
        public async Task ImportLayersAsyncMS(string archivePath,
                                              List<string> layerList,
                                              List<string> packageList,
                                              List<string> fileList,
                                              AMProgress progress,
                                              CancellationToken cancellationToken,
                                              bool includeMedia,
                                              bool runSync = false)
        {
            // The archive is opened here, independently of any handle the caller holds. It is
            // disposed when the method finishes.
            using (ZipArchive zip = ZipFile.OpenRead(archivePath))
            {
                string layerDirectoryPath = $@"{AMFileShare}\{Environment.Id}\config\layers";
                string destination = $"{Registry.GetCentralPath()}\\{Environment.Id}\\config";
                // The layers folder is created under AMFileShare, while the extraction destination
                // is under the central path.
                if (!Directory.Exists(layerDirectoryPath))
                {
                    Directory.CreateDirectory(layerDirectoryPath);
                }

                List<ZipArchiveEntry> zipArchiveEntries = zip.Entries.Where(e => e.FullName.StartsWith("Layers/"))
                                                             .ToList();
                // With a non-empty layerList, an entry is kept when no list item is its suffix.
                if (layerList != null && layerList.Any())
                {
                    zipArchiveEntries = zip.Entries.Where(e => e.FullName.StartsWith("Layers/")
                                                               && layerList.All(c => !e.FullName.EndsWith(c + ".xml")))
                                           .ToList();
                }

                // The bare "Layers/" directory entry is dropped. What remains are layer files,
                // each expected to be named by a Guid.
                foreach (ZipArchiveEntry entry in zipArchiveEntries.Where(entry => entry.FullName != "Layers/")
                                                                 .ToList())
                {
                    ExtractEntryWithinDirectory(entry, destination);
                    // "Layers/" is 7 characters, so "Layers/<id>.xml" gives "<id>". That value
                    // labels the progress message and, after Guid.Parse, the audit record. A
                    // non-Guid name throws.
                    string zipArchiveEntryName = entry.FullName.Remove(0, 7);
                    // Only a message is reported here. TotalCount and CurrentCount are not touched
                    // during the layer phase.
                    progress.Report($"Extracting Layer {Path.GetFileNameWithoutExtension(zipArchiveEntryName)}");
                    AddAuditingRecord(Guid.Parse(Path.GetFileNameWithoutExtension(zipArchiveEntryName)), "Layer", "Layer", ChangeType.Create);
                }

                if (zip.Entries.Any(e => e.FullName.StartsWith("Packages/")))
                {
                    if (runSync)
                    {
                        ImportPackagesMS(zip, packageList, fileList, progress, cancellationToken, includeMedia);
                    }
                    else
                    {
                        await ImportPackagesAsyncMS(zip, packageList, fileList, progress, cancellationToken,
                                                    includeMedia);
                    }
                }

                ReadEnvironment(EnvironmentId, true); // Get update environment after packages import
                // Every layer in the reloaded environment is saved through EditLayer, including
                // layers that came from outside this archive. The inner ToList lets links be
                // removed while iterating.
                foreach (Layer layer in Environment.Layers.ToList())
                {
                    foreach (LayerPackage layerPackage in layer.Packages.Where(package => package.Package == null).ToList())
                    {
                        layer.Packages.Remove(layerPackage);
                    }
                    EditLayer(layer.Id, true);
                }
            }
        }

        /// <summary>
        /// This is a workaround to resurrect sync import. This might need to be re-addressed at some point.
        /// </summary>
        /// <param name="archivePath"></param>
        /// <param name="layerList"></param>
        /// <param name="includeMedia"></param>
        public void ImportLayersMS(string archivePath, List<string> layerList, List<string> packageList, List<string> fileList, bool includeMedia)
        {
            // Blocks on the async version with runSync true, so the nested package import runs
            // synchronously. GetResult rethrows the original exception rather than an
            // AggregateException.
            AMProgress progress = new AMProgress();
            ImportLayersAsyncMS(archivePath, layerList, packageList, fileList, progress, new CancellationToken(), includeMedia, true).GetAwaiter().GetResult();
        }


        /// <summary>
        /// The worker behind every package import. It filters Packages/ and Files/ entries by the
        /// exclusion lists, sets the progress total, and then runs four phases in order. First it
        /// extracts package entries, removing each package once from the environment and assigning
        /// categories from the manifest. Then it adds one audit record per distinct package Guid,
        /// extracts the files, and extracts the media when asked. Cancellation is checked before
        /// each entry or Guid, so a cancelled run leaves earlier extractions on disk.
        /// </summary>
        private void ImportPackagesMS(ZipArchive zip, List<string> packageExclusionList, List<string> fileExclusionList, AMProgress progress, CancellationToken cancellationToken, bool includeMedia)
        {
            // Holds the distinct package Guids in the order they were first seen. It drives both
            // the one-time removal and the audit phase, and is not related to the
            // fileExclusionList parameter.
            List<Guid> fileList = new List<Guid>();
            List<ZipArchiveEntry> entries = zip.Entries.Where(e => e.FullName.StartsWith("Packages/"))
                                               .ToList();
            if (packageExclusionList != null && packageExclusionList.Any())
            {
                // As with layers, an entry is kept when no listed item occurs in its name.
                entries = zip.Entries.Where(e => e.FullName.StartsWith("Packages/")
                                                 && packageExclusionList.All(c => !e.FullName.Contains(c)))
                             .ToList();
            }

            string packageDirectoryPath = $@"{AMFileShare}\{Environment.Id}\config\packages";
            string destination = $"{Registry.GetCentralPath()}\\{Environment.Id}\\config";
            // Media entries are extracted to the central path root, not to its config folder.
            string mediaDestination = Registry.GetCentralPath();
            if (!Directory.Exists(packageDirectoryPath))
            {
                Directory.CreateDirectory(packageDirectoryPath);
            }

            List<ZipArchiveEntry> packages = entries
                                             .Where(entry => entry.FullName != "Packages/")
                                             .ToList();

            // By default the bare "Files/" entry is excluded, compared ignoring case. With an
            // exclusion list, the filter is rebuilt and drops every entry whose full name contains
            // any listed string.
            List<ZipArchiveEntry> files = zip.Entries.Where(e => e.FullName.StartsWith("Files/")
                                                                 && !e.FullName.Equals("Files/",
                                                                                       StringComparison
                                                                                          .OrdinalIgnoreCase))
                                             .ToList();
            if (fileExclusionList != null && fileExclusionList.Any())
            {
                files = zip.Entries.Where(e => e.FullName.StartsWith("Files/")
                                               && fileExclusionList.All(c => !e.FullName.Contains(c))).ToList();
            }

            progress.Report("Calculating files to import...");
            // The package phase counts entries, and the audit phase later adds one tick per
            // distinct package Guid, so those Guids are counted here from the entries. For
            // example, 10 entries in 2 package folders, 3 files and no media give TotalCount 15.
            progress.TotalCount = packages.Count +
                                  packages.Select(e => Guid.TryParse(e.FullName.Remove(0, 9).Split('/')[0], out Guid id) ? id : Guid.Empty)
                                          .Where(id => id != Guid.Empty).Distinct().Count() +
                                  files.Count() +
                                  (
                                      includeMedia
                                          ? zip.Entries.Count(
                                              e => e.FullName.StartsWith("Media/") && !e.FullName.Equals(
                                                                                        "Media/",
                                                                                        StringComparison
                                                                                           .OrdinalIgnoreCase))
                                          : 0);
            progress.Report("Processing guids...");
            List<PackageInfo> jsonPackageInfos = new List<PackageInfo>();
            ImportedPackagesAndCategories existingPackageData = new ImportedPackagesAndCategories();
            // Category data comes from contents.xml, and reading it throws when that entry is
            // missing. That is why it is read only when there are packages. If the manifest has no
            // Packages element the package list is empty.
            if (packages.Count > 0)
            {
                existingPackageData = ReadImportedPackageCategoriesMS(zip);
                // The package list returned by the manifest is used later to look up each
                // package's category by Guid.
                jsonPackageInfos = existingPackageData.PackageInfos;
            }

            foreach (ZipArchiveEntry entry in packages)
            {
                cancellationToken.ThrowIfCancellationRequested();

                Guid importedGuid;
                // "Packages/" is 9 characters. "Packages/<id>/package.xml" becomes
                // "<id>/package.xml", and the first segment, "<id>", is parsed. On failure
                // TryParse leaves importedGuid as Guid.Empty, so the entry is still extracted but
                // not tracked.
                if (Guid.TryParse(entry.FullName.Remove(0, 9).Split('/')[0], out importedGuid))
                {
                    // The environment's copy of a package is removed only before its first entry
                    // is extracted. Later entries of the same package must not trigger another
                    // removal, which would drop files just extracted for it.
                    if (!fileList.Contains(importedGuid))
                    {
                        RemovePackageFromEnvironment(importedGuid);                        
                    }
                }

                ExtractEntryWithinDirectory(entry, destination);

                // Only entries with a Guid folder add to the audit list or get a category. A
                // top-level file under Packages/ is extracted and counted only.
                if (importedGuid != Guid.Empty)
                {
                    if (fileList.All(id => id != importedGuid))
                    {
                        fileList.Add(importedGuid);
                    }
                    // Create and copy package category directory and files for packages created from local machine
                    if (!_doNotCreatePackageCategory && jsonPackageInfos.Any())
                    {
                        PackageInfo package = jsonPackageInfos.FirstOrDefault(p => p.Package.Id == importedGuid);
                        // The category is applied once per package. That happens on its
                        // package.xml entry, matched ignoring case, and only when the manifest
                        // gives a non-empty category id.
                        if (package.Package.Id == importedGuid && package.PackageCategoryInfo.Id != Guid.Empty && entry.FullName.EndsWith("package.xml", StringComparison.OrdinalIgnoreCase))
                        {
                            SetPackageCategoryForImportedPackage(importedGuid, existingPackageData);
                        }
                    }
                }

                // Every package entry advances the count, whether or not its folder parsed as a
                // Guid. This matches the packages.Count term in TotalCount.
                progress.CurrentCount++;
                progress.Report();
            }


            progress.Report("Importing packages...");
            // One Create audit record per distinct package Guid. This phase supplies the
            // distinct-Guid term of TotalCount.
            foreach (Guid guid in fileList)
            {
                cancellationToken.ThrowIfCancellationRequested();

                AddAuditingRecord(guid, "Package", "Package", ChangeType.Create);

                progress.CurrentCount++;
                progress.Report();
            }

            progress.Report("Importing files and folders...");
            // Files go to the config destination with their Files/ prefix kept as part of the
            // entry path.
            foreach (ZipArchiveEntry entry in files)
            {
                cancellationToken.ThrowIfCancellationRequested();

                ExtractEntryWithinDirectory(entry, destination);

                progress.CurrentCount++;
                progress.Report();
            }
            if (includeMedia)
            {
                // The filter here matches the one used for TotalCount. When includeMedia is false,
                // the media term was 0 and this loop is skipped.
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName.StartsWith("Media/")
                                                                         && !e.FullName.Equals("Media/", StringComparison.OrdinalIgnoreCase))
                                                     .ToList())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    ExtractEntryWithinDirectory(entry, mediaDestination);
                    progress.CurrentCount++;
                    progress.Report($"Extracting media file {entry.Name} - ");
                }
            }
            progress.Report("Finished importing");
        }


        /// <summary>
        /// Imports one package archive and writes packageCategoryId into its Package.xml. An
        /// archive with any entry starting with "Packages" goes through the bulk routine. Otherwise
        /// the archive is treated as a substitution: the package's own folder goes to the packages
        /// directory and other entries go to the files directory. Afterwards the package's
        /// Package.xml under AMFileShare is updated, audited when substituted, and the globals and
        /// packages are reloaded.
        /// </summary>
        public async Task ImportPackageAsyncMS(string packageArchivePath,
                                               List<string> fileList,
                                               string packageIdString,
                                               string packageCategoryId,
                                               AMProgress progress,
                                               CancellationToken cancellationToken,
                                               bool includeMedia,
                                               bool runSync = false)
        {
            // A supplied category id raises the flag, so the bulk routine skips assigning
            // categories from contents.xml. The category written below from the parameter then
            // applies.
            _doNotCreatePackageCategory = !string.IsNullOrEmpty(packageCategoryId);

            try
            {
                //First check if this is new package import or import to substitute. Only xml file will exist for
                //existing package. If package files exist, then this is a new package
                bool newPackageImport;
                using (ZipArchive zip = ZipFile.OpenRead(packageArchivePath))
                {
                    // The prefix has no trailing slash, so any entry name starting with "Packages"
                    // selects the bulk path.
                    newPackageImport = zip.Entries.Any(e => e.FullName.StartsWith("Packages"));
                    if (newPackageImport)
                    {
                        if (runSync)
                        {
                            ImportPackagesMS(zip, null, fileList, progress, cancellationToken, includeMedia);
                        }
                        else
                        {
                            // The zip is opened by the using block above. Awaiting here keeps it
                            // open until the background import ends.
                            await Task.Run(() => ImportPackagesAsyncMS(zip, null, fileList, progress,
                                                                       cancellationToken,
                                                                       includeMedia),
                                           cancellationToken);
                        }
                    }
                    else
                    {
                        string packageDirectoryPath = $@"{AMFileShare}\{Environment.Id}\config\packages";
                        string fileDestination = $"{Registry.GetCentralPath()}\\{Environment.Id}\\config\\files";
                        if (!Directory.Exists(packageDirectoryPath))
                        {
                            Directory.CreateDirectory(packageDirectoryPath);
                        }
                        foreach (ZipArchiveEntry entry in zip.Entries)
                        {
                            // An entry such as "<id>/Package.xml" lands at
                            // packages\<id>\Package.xml. That is the path read below.
                            if (entry.FullName.StartsWith(packageIdString))
                            {
                                ExtractEntryWithinDirectory(entry, packageDirectoryPath);
                            }
                            else
                            {
                                // contents.xml is the manifest and is never extracted. Every other
                                // entry outside the package folder goes to the files folder.
                                if (entry.FullName != "contents.xml")
                                {
                                    if (fileList != null && fileList.Any())
                                    {
                                        // An entry is extracted once, when it ends with no list item.
                                        if (fileList.All(file => !entry.FullName.EndsWith(file)))
                                        {
                                            ExtractEntryWithinDirectory(entry, fileDestination);
                                        }
                                    }
                                    else
                                    {
                                        ExtractEntryWithinDirectory(entry, fileDestination);
                                    }
                                }
                            }
                        }
                    }
                }

                // Update Package.xml with package category
                string packageFilePath = $@"{AMFileShare}\{Environment.Id}\config\packages\{packageIdString}\Package.xml";
                // Package.xml must exist under packageIdString after either branch, otherwise Load
                // throws.
                XDocument xDoc = XDocument.Load(packageFilePath);
                XElement packageElement = xDoc.Root;

                // The category element must already exist in the file. An empty or missing
                // packageCategoryId writes an empty value.
                packageElement.Element("PackageCategoryId").SetValue(packageCategoryId ?? string.Empty);
                xDoc.Save(packageFilePath);


                // The Name element only labels the audit record. When it is missing, an empty
                // string is used.
                XElement packageIdElement = packageElement.Element("Name");

                // New imports already receive their audit records in the bulk routine's audit
                // phase. Substitutions get one here. new Guid throws a FormatException when
                // packageIdString is not in Guid format.
                if (!newPackageImport)
                {
                    //Let machines know that this package has been imported.
                    AddAuditingRecord(new Guid(packageIdString), packageIdElement?.Value ?? "", "Package",
                                      ChangeType.Create);
                }

                // The reload runs after Package.xml is saved, so the in-memory packages carry the
                // new category.
                ReadGlobalVariables();
                ReadPackages(); //Get environment after package import

                progress.Report("Checking package file structure");
                CheckFilesStructure();
            }
            finally
            {
                // The flag is reset, after a failure too, so later bulk imports assign categories
                // from the manifest again.
                _doNotCreatePackageCategory = false;
            }
        }


        /// <summary>
        /// Moves the synchronous package import onto the thread pool. The token passed to Task.Run
        /// only stops a run that has not started yet. Once running, the worker checks the token
        /// before each entry.
        /// </summary>
        private async Task ImportPackagesAsyncMS(ZipArchive zip,
                                                 List<string> packageExclusionList,
                                                 List<string> fileExclusionList,
                                                 AMProgress progress,
                                                 CancellationToken cancellationToken,
                                                 bool includeMedia)
        {
            await Task.Run(() =>
            {
                ImportPackagesMS(zip, packageExclusionList, fileExclusionList, progress, cancellationToken,
                                 includeMedia);
            }, cancellationToken);
        }


        /// <summary>
        /// Resolves where an entry would land and throws InvalidDataException if that lies outside
        /// destination, before any extraction happens. An empty or null destination resolves to the
        /// current directory.
        /// </summary>
        private static void ExtractEntryWithinDirectory(ZipArchiveEntry entry, string destination)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(destination) ? "." : destination);
            // The trailing separator makes the prefix test match whole folders. Without it, a
            // target in a sibling such as "config2" would pass a check against "config".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FullName));
            // With base C:\c\env\config\, the entry "Layers/../../x.xml" resolves to
            // C:\c\env\x.xml. That path lacks the prefix, so the method throws. The comparison
            // ignores case.
            if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"Archive entry '{entry.FullName}' points outside the destination folder.");
            }

            entry.Extract(destination, true);
        }


        /// <summary>
        /// Reads contents.xml from an open archive and returns its package entries plus category
        /// data. A missing manifest, unreadable XML or any other failure is written to the console
        /// and rethrown as a generic Exception. When the manifest has a Packages element with no
        /// Package child, the package list is empty.
        /// </summary>
        private ImportedPackagesAndCategories ReadImportedPackageCategoriesMS(ZipArchive zip)
        {
            //Use parse package categories and package xml files to get imported package ids
            ImportedPackagesAndCategories importedPackageCategories;
            try
            {
                using (Stream contentsFileStream = zip.Entries.First(e => e.FullName.Equals("contents.xml", StringComparison.OrdinalIgnoreCase))
                                                      .Open())
                {
                    XElement contentsElement = XDocument.Load(contentsFileStream).Root;
                    XElement packagesElement = contentsElement?.Element("Packages");
                    if (packagesElement == null)
                    {
                        // Without a Packages element, categories are still read from the manifest
                        // root.
                        return new ImportedPackagesAndCategories { PackageInfos = new List<PackageInfo>(), Categories = GetPackageCategoryInfo(contentsElement) };
                    }
                    importedPackageCategories = new ImportedPackagesAndCategories
                    {
                        PackageInfos = new List<PackageInfo>(packagesElement.Element("Package") == null
                                                                          ? new List<PackageInfo>()
                                                                          : GetPackageInfo(packagesElement
                                                                                              .Elements("Package"))),
                        Categories = GetPackageCategoryInfo(contentsElement)
                    };

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw new Exception("Problem encountered while reading archive file.");
            }

            return importedPackageCategories;
        }


        /// <summary>
        /// Builds the import picker's view of an archive from contents.xml. It produces id/name
        /// pairs for collections and layers, passing in the ids already in the environment, and a
        /// package list. When the manifest has no Collections, Layers or Packages element, the root
        /// itself is parsed as one package description. A missing archive throws before opening.
        /// Any later failure is logged to the console and rethrown with a generic message.
        /// </summary>
        public ImportInfo ReadImportManifestMS(string inputPath)
        {
            if (!File.Exists(inputPath))
            {
                throw new Exception("Archive file could not be read.");
            }

            ImportInfo importInfo;
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(inputPath))
                {
                    using (Stream contentsFileStream = zip.Entries.First(e => e.FullName.Equals("contents.xml",
                                                                                                 StringComparison
                                                                                                    .OrdinalIgnoreCase))
                                                          .Open())
                    {
                        XElement contentsElement = XDocument.Load(contentsFileStream).Root;
                        XElement collectionsElement = contentsElement?.Element("Collections");
                        XElement layersElement = contentsElement?.Element("Layers");
                        XElement packagesElement = contentsElement?.Element("Packages");
                        bool isOnlyPackages = collectionsElement == null && layersElement == null && packagesElement == null;
                        XElement collectionElement = collectionsElement?.Element("Collection");
                        XElement layerElement = layersElement?.Element("Layer");
                        XElement packageElement = packagesElement?.Element("Package");
                        // Presence is tested with the first Collection child. An empty Collections
                        // element yields an empty list rather than a call to GetIdNamePair.
                        IEnumerable<IdNamePair> collectionPairs = collectionElement == null
                                                           ? new List<IdNamePair>()
                                                           : GetIdNamePair(
                                                               collectionsElement.Elements("Collection"),
                                                               Environment.Collections
                                                                          .Select(c => c.Id.ToString())
                                                                          .ToList());
                        List<IdNamePair> collections = new List<IdNamePair>(collectionPairs);

                        IEnumerable<IdNamePair> layerPairs = layerElement == null
                                                            ? new List<IdNamePair>()
                                                            : GetIdNamePair(layersElement.Elements("Layer"),
                                                                            Environment.Layers
                                                                                       .Select(l => l.Id.ToString())
                                                                                       .ToList());
                        List<IdNamePair> layers = new List<IdNamePair>(layerPairs);

                        // A Packages element with no Package child gives an empty list, unless all
                        // three sections are missing. In that case the single root element is
                        // passed to GetPackageInfo instead.
                        IEnumerable<PackageInfo> packageInfos = packageElement == null
                                                             ? (isOnlyPackages == false
                                                                    ? (IEnumerable<PackageInfo>)
                                                                    new List<PackageInfo>()
                                                                    : GetPackageInfo(new List<XElement>
                                                                                     {
                                                                                         contentsElement
                                                                                     }.AsEnumerable()))
                                                             : GetPackageInfo(packagesElement.Elements("Package"));
                        // The lists are copied into new List instances. The fourth ImportInfo
                        // argument is always null here.
                        importInfo = new ImportInfo(collections, layers, new List<PackageInfo>(packageInfos), null);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw new Exception("Problem encountered while reading archive file.");
            }

            return importInfo;
        }

        #endregion
        /// <summary>
        /// Awaits ImportCollectionFromRemoteExport with the same arguments and adds no work of its
        /// own.
        /// </summary>
        public async Task ImportRemoteExport(string archivePath, AMProgress progress, CancellationToken cancellationToken)
        {
            await ImportCollectionFromRemoteExport(archivePath, progress, cancellationToken);
        }
    }
}
