using BraviDor.Data.Auditing;
using BraviDor.Data.Extensions;
using BraviDor.Data.Threading;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using BraviDor.Data.Types.Import;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BraviDor.Data
{
    public partial class DataManager : DataReader
    {
        /// <summary>
        /// Imports a folder directory to the environment dir for use with packages and variables
        /// </summary>
        /// <param name="localFolderPath">The path to the folder you would like to import</param>
        /// <param name="packageGuid">The guid of the package the folder should be inside (leave null if universal)</param>
        /// <param name="folderId">The Id you want this folder's Id to be in AM (if not defined, a random Guid will be created)</param>
        /// <returns>An ImportedFolder object containing the contents of the folder and some metadata</returns>
        public ImportedFolder ImportFolder(string localFolderPath, Guid packageGuid, Guid folderId)
        {
            CheckLicense();

            // An empty folderId gets a new Guid. The zip is named "{folder}.{id}.zip", so imports
            // of folders with the same name do not collide.
            ImportedFolder directory = new ImportedFolder { Id = folderId == Guid.Empty ? Guid.NewGuid() : folderId, Name = Path.GetFileName(localFolderPath) };

            string destination = "";

            //If the folder is universal (environment folders) or package specific
            if (packageGuid == Guid.Empty)
            {
                string folderConfigLocation = $"{AMFileShare}\\{Environment.Id}\\config\\files";
                if (!Directory.Exists(folderConfigLocation))
                    Directory.CreateDirectory(folderConfigLocation);

                destination = $"{AMFileShare}\\{Environment.Id}\\config\\files\\{directory.Name}.{directory.Id}.zip";
            }
            else
            {
                string path = $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{packageGuid}\\Files";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                //Set folder packageGuid
                directory.PackageGuid = packageGuid;

                destination = $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{packageGuid}\\Files\\{directory.Name}.{directory.Id}.zip";
            }

            //Create zip
            using (Ionic.Zip.ZipFile zipFile = new Ionic.Zip.ZipFile())
            {
                zipFile.AddDirectory(localFolderPath);

                // Saving over an existing destination file replaces it.
                zipFile.Save(destination);
            }

            return directory;
        }


        /// <summary>
        /// Reads a zip archive and all its collections and expands them in the environment directory.
        /// </summary>
        /// <param name="archivePath">The path to the archive file</param>
        /// <param name="collectionId">The Guid of the collection to read</param>
        /// <param name="parentCollectionId">The Guid of the new parent to set the collection to after import</param>
        /// <param name="layerList">A list of layer guids to exclude from the import</param>
        /// <param name="packageList">A list of package guids to exclude from the import</param>
        /// <param name="fileList">A list of file guids to exclude from the import</param>
        /// <param name="progress">A progress handler to use for reporting</param>
        /// <param name="cancellationToken">A cancellation token to use for asynchronous tasks</param>
        public async Task ImportCollectionAsync(string archivePath, Guid collectionId, Guid parentCollectionId, List<string> layerList, List<string> packageList, 
            List<string> fileList, AMProgress progress, CancellationToken cancellationToken, bool includeMedia, bool runSync = false)
        {
            Ionic.Zip.ZipFile zip = null;
            
            bool fromMSOSX = false;
            // Any failure to read the archive with DotNetZip sends the import to the MS variant,
            // which then handles the whole import.
            try
            {
                zip = Ionic.Zip.ZipFile.Read(archivePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                fromMSOSX = true;
            }

            if (fromMSOSX == true)
            {
                await ImportCollectionAsyncMS(archivePath, collectionId, parentCollectionId, layerList, packageList, fileList, progress, cancellationToken, includeMedia, runSync);
                return;
            }

            using (zip)
            {
                string importCollectionLocation;

                string configLocation = $@"{Registry.GetCentralPath()}\{Environment.Id}\config";
                string collectionConfigLocation = $@"{AMFileShare}\{Environment.Id}\config\collections";

                if (!Directory.Exists(collectionConfigLocation))
                    Directory.CreateDirectory(collectionConfigLocation);

                //If the collection exists, detach its child collections
                if (Environment.Collections.FirstOrDefault(c => c.Id == collectionId) != null)
                {
                    foreach (var collection in Environment.Collections.Where(c => c.ParentId == collectionId))
                    {
                        collection.Parent = null;
                        EditCollection(collection.Id);
                    }
                }

                //Extract all collections
                foreach (var entry in zip.Entries.Where(e => e.FileName.StartsWith("Collections/")).Where(e => e.FileName != @"Collections/").ToList())
                {
                    // Removes the 12-character "Collections/" prefix, leaving for example
                    // "{guid}.xml". The file name must parse as a Guid, otherwise Guid.Parse
                    // throws after the entry has already been extracted.
                    string newCollectionFile = entry.FileName.Remove(0, 12);
                    ExtractEntryWithinFolder(entry, configLocation);

                    AddAuditingRecord(Guid.Parse(Path.GetFileNameWithoutExtension(newCollectionFile)), "Collection", "Collection", ChangeType.Create, "");
                }

                //Set the file path for the collection,xml file to edit
                importCollectionLocation = Path.Combine(collectionConfigLocation, collectionId.ToString() + ".xml");

                //Load the collection.xml file and set the parentId
                if (File.Exists(importCollectionLocation))
                {
                    System.Xml.Linq.XDocument newCollection = System.Xml.Linq.XDocument.Load(importCollectionLocation);

                    //Set the collection parentId
                    newCollection.Root.Element("ParentId").SetValue(parentCollectionId);

                    //Save the new collection
                    newCollection.Save(importCollectionLocation);
                }

                //Import Layers in collection
                if (zip.Entries.Any(e => e.FileName.StartsWith(@"Layers/")))
                {
                    if (runSync)
                    {
                        ImportLayers(archivePath, layerList, packageList, fileList, includeMedia);
                    }
                    else
                    {
                        await ImportLayersAsync(archivePath, layerList, packageList, fileList, progress, cancellationToken, includeMedia);
                    }
                }

                //Import Packages in collection
                if (zip.Entries.Any(e => e.FileName.StartsWith(@"Packages/")))
                {
                    if (runSync)
                    {
                        ImportPackages(zip, packageList, fileList, progress, cancellationToken, includeMedia);
                    }
                    else
                    {
                        await ImportPackagesAsync(zip, packageList, fileList, progress, cancellationToken, includeMedia);
                    }
                }

                // The environment is re-read so that the references below resolve against the
                // newly extracted collections, layers and packages.
                ReadEnvironment(EnvironmentId, true);

                //Find the any orphaned layers and packages (because this is a sync import)
                foreach (Collection c in Environment.Collections.Where(col => Environment.EventMap.Any(ev => ev.Id == col.EventMapId)).ToList())
                {
                    foreach (CollectionLayer l in c.Layers.Where(l => l.Layer == null).ToList())
                    {
                        c.Layers.Remove(l);
                    }
                    foreach (CollectionPackage p in c.Packages.Where(p => p.Package == null).ToList())
                    {
                        c.Packages.Remove(p);
                    }

                    EditCollection(c.Id);
                }
            }
        }

        /// <summary>
        /// Reads a zip file collections and exports them in the environment directory
        /// </summary>
        /// <param name="archivePath"></param>
        /// <param name="collectionId"></param>
        /// <param name="parentCollectionId"></param>
        /// <param name="layerList"></param>
        /// <param name="packageList"></param>
        /// <param name="fileList"></param>
        public void ImportCollection(string archivePath, Guid collectionId, Guid parentCollectionId, List<string> layerList, List<string> packageList, List<string> fileList, bool includeMedia = false)
        {
            AMProgress progress = new AMProgress();
            // The async method runs with runSync set to true and is waited for, so its errors
            // reach the caller.
            ImportCollectionAsync(archivePath, collectionId, parentCollectionId, layerList, packageList, fileList, progress, default, includeMedia, true).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Imports a set of layers with dependencies from an archive file.
        /// To import everything from an archive make a HashSet and pass it in.
        /// </summary>
        /// <param name="archivePath">The path to the file</param>
        /// <param name="layerList">The list of guids to import</param>
        /// <param name="progress"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task ImportLayersAsync(string archivePath, List<string> layerList, List<string> packageList, List<string> fileList, AMProgress progress, CancellationToken cancellationToken, bool includeMedia, bool runSync = false)
        {
            Ionic.Zip.ZipFile zip = null;

            bool fromMSOSX = false;
            // Any failure to read the archive with DotNetZip sends the import to the MS variant,
            // which then handles the whole import.
            try
            {
                zip = Ionic.Zip.ZipFile.Read(archivePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                fromMSOSX = true;
            }

            if (fromMSOSX == true)
            {
                await ImportLayersAsyncMS(archivePath, layerList, packageList, fileList, progress, cancellationToken, includeMedia, runSync);
                return;
            }

            using (zip)
            {
                //Create the layer directory if it doesn't exist
                string layerDirectory = $@"{AMFileShare}\{Environment.Id}\config\layers";
                string environmentConfigLocation = $@"{Registry.GetCentralPath()}\{Environment.Id}\config";

                if (!Directory.Exists(layerDirectory))
                    Directory.CreateDirectory(layerDirectory);

                //Now create exclusion lists for import management

                //Get all layer entries if exclusion list doesn't exist
                List<Ionic.Zip.ZipEntry> layerEntries = zip.Entries.Where(e => e.FileName.StartsWith(@"Layers/")).ToList();

                //If there are exclusions, get all layers except the ones on the list
                if (layerList != null && layerList.Any())
                {
                    // An entry is kept when its name ends with none of the listed ids plus ".xml".
                    layerEntries = zip.Entries.Where(e => e.FileName.StartsWith(@"Layers/") && layerList.All(c => !e.FileName.EndsWith(c + ".xml"))).ToList();
                }

                //Extract layers
                foreach (Ionic.Zip.ZipEntry entry in layerEntries.Where(entry => entry.FileName != @"Layers/").ToList())
                {
                    ExtractEntryWithinFolder(entry, environmentConfigLocation);

                    // Removes the 7-character "Layers/" prefix. As with collections, the remaining
                    // file name must be a Guid or Guid.Parse throws.
                    string newLayerFileName = entry.FileName.Remove(0, 7);
                    progress.Report("Extracting Layer " + Path.GetFileNameWithoutExtension(newLayerFileName), false);

                    AddAuditingRecord(Guid.Parse(Path.GetFileNameWithoutExtension(newLayerFileName)), "Layer", "Layer", ChangeType.Create, "");
                }

                //Import packages in layers
                if (zip.Entries.Any(e => e.FileName.StartsWith(@"Packages/")))
                {
                    if (runSync)
                    {
                        ImportPackages(zip, packageList, fileList, progress, cancellationToken, includeMedia);
                    }
                    else
                    {
                        await ImportPackagesAsync(zip, packageList, fileList, progress, cancellationToken, includeMedia);
                    }
                }

                // The environment is re-read so that layer package references resolve against the
                // extracted packages before orphaned ones are dropped.
                ReadEnvironment(EnvironmentId, true);

                //Find the any orphaned layers and packages (because this is a sync import)
                foreach (Layer lay in Environment.Layers.ToList())
                {
                    foreach (LayerPackage p in lay.Packages.Where(package => package.Package == null).ToList())
                    {
                        lay.Packages.Remove(p);
                    }

                    // Every layer is saved, including layers with nothing removed.
                    EditLayer(lay.Id, true);
                }
            }
        }

        public void ImportLayers(string archivePath, List<string> layerList, List<string> packageList, List<string> fileList, bool includeMedia)
        {
            AMProgress progress = new AMProgress();
            // The synchronous wrapper waits for the import the same way as ImportCollection.
            ImportLayersAsync(archivePath, layerList, packageList,fileList, progress, default, includeMedia, true).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Imports a set of packages with dependencies from an archive file.
        /// To import everything in an archive file, make a HashSet and pass it in.
        /// </summary>
        /// <param name="zip">The zip file containing the packages.</param>
        /// <param name="packageExclusionList">A list of packageId's to exclude</param>
        /// <param name="fileExclusionList">A list of fileId's to exclude</param>
        /// <param name="progress">A handler for progress reporting</param>
        /// <param name="cancellationToken">A CancellationToken for synchronous use</param>
        /// <param name="includeMedia">includeMedia</param>
        private void ImportPackages(Ionic.Zip.ZipFile zip, List<string> packageExclusionList, List<string> fileExclusionList, AMProgress progress, CancellationToken cancellationToken, bool includeMedia)
        {
            string packageConfigDirectory = $@"{AMFileShare}\{Environment.Id}\config\packages";
            string environmentConfigLocation = $@"{Registry.GetCentralPath()}\{Environment.Id}\config";
            // Media entries are extracted under the central path itself rather than under the
            // environment config folder.
            string mediaLocation = Registry.GetCentralPath();

            if (!Directory.Exists(packageConfigDirectory))
                Directory.CreateDirectory(packageConfigDirectory);

            //Reference all package entries if exclusion list doesn't exist
            List<Ionic.Zip.ZipEntry> packageEntries = zip.Entries.Where(e => e.FileName.StartsWith(@"Packages/")).ToList();

            if (packageExclusionList != null && packageExclusionList.Any())
            {
                // An entry is kept when it contains none of the ids in the list.
                packageEntries = zip.Entries.Where(e => e.FileName.StartsWith(@"Packages/") && packageExclusionList.All(c => !e.FileName.Contains(c))).ToList();
            }

            //Reference a list for all the packages that are being imported
            List<Guid> uniquePackages = new List<Guid>();

            List<Ionic.Zip.ZipEntry> packageEntriesToDownload = packageEntries.Where(entry => entry.FileName != @"Packages/").ToList();

            //Get all the files
            List<Ionic.Zip.ZipEntry> filesToDownload = zip.Entries.Where(e => e.FileName.StartsWith(@"Files/") && !e.FileName.Equals(@"Files/", StringComparison.OrdinalIgnoreCase)).ToList();
            if (fileExclusionList != null && fileExclusionList.Any())
            {
                foreach (string exclusion in fileExclusionList)
                {
                    // Exclusion matches by substring, so an id removes every file entry whose path
                    // contains it.
                    filesToDownload.RemoveAll(t => t.FileName.Contains(exclusion));
                }
            }

            progress.Report("Calculating files to import...", false);
            // uniquePackages is still empty at this point, so it adds nothing. The total counts
            // package entries, file entries and, when media is included, media entries; the audit
            // loop does not increment CurrentCount.
            progress.TotalCount = packageEntriesToDownload.Count + uniquePackages.Count() + filesToDownload.Count + (includeMedia ? zip.Entries.Count(e => e.FileName.StartsWith(@"Media/") && !e.FileName.Equals(@"Media/", StringComparison.OrdinalIgnoreCase)) : 0);

            progress.Report("Processing guids...", false);
            var packagesAndCategories = new ImportedPackagesAndCategories();

            if (packageEntriesToDownload.Count > 0)
            {
                // Category info is read only when there are packages to extract; otherwise it
                // stays empty and the category step is skipped.
                packagesAndCategories = ReadImportedPackageCategories(zip);
            }

            //Extract packages in
            foreach (Ionic.Zip.ZipEntry entry in packageEntriesToDownload)
            {
                //Check on cancellation
                cancellationToken.ThrowIfCancellationRequested();

                Guid importedGuid;
                //If the Guid is different to the other ones that's already extracted, delete the other version
                if (Guid.TryParse(entry.FileName.Remove(0, 9).Split('/')[0], out importedGuid))
                {
                    //Get information on the guid of the package and remove the other versions

                    if (!uniquePackages.Contains(importedGuid))
                    {
                        RemovePackageFromEnvironment(importedGuid);
                    }
                }

                //Extract zip file
                ExtractEntryWithinFolder(entry, environmentConfigLocation);

                // If the first segment is not a Guid, TryParse leaves importedGuid empty, so the
                // entry is extracted without category handling or an audit record.
                if (importedGuid != Guid.Empty)
                {
                    if (uniquePackages.All(id => id != importedGuid))
                    {
                        uniquePackages.Add(importedGuid);
                    }

                    //Re-assign package category if new import
                    if (!_doNotCreatePackageCategory)
                    {
                        if (packagesAndCategories.PackageInfos.Any())
                        {
                            //Get package info
                            if (packagesAndCategories.PackageInfos.FirstOrDefault(p => p.Package.Id == importedGuid).PackageCategoryInfo.Id != Guid.Empty && entry.FileName.EndsWith("package.xml", StringComparison.OrdinalIgnoreCase))
                            {
                                SetPackageCategoryForImportedPackage(importedGuid, packagesAndCategories);
                            }
                        }
                    }
                }

                progress.CurrentCount++;
                progress.Report(false);
            }

            progress.Report("Importing packages...", false);
            //Add auditing records
            foreach (Guid id in uniquePackages)
            {
                cancellationToken.ThrowIfCancellationRequested();

                AddAuditingRecord(id, "Package", "Package", ChangeType.Create, "");

                progress.Report(false);
            }

            progress.Report("Importing files and folders...", false);
            //Extract Files and folders in
            foreach (Ionic.Zip.ZipEntry entry in filesToDownload)
            {
                //Check on cancellation
                cancellationToken.ThrowIfCancellationRequested();

                ExtractEntryWithinFolder(entry, environmentConfigLocation);

                progress.CurrentCount++;
                progress.Report(false);
            }

            if (includeMedia)
            {
                var mediaToDownload = zip.Entries.Where(e => e.FileName.StartsWith("Media/") && !e.FileName.Equals(@"Media/", StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (Ionic.Zip.ZipEntry entry in mediaToDownload)
                {
                    //Check on cancellation
                    cancellationToken.ThrowIfCancellationRequested();

                    ExtractEntryWithinFolder(entry, mediaLocation);

                    progress.CurrentCount++;
                    progress.Report("Extracting media file " + entry.FileName + " - ", false);
                }
            }

            progress.Report("Finished importing", false);
        }

        /// <summary>
        /// Imports a package from an archive to the environment, overwrites layers in staging but not in live.
        /// </summary>
        /// <param name="packageArchivePath">The path to the package archive file</param>
        /// <param name="packageIdString">The package id to import</param>
        /// <param name="packageCategoryId">The chosen destination package category id to import into (unless the archive contains a category that doesn't exist in the target environment)</param>
        /// <param name="progress"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="fileList"></param>
        /// <returns></returns>
        public async Task ImportPackageAsync(string packageArchivePath, List<string> fileList, string packageIdString, string packageCategoryId, AMProgress progress, CancellationToken cancellationToken, bool includeMedia, bool runSync = false)
        {
            Ionic.Zip.ZipFile zip = null;

            bool fromMSOSX = false;
            // Any failure to read the archive with DotNetZip sends the import to the MS variant,
            // which then handles the whole import. _doNotCreatePackageCategory is not set on that
            // path.
            try
            {
                zip = Ionic.Zip.ZipFile.Read(packageArchivePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                fromMSOSX = true;
            }

            if (fromMSOSX == true)
            {
                await ImportPackageAsyncMS(packageArchivePath, fileList, packageIdString, packageCategoryId, progress, cancellationToken, includeMedia, runSync);
                return;
            }

            // A caller-supplied category turns off category creation in ImportPackages until the
            // reset at the end, which also runs after an exception.
            _doNotCreatePackageCategory = !string.IsNullOrEmpty(packageCategoryId);

            try
            {
                if (!_doNotCreatePackageCategory)
                {
                    ImportInfo importInfo = ReadImportManifest(packageArchivePath);

                    // packageIdString must be a valid Guid and the package must be in the manifest,
                    // otherwise this line or the next throws.
                    PackageInfo packageEntry = importInfo.Packages.FirstOrDefault(p => p.Package.Id == new Guid(packageIdString));

                    //If this is a new import and the package being imported contains a category that doesn't exist in the target environment, it should create it.
                    if (packageEntry.PackageCategoryInfo.Id != Guid.Empty)
                    {
                        packageCategoryId = packageEntry.PackageCategoryInfo.Id == Guid.Empty ? string.Empty : packageEntry.PackageCategoryInfo.Id.ToString();
                    }
                }

                //Check if this is a new import of if it's an update
                bool newPackageImport;
                using (zip)
                {
                    // An archive containing "Packages" entries goes through the full package import.
                    // Otherwise entries are treated as a bare package folder whose paths begin with
                    // the package id.
                    newPackageImport = zip.Entries.Any(e => e.FileName.StartsWith("Packages"));

                    if (newPackageImport)
                    {
                        if (runSync)
                        {
                            ImportPackages(zip, null, fileList, progress, cancellationToken, includeMedia);
                        }
                        else
                        {
                            await Task.Run(() => ImportPackagesAsync(zip, null, fileList, progress, cancellationToken, includeMedia), cancellationToken);
                        }
                    }
                    else
                    {
                        string packageConfigLocation = $@"{AMFileShare}\{Environment.Id}\config\packages";
                        string filesConfigLocation = $@"{Registry.GetCentralPath()}\{Environment.Id}\config\files";

                        if (!Directory.Exists(packageConfigLocation))
                            Directory.CreateDirectory(packageConfigLocation);

                        //Extract all packages and files in zip file
                        foreach (Ionic.Zip.ZipEntry entry in zip.Entries)
                        {
                            if (entry.FileName.StartsWith(packageIdString))
                            {
                                ExtractEntryWithinFolder(entry, packageConfigLocation);
                            }
                            else
                            {
                                if (entry.FileName != @"contents.xml")
                                {
                                    if (fileList != null && fileList.Any())
                                    {
                                        //Extract files that no listed name/path within zip excludes
                                        if (fileList.All(fileId => !entry.FileName.EndsWith(fileId)))
                                        {
                                            ExtractEntryWithinFolder(entry, filesConfigLocation);
                                        }
                                    }
                                    else
                                    {
                                        ExtractEntryWithinFolder(entry, filesConfigLocation);
                                    }
                                }
                            }
                        }
                    }
                }

                // Package.xml must exist after extraction. An empty packageCategoryId counts as no
                // target category.
                string packageFileName = $@"{AMFileShare}\{Environment.Id}\config\packages\{packageIdString}\Package.xml";
                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(packageFileName);

                System.Xml.Linq.XElement rootElement = doc.Root;
                System.Xml.Linq.XElement packageCategoryElement = rootElement.Element("PackageCategoryId");

                //If no target category is given, keep the package's own category only when it exists in the environment
                if (rootElement != null && (string.IsNullOrEmpty(packageCategoryId) || Guid.Parse(packageCategoryId) == Guid.Empty) && packageCategoryElement != null)
                {
                    Guid pkgcategoryidGuid;
                    if (Guid.TryParse(packageCategoryElement.Value, out pkgcategoryidGuid) && pkgcategoryidGuid != Guid.Empty)
                    {
                        //Check if package category exists
                        PackageCategory pkgCategory = Environment.PackageCategories.FirstOrDefault(pcat => pcat.Id == pkgcategoryidGuid);
                        if (pkgCategory is null)
                        {
                            //Set new package category as root as it doesn't exist
                            rootElement.Element("PackageCategoryId").SetValue(packageCategoryId ?? string.Empty);
                        }
                    }
                    else
                    {
                        rootElement.Element("PackageCategoryId").SetValue(packageCategoryId ?? string.Empty);
                    }
                }
                else
                {
                    //This overwrites existing category settings and always uses the settings from the target for an existing package. This can't be used when assigning new packages.
                    rootElement.Element("PackageCategoryId").SetValue(packageCategoryId ?? string.Empty);
                }

                doc.Save(packageFileName);

                System.Xml.Linq.XElement nameElement = rootElement.Element("Name");

                if (!newPackageImport)
                    AddAuditingRecord(new Guid(packageIdString), nameElement != null ? nameElement.Value : "", "Package", ChangeType.Create, "");

                ReadGlobalVariables();

                ReadPackages();

                progress.Report("Checking package file structure", false);
                CheckFilesStructure();
            }
            finally
            {
                // Resets the flag, after a failure too, so that later ImportPackages calls create
                // categories again.
                _doNotCreatePackageCategory = false;
            }
        }

        /// <summary>
        /// An asynchronous task to import packages in a zip archive.
        /// </summary>
        /// <param name="zip">The zip archive to interact with.</param>
        /// <param name="packageExclusionList">A list of package id's to exclude from the import</param>
        /// <param name="fileExclusionList">A list of file id's to exclude from the import</param>
        /// <param name="progress">A handler for tracking progress.</param>
        /// <param name="cancellationToken">A cancellation token for asynchronous event cancellation</param>
        /// <param name="includeMedia">includeMedia</param>
        /// <returns></returns>
        private async Task ImportPackagesAsync(Ionic.Zip.ZipFile zip, List<string> packageExclusionList, List<string> fileExclusionList, AMProgress progress, CancellationToken cancellationToken, bool includeMedia)
        {
            await Task.Run(() =>
            {
                ImportPackages(zip, packageExclusionList, fileExclusionList, progress, cancellationToken, includeMedia);
            }, cancellationToken);
        }

        public void ImportPackage(string packageArchivePath, List<string> fileList, string packageIdString, string packageCategoryId, bool includeMedia = false)
        {
            AMProgress progress = new AMProgress();
            // The synchronous wrapper waits for the import the same way as ImportCollection.
            ImportPackageAsync(packageArchivePath, fileList, packageIdString, packageCategoryId, progress, default, includeMedia, true).GetAwaiter().GetResult();
        }

        private void SetPackageCategoryForImportedPackage(Guid packageId, ImportedPackagesAndCategories packagesAndCategories)
        {
            List<PackageCategoryInfo> packageCategories = packagesAndCategories.Categories;
            List<PackageInfo> packages = packagesAndCategories.PackageInfos;

            string localPackageFile = $@"{AMFileShare}\{Environment.Id}\config\packages\{packageId}\Package.xml";

            PackageInfo packageEntry = packages.FirstOrDefault(p => p.Package.Id == packageId);
            PackageCategoryInfo pkgCategory = packageEntry.PackageCategoryInfo;

            if (pkgCategory.Id != Guid.Empty)
            {
                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(localPackageFile);
                System.Xml.Linq.XElement rootElement = doc.Root;

                //Check if package category exists
                PackageCategory existingCategory = Environment.PackageCategories.FirstOrDefault(p => p.Id == packageEntry.PackageCategoryInfo.Id);

                // When the id is unknown, the category is matched by name. The archive's category
                // hierarchy is created only when neither id nor name is found.
                if (existingCategory is null)
                {
                    //Check if package exists by name instead, then it should be repatriated into that category
                    existingCategory = Environment.PackageCategories.FirstOrDefault(p => p.Name == packageEntry.PackageCategoryInfo.Name);

                    if (existingCategory is null)
                    {
                        //Create package hierarchy
                        pkgCategory = packageEntry.PackageCategoryInfo;

                        // In this branch Package.xml keeps the archived category id, which is
                        // valid once the hierarchy has been created.
                        ImportCategoryFromList(pkgCategory.Id, packageCategories);
                    }
                    else
                    {
                        //Set new package category info to existing category
                        packageEntry.PackageCategoryInfo = new PackageCategoryInfo { Id = existingCategory.Id, ParentId = existingCategory.ParentId, Name = existingCategory.Name };

                        System.Xml.Linq.XElement pkgCategoryIdElement = rootElement.Element("PackageCategoryId");

                        pkgCategoryIdElement.SetValue(packageEntry.PackageCategoryInfo.Id);
                    }
                }

                doc.Save(localPackageFile);
            }
        }

        /// <summary>
        /// Resolves the entry's path against the base folder before extracting and throws
        /// InvalidDataException if it lands outside it, so a name such as "../x" cannot write
        /// beyond baseDirectory. An empty or null base is treated as the current directory.
        /// </summary>
        private static void ExtractEntryWithinFolder(Ionic.Zip.ZipEntry entry, string baseDirectory)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // The comparison ignores case to match Windows paths, and the trailing separator is
            // appended so that a sibling such as "config2" does not pass as being inside "config".
            if (!targetPath.Equals(basePath, StringComparison.OrdinalIgnoreCase) &&
                !targetPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"Archive entry '{entry.FileName}' resolves outside the target folder.");
            }

            entry.FileName = ZipExtensions.ToShareEntryName(entry.FileName);

            // Existing files are overwritten without prompting, so re-importing the same archive
            // replaces earlier extracted content.
            entry.Extract(baseDirectory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
        }
    }
}
