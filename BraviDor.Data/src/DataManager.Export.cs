using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BraviDor.Data;
using BraviDor.Data.Exceptions;
using BraviDor.Data.Extensions;
using BraviDor.Data.Threading;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using Ionic.Zip;
using BraviDor.Data.Import;
using System.Threading;
using System.Xml.XPath;

namespace BraviDor.Data
{
    /// <summary>
    /// DataManager.cs - Exposes methods that interact with source environment db and file system.
    /// </summary>
    public partial class DataManager : DataReader
    {
        /// <summary>
        /// Get an environment as an XML element for exporting.
        /// </summary>
        /// <param name="environment">Environment to export.</param>
        /// <returns></returns>
        protected XElement GetEnvironmentAsXElement(Environment environment)
        {
            var xml = new XElement("Environment",
                                   new XElement("Id", environment.Id),
                                   new XElement("Name", environment.Name),
                                   new XElement("Description", environment.Description),
                                   new XElement("OrderNumber", environment.OrderNumber),
                                   new XElement("Type", (int) environment.Type),
                                   new XElement("Prefix", environment.Prefix),
                                   new XElement("ReportingEnabled", environment.IsReportingEnabled)
                );
            xml.Add(new XElement("Version", environment.Version));
            
            return xml;
        }

        /// <summary>
        /// Exports a package into an archive.
        /// </summary>
        /// <param name="package">Package object to export.</param>
        /// <param name="pathInArchive">Folder in the archive where the package is placed.</param>
        /// <param name="layerGuid">Id of the parent of the package.</param>
        /// <param name="zip">.zip object where files are to be inserted.</param>
        /// <param name="includeMedia">Whether or not to include media with the package.</param>
        public XElement ExportPackage( Package package,
            string pathInArchive,
            Guid layerGuid,
            ZipFile zip,
            bool includeMedia)
        {
            // An empty archive path means a standalone package export, so the package element
            // becomes the document root "Contents". Otherwise it is a "Package" child placed under
            // a shared "Packages" element.
            XElement packageElement = new XElement(string.IsNullOrEmpty(pathInArchive) ? "Contents" : "Package");
          
                var packagePath = Path.Combine(string.Format("{0}\\{1}\\config\\packages", AMFileShare, Environment.Id),
                   package.Id.ToString());
                // Re-exporting a package already placed in this archive adds nothing. Any entry
                // whose name contains the package id followed by a slash counts as a match,
                // wherever it sits in the archive.
                if (!zip.Entries.Any(e => e.FileName.Contains(package.Id.ToString() + "/")))
                {
                    // Copy package directory contents
                    zip.AddDirectory(packagePath,
                         Path.Combine(pathInArchive,package.Id.ToString()));

                    //obtain a list of imported files of the overridden variables
                    List<string> packageFileList = package.OverriddenVariables.Select(GetImportedFileOrFolderPath).Where(importedFilePath => importedFilePath != String.Empty).ToList();

                    //append a list of package private varaibles  
                    packageFileList.AddRange(package.PrivateVariables.Select(GetImportedFileOrFolderPath).Where(importedFilePath => importedFilePath != String.Empty));

                    //copy global variables asscociated with package
                    packageFileList.AddRange(
                        Environment.Variables.Where(v => v.ParentId == package.Id)
                            .Select(GetImportedFileOrFolderPath)
                            .Where(importedFilePath => importedFilePath != String.Empty));

                    //copy action items
                    foreach (ActionItem actionItem in package.ActionSets.SelectMany(set => set.ActionItems))
                    {
                        packageFileList.AddRange(
                            actionItem.Variables.Select(GetImportedFileOrFolderPath)
                                .Where(importedFilePath => importedFilePath != String.Empty));

                    }
                    // Computed before any package record is written because the flag is emitted
                    // further down. It counts global variables of this package only.
                    bool hasGlobalVariables = Environment.GetGlobalVariables(package.Id).Count > 0;

                    // Skips a file whose bare name already appears anywhere in an archive entry
                    // name, so two different paths sharing a file name yield only the first copy.
                    // The match is a substring test, so a name contained in a longer entry name is
                    // also skipped.
                    foreach(var filePath in packageFileList.Distinct()
                        .Where(filePath => !zip.Entries.Any(e => e.FileName.Contains(Path.GetFileName(filePath)) || e.FileName.Contains(Path.GetFileName(filePath) + "/"))))
                    {

                        // A standalone export (empty archive path) places imported files at the
                        // archive root. Otherwise they go under "Files", next to the per-package
                        // folders.
                        zip.AddFile(filePath,  string.IsNullOrEmpty(pathInArchive) ? "" : "Files");

                    }
                   

                    // export the media with the package
                    if ((package.MediaRevision != null) & includeMedia)
                    {
                        string mediaDirectoryPath =
                            MediaPathResolver.GetImportedMediaRevisionDirectoryPath(package.MediaRevision.MediaId,
                                package.MediaRevision.Revision);
                        string mediaXml =
                            MediaPathResolver.GetImportedMediaXmlPath(package.MediaRevision.MediaId);

                        if (Directory.Exists(mediaDirectoryPath))
                        {

                            string dirDirPathInArchive = "Media/" + package.MediaRevision.MediaId + "/" +  package.MediaRevision.Revision+  "/" ;
                            string fileDirPathInArchive = "Media/" + package.MediaRevision.MediaId;

                            if (zip.Entries.All(entry => entry.FileName != dirDirPathInArchive))
                            {
                                zip.AddDirectory(mediaDirectoryPath, dirDirPathInArchive);
                            }
                            if (zip.Entries.All(entry => entry.FileName != (fileDirPathInArchive + "/Media.xml")))
                            {
                                zip.AddFile(mediaXml, fileDirPathInArchive);
                            }

                           packageElement.Add(new XElement("Media", new XElement("MediaId", package.MediaRevision.MediaId),

                                    new XElement("Revision", package.MediaRevision.Revision)));

                        }

                    }  
               

                // Add package records
                packageElement.Add(new XElement("Id", package.Id));
                packageElement.Add(new XElement("HasGlobalVariables", hasGlobalVariables));
                packageElement.Add(new XElement("Version", Environment.Version.ToString()));
                 packageElement.Add(new XElement("Name", package.Name));
                packageElement.Add(new XElement("ParentId", layerGuid));

                if (package.PackageCategory != null)
                {
                    PopulateExportableCategories(package.PackageCategory);
                    packageElement.Add(new XElement("PackageCategory", new XElement("CategoryName", package.PackageCategory.Name), new XElement("CategoryId", package.PackageCategory.Id)));
                }

                //copy only file names under files directory
                packageFileList = packageFileList.Select(Path.GetFileName).ToList();

                packageElement.Add(new XElement("Files", SerializeObjectToXElement(packageFileList)));
                return packageElement;



            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds the category and every ancestor up to the root, so the exported list can rebuild
        /// the whole hierarchy. For a chain A &gt; B &gt; C, all three are added.
        /// </summary>
        private void PopulateExportableCategories(PackageCategory category)
        {
            _exportableCategories.Add(category);
            if (category.Parent != null)
            {
                PopulateExportableCategories(category.Parent);
            }
        }



        /// <summary>
    /// Add the layer data to the anm file buffer.
    /// Also adds packages to the file.
    /// </summary>
    /// <param name="layer">Layer to add.</param>
    /// <param name="parentId">Collection/Parent Id of the layer.</param>
    /// <param name="packagesElement">Element where package config data is to be inserted as a child element.</param>
    /// <param name="zip">.zip object where files are to be inserted.</param>
    /// <param name="includeMedia">Whether or not to include media with applicable packages.</param>
    /// <returns></returns>
    private XElement ExportLayer(Layer layer, Guid parentId, XElement packagesElement, ZipFile zip, bool includeMedia)
        {
            XElement result = new XElement("Layer");

            string layerFilePath = string.Format("{0}\\{1}\\config\\layers\\{2}.xml", AMFileShare, Environment.Id,
                                                 layer.Id);

            // The layer file is added once per archive, with a case-insensitive check against its
            // target entry name "Layers/{id}.xml".
            if (zip.Entries.All(e => String.Compare(e.FileName, String.Format("Layers/{0}.xml", layer.Id), StringComparison.OrdinalIgnoreCase) != 0))
            {
                zip.AddFile(layerFilePath, "Layers/");
            }
         

            result.Add(new XElement("Id", layer.Id));
            result.Add(new XElement("Name", layer.Name));
            result.Add(new XElement("ParentId", parentId.ToString()));

            if (layer.Packages.Any())
            {
                foreach (Package packageExport in layer.Packages.Select(p => p.Package))
                {
                    // The layer holds package references. The full package is looked up in the
                    // environment, and references with no matching package are skipped.
                    Package package =
                        Environment.Packages.FirstOrDefault(p => p.Id == packageExport.Id);

                    if (package != null)
                    {
                        // Read package data
                        ReadPrivateVariables(package.Id);

                        // Read package action items
                        ReadActionItems(package.Id);
                        
                        packagesElement.Add(ExportPackage(package, "Packages", layer.Id, zip, includeMedia));
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Exports the specified collection, layer or package to an archive.
        /// </summary>
        /// <param name="exportItem">The collection, layer or package to export.</param>
        /// <param name="outputPath">Path to output archive file.</param>
        /// <param name="cancellationTokenSource">Token used to cancel the export.</param>
        /// <param name="includeMedia">Whether or not to include media with applicable packages.</param>
        /// <param name="handler">Progress reporter.</param>
        public void ExportData( object exportItem, string outputPath, CancellationToken cancellationTokenSource,
            bool includeMedia
            , AMProgress handler)
        {
            // Categories accumulate across the recursive package exports of one call. Clearing
            // here and after use keeps categories from a previous export out of this one.
            _exportableCategories.Clear();
            _progress = handler;
            _cancellationTokenSource = cancellationTokenSource;

            using (FileStream fsStream = new FileStream(outputPath, FileMode.Create))
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Zip64 is used only when sizes or entry counts exceed the classic zip limits,
                    // so small archives stay readable by tools without Zip64 support.
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    // A threshold of -1 turns off parallel deflate for every entry.
                    zip.ParallelDeflateThreshold = -1;

                    if (_progress != null)
                    {
                        zip.SaveProgress += SaveProgress;
                    }

                    // Setup document structure
                    XDocument contentsDocument = GetNewDocument();
                    XElement contentsElement = new XElement("Contents");
                    XElement collectionsElement = new XElement("Collections");
                    XElement layersElement = new XElement("Layers");
                    XElement packagesElement = new XElement("Packages");
                    contentsElement.Add(collectionsElement);
                    contentsElement.Add(layersElement);
                    contentsElement.Add(packagesElement);
                                        

                    // Only the first matching type is exported. An item that is none of these
                    // three types yields an archive holding only the empty structure and
                    // categories.
                    if (exportItem is Collection)
                    {
                        Collection collection = exportItem as Collection;
                        // Export entire collection and contents

                        ExportCollection(collection, contentsElement, zip, Guid.Empty, includeMedia);
                    }

                    if (exportItem is Layer)
                    {
                        Layer layer = exportItem as Layer;

                        layersElement.Add(ExportLayer(layer, Guid.Empty, packagesElement, zip, includeMedia));
                    }

                    if (exportItem is Package)
                    {
                        Package package = exportItem as Package;
                        XElement packageElement = ExportPackage(package, "Packages", Guid.Empty, zip, includeMedia);
                        packagesElement.Add(packageElement);
                    }

                    // The same category, or a shared ancestor, is added once for each package that
                    // uses it, so duplicates are dropped by id before serialising.
                    var uniqueExportableCategories = _exportableCategories.DistinctBy(c => c.Id);

                    contentsElement.Add(CreateExportedPackageCategoriesElement(uniqueExportableCategories));
                    _exportableCategories.Clear();

                    contentsDocument.Add(contentsElement);
                    // Written to a fixed name in the temp folder and deleted after saving. Two
                    // exports running at once would share this file.
                    string contentsDocumentPath = Path.Combine(Path.GetTempPath(), "contents.xml");
                    contentsDocument.Save(contentsDocumentPath);




                    // Added last so that contents.xml sits at the archive root alongside the
                    // already collected entries.
                    zip.AddFile(contentsDocumentPath, "");
                    zip.Save(fsStream);

                    File.Delete(contentsDocumentPath);

                }
            }
            // Cancellation that arrives after saving still surfaces as an exception. The archive
            // may already be on disk at that point.
            cancellationTokenSource.ThrowIfCancellationRequested();

            // Confirm the file has been written out
            if (!File.Exists(outputPath))
            {
                throw new FailedExportException();
            }
        }

        private XElement CreateExportedPackageCategoriesElement(IEnumerable<PackageCategory> categories)
        {
            XElement packageCategoriesElement = new XElement("PackageCategories");
            foreach (var category in categories)
            {
                packageCategoriesElement.Add(new XElement(
                    "PackageCategory",
                    new XElement("CategoryName", category.Name),
                    new XElement("CategoryID", category.Id),
                    new XElement("CategoryParentName", category.Parent),
                    new XElement("CategoryParentID", category.ParentId)));
            }

            return packageCategoriesElement;
        }

        private void SaveProgress(object sender, SaveProgressEventArgs e)
        {
            switch (e.EventType)
            {
                case ZipProgressEventType.Saving_EntryBytesRead:
                    // BytesTransferred * 100 is computed in the 64-bit type before the division,
                    // so large entries don't overflow. For example, 512 of 2048 bytes reports 25%.
                    // An entry of zero total bytes would divide by zero here.
                    var percent = (int)((e.BytesTransferred * 100) / e.TotalBytesToTransfer);
                    _progress.Report(String.Format("{0}% Exporting file: {1}", percent, Path.GetFileName(e.CurrentEntry.FileName)), false);
                    // Throwing from the save-progress handler aborts zip.Save, so cancellation
                    // takes effect between blocks of a single entry as well as between entries.
                    _cancellationTokenSource.ThrowIfCancellationRequested();
                    break;
                case  ZipProgressEventType.Saving_BeforeWriteEntry:
                    _progress.TotalCount = e.EntriesTotal;
                    // EntriesSaved counts finished entries, so adding one gives the 1-based index
                    // of the entry about to be written, e.g. "3 of 10" before the third entry.
                    _progress.CurrentCount = e.EntriesSaved + 1;
                    _progress.Report(false);
                    _cancellationTokenSource.ThrowIfCancellationRequested();
                    break;
                case ZipProgressEventType.Saving_Completed:
                    _progress.Report("Done", true);
                    break;
            }
        }

        /// <summary>
        /// Returns the absolute file path if item is an imported file or folder.  Otherwise it
        /// returns string.Empty.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public string GetImportedFileOrFolderPath(IVariable item)
        {
            ImportedFile importedFile;
            ImportedFolder importedFolder;
            
            if ((importedFile = item.Value as ImportedFile) != null)
            {
                var filePath = Environment.GetImportedFilePath(importedFile);

                // A missing file on the share gives an empty string, so callers filter those paths
                // out instead of failing in zip.AddFile.
                if (!File.Exists(filePath)) return String.Empty;
                else return filePath;
            }

            if ((importedFolder = item.Value as ImportedFolder) != null)
            {
                var folderPath = Environment.GetImportedFolderPath(importedFolder);

                // Folder paths are also checked with File.Exists, so a path that exists only as a
                // directory returns empty.
                if (!File.Exists(folderPath)) return String.Empty;
                else return folderPath;
            }

            return String.Empty;
        }

        /// <summary>
        /// Recursively exports a collection.
        /// </summary>
        /// <param name="collection">Collection to export.</param>
        /// <param name="contentsElement">Element where config data is to be inserted as a child element.</param>
        /// <param name="zip">.zip object where files are to be inserted.</param>
        /// <param name="parentId">Grandparent Id of collection.</param>
        /// <param name="includeMedia">Whether or not to include media with applicable packages.</param>
        private void ExportCollection(Collection collection, XElement contentsElement, ZipFile zip, Guid parentId, bool includeMedia)
        {
            // Copy collection xml
            string collectionFilePath = String.Format("{0}\\{1}\\config\\collections\\{2}.xml", AMFileShare, Environment.Id,
                    collection.Id);
            // No duplicate check is made here, unlike for layers and packages. Each collection is
            // visited once through the parent-id recursion.
            zip.AddFile(collectionFilePath, "Collections/");
          
            // Add collection record to file
            contentsElement.Element("Collections")
                    .Add(new XElement("Collection",
                                      new XElement("Id", collection.Id),
                                      new XElement("Name", collection.Name),
                                      new XElement("ParentId", parentId)));

            // Add all layers and their child packages
            if (collection.Layers.Any())
            {
               foreach (Layer layer in collection.Layers.Select(l => l.Layer))
               {
                    contentsElement.Element("Layers").Add(ExportLayer(layer, collection.Id,
                        contentsElement.Element("Packages"), zip, includeMedia));
                }
            }


            // Add child packages in root of collection (not in a layer)
            if (collection.Packages.Any())
            {
                foreach (Package package in collection.Packages.Select(p => p.Package))
                {
                    contentsElement.Element("Packages").Add(ExportPackage(package, "Packages",collection.Id, zip, includeMedia));
                }
            }

            //for each of the variables that are overriden, export variables that are imported variables 
            HandleCollectionImportedFileOverrides(collection, contentsElement, zip);

            // Export any child collections
            foreach (Collection childCollection in Environment.Collections.Where(c => c.ParentId == collection.Id))
            {
                // Recursion follows ParentId links. A cycle in those links would never end.
                ExportCollection(childCollection, contentsElement, zip,collection.Id, includeMedia);
            }
        }

        private void HandleCollectionImportedFileOverrides(Collection collection, XElement contentsElement , ZipFile zip)
        {
            List<Guid> pluginIds = Environment.Plugins.Select(p => p.Id).ToList();
            // Only overrides of imported file or folder variables whose parent is a plugin are
            // exported here. Package overrides are handled inside ExportPackage.
            List<OverriddenVariable> overriddenVariable =
                collection.OverriddenVariables.Where(
                    v =>
                        (v.Type == typeof (ImportedFile) || v.Type == typeof (ImportedFolder)) &&
                        pluginIds.Contains(v.ParentId)).ToList();

            if(overriddenVariable.Any())
            { 

                List<string> listFile =
                    overriddenVariable.Select(GetImportedFileOrFolderPath)
                        .Where(importedFilePath => importedFilePath != String.Empty).ToList();


                foreach(var filePath in listFile.Distinct()
                    .Where(filePath => !zip.Entries.Any(e => e.FileName.Contains(Path.GetFileName(filePath)) || e.FileName.Contains(Path.GetFileName(filePath) + "/"))))
                {
                    zip.AddFile(filePath, "Files");
                }
            }

        }

        /// <summary>
        /// Exports the specified package to an archive.
        /// </summary>
        /// <param name="package">The package to export.</param>
        /// <param name="outputPath">Path to output archive file.</param>
        /// <param name="includeMedia">Whether or not to include media with the package.</param>
        public void ExportPackage(Package package, string outputPath, bool includeMedia)
        {
            using (var zip = new ZipFile())
            {
                // Save the Version Number in the Zip's comment section
                zip.Comment = Environment.Version.ToString();
                // Setup document structure
                XDocument contentsDocument = GetNewDocument();

                contentsDocument.Add(ExportPackage(package,"",Guid.Empty,zip,includeMedia));


                // Relative to the current working directory, so the process must be able to write
                // there.
                contentsDocument.Save("contents.xml");
                zip.AddFile("contents.xml");
                zip.Save(outputPath);

                File.Delete("contents.xml");
            }
        }

        #region Imported Files

        /// <summary>
        /// Copies a file from the local system into the Source AM file share importedFile directory and creates a new imported file object based on it.
        /// </summary>
        /// <param name="localFilePath">The path to a local file on the user's machine.</param>
        /// <param name="extensionFilter">The extension filter, in the case of the user selecting multiple files.</param>
        /// <returns></returns>
        public ImportedFile ImportFile(string localFilePath, string extensionFilter, Guid packageGuid = new Guid())
        {
            // An empty file id asks the overload to generate a new one.
            return ImportFile(localFilePath, extensionFilter, packageGuid, Guid.Empty);
        }

        public ImportedFile ImportFile(string localFilePath, string extensionFilter, Guid packageGuid, Guid fileId)
        {

            CheckLicense();
            //create the import directory if it doesn't exist
            string importDir = string.Format("{0}\\{1}\\config\\files", AMFileShare, Environment.Id);

            if (!Directory.Exists(importDir))
            {
                Directory.CreateDirectory(importDir);
            }


            //create the ImportedFile object to reference the new file.
            ImportedFile importedFile = new ImportedFile
            {
                Id = fileId == Guid.Empty ? Guid.NewGuid() : fileId,
                                             Name = RemoveUniqueId(localFilePath),
                                             ExtensionFilter = extensionFilter,
                                             PackageGuid = packageGuid
                                         };

            //copy the file to the location with its guid appended as its extension.
            string filePrefix = Path.GetFileNameWithoutExtension(importedFile.Name);
            string originalExtension = Path.GetExtension(importedFile.Name);
            if (packageGuid == Guid.Empty)
            {
                // The stored name is prefix.id.extension, e.g. "setup.{id}.msi", so imports that
                // share a name never collide. File.Copy throws if the target already exists.
                File.Copy(localFilePath,
                          string.Format("{0}\\{1}\\config\\files\\{2}.{3}{4}", AMFileShare, Environment.Id, filePrefix,
                                        importedFile.Id, originalExtension));
            }
            else
            {
                Component parent = Environment.GetComponent(packageGuid);

                // Only a package parent gets its own Files folder. Any other or unknown component
                // falls back to the shared files folder.
                if (parent != null && parent.ComponentType == ComponentType.Package)
                {
                    importDir = string.Format("{0}\\{1}\\config\\packages\\{2}\\Files", AMFileShare, Environment.Id, packageGuid);

                    if (!Directory.Exists(importDir))
                    {
                        Directory.CreateDirectory(importDir);
                    }
                    File.Copy(localFilePath,
                              string.Format("{0}\\{1}\\config\\packages\\{2}\\Files\\{3}.{4}{5}", AMFileShare,
                                            Environment.Id, packageGuid,
                                            filePrefix, importedFile.Id, originalExtension));
                }
                else
                {
                    File.Copy(localFilePath,
                              string.Format("{0}\\{1}\\config\\files\\{2}.{3}{4}", AMFileShare, Environment.Id, filePrefix,
                                            importedFile.Id, originalExtension));
                }
            }

            //return the new imported file object.
            return importedFile;
        }

        public void DeleteImportedFileOrFolder(IVariable importedVariable)
        {
            if (importedVariable.Type == typeof(ImportedFile))
            {
                DeleteImportedFile((ImportedFile) importedVariable.Value);
            }
            else if (importedVariable.Type == typeof(ImportedFolder))
            {
                DeleteImportedFolder((ImportedFolder)importedVariable.Value);
            }
            
            
        }

        public void DeleteImportedFolder(ImportedFolder importedFolder)
        {
            var filePath = Environment.GetImportedFolderPath(importedFolder);
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }


        public void DeleteImportedFile(ImportedFile importedFile)
        {
            var filePath = Environment.GetImportedFilePath(importedFile);
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }


        /// <summary>
        /// Examines an imported file name for a GUID extension. If one is found, this method returns a file name with the guid removed.
        /// This is used when updating imported files on assets.
        /// </summary>
        /// <param name="localFilePath"></param>
        /// <returns></returns>
        private string RemoveUniqueId(string localFilePath)
        {
            //get the possible guid extension
            string extension = Path.GetExtension(localFilePath).TrimStart(new char[] {'.'});

            //if it is a guid, that means this method is being used on a select file that already has a unique naming scheme that we don't want.
            if (IsValidGuid(extension))
            {
                return Path.GetFileNameWithoutExtension(localFilePath);
            }

            //otherwise the user just selected a file and we just want to use the file name.
            return Path.GetFileName(localFilePath);
        }

        /// <summary>
        /// Tests a string to check if it is a valid GUID.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsValidGuid(string str)
        {
            Guid guid;
            return Guid.TryParse(str, out guid);
        }

        #endregion

        #region Filters

        /// <summary>  
        /// Add a new filter to the file share.  
        /// </summary>  
        /// <param name="filter">The filter to add.</param>  
        public void AddFilter(Filter filter)
        {
            CheckLicense();
            // Validation runs before any directory is created or file written.
            ValidateFilter(filter, true);

            string filePath = string.Format("{0}\\{1}\\config\\filters\\{2}.xml",
                    AMFileShare, Environment.Id, filter.Id);

            XDocument filterDoc = GetNewDocument();
            filterDoc.Add(FilterAsXElement(filter));

            string savePath = string.Format("{0}\\{1}\\config\\filters", AMFileShare, Environment.Id);
            if(!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            filterDoc.Save(filePath);

            // The filter enters the in-memory list only after its file is saved, so a failed save
            // leaves the list unchanged.
            Environment.Filters.Add(filter);
        }

        /// <summary>  
        /// Save a filter which has been edited.  
        /// </summary>  
        /// <param name="filterId">The Id of the filter to edit.</param>  
        public void EditFilter(Guid filterId)
        {
            CheckLicense();
            Filter filter = Environment.Filters.FirstOrDefault(o => o.Id == filterId);
            if (filter == null)
            {
                throw new Exception(string.Format("Filter object with specified ID ({0}) not found", filterId));
            }

            ValidateFilter(filter, false);

            string filePath = string.Format("{0}\\{1}\\config\\filters\\{2}.xml",
                AMFileShare, Environment.Id, filterId);

            // The filter file must already exist, or Load throws. The in-memory filter has already
            // been changed by the caller, and this writes it out.
            XDocument variableDoc = XDocument.Load(filePath);

            // Once we have loaded the file, remove the root node, and add the new node
            if (variableDoc.Root != null)
                variableDoc.Root.Remove();

            variableDoc.Add(FilterAsXElement(filter));
            variableDoc.Save(filePath);
        }

        /// <summary>  
        /// Remove a filter from the file share.  
        /// </summary>  
        /// <param name="filterId">Id of the filter to delete.</param>  
        public void DeleteFilter(Guid filterId)
        {
            CheckLicense();
            string filePath = string.Format("{0}\\{1}\\config\\filters\\{2}.xml",
                AMFileShare, Environment.Id, filterId);

            // A missing file is tolerated, so the in-memory list is still cleaned when the file is
            // already gone.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            Filter filterToRemove = Environment.Filters.FirstOrDefault(o => o.Id == filterId);
            if (filterToRemove != null) Environment.Filters.Remove(filterToRemove);
        }

        //////////////////////////////////////
        // Filter internal helper methods
        //////////////////////////////////////

        private static XElement FilterAsXElement(Filter filter)
        {
            return new XElement("Filter",
                new XElement("Id", filter.Id),
                new XElement("Name", filter.Name),
                new XElement("FilterExpression", filter.FilterExpression));
        }

        /// <summary>  
        /// Validates a filter by checking that the all required fields are filled  
        /// in and that no existing filter contains the same name.  
        /// </summary>  
        /// <param name="filter">The filter to validate.</param>  
        /// <param name="isNew">Indicates whether or not is a new filter.</param>  
        public void ValidateFilter(Filter filter, bool isNew)
        {
            ValidateObject(filter, "Filter", isNew);

            // Only spaces are trimmed, so an expression made of tabs or newlines passes.
            if (String.IsNullOrEmpty((filter.FilterExpression ?? String.Empty).Trim(' ')))
            {
                throw new NoNullOrEmptyValueAllowed("Filter expression cannot be empty.");
            }
        }




        public ImportedFolder ImportFolder(string localFolderPath, Guid packageGuid = new Guid())
        {
            return ImportFolder(localFolderPath, packageGuid, Guid.Empty);
        }

        #endregion

    }





}
