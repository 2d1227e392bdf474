/*
 * Copies, validates and stores packages, package categories, plugins, user-targeted layers and
 * variables as XML files under the environment's config folder on the file share, keeping the
 * in-memory Environment lists in step. A package copy walks the source package folder, copies each
 * file and rewrites the Ids in the copied XML. Each new variable Id is kept so variable filters
 * can point at it, and the per-item stored files are copied under new Ids. Most public changes
 * call CheckLicense first, write or delete the file, then update the in-memory collection and
 * often add an auditing record. Editing reloads the existing XML file and replaces its root
 * element with one rebuilt from the in-memory object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BraviDor.Data.Auditing;
using BraviDor.Data.Extensions;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using System.IO;
using System.Xml.Linq;


namespace BraviDor.Data
{
    public partial class DataManager : DataReader
    {
        /// <summary>
        /// Creates a new package on disk from an existing one under targetPackageId and
        /// targetPackageName. It then re-reads global variables and packages so the copy shows up
        /// in the in-memory environment.
        /// </summary>
        public void CopyPackage(Package sourcePackage, PackageCategory targetPackageCategory,
            string targetPackageName, Guid targetPackageId)
        {
            
            CheckLicense();
            
            // This temporary package only carries the new Id and the metadata produced for it; it
            // is never added to the environment directly.
            var package = new Package
            {
                Id = targetPackageId
            };
            var targetPackageGuid = package.Id.ToString();
            // Whatever this leaves in package.Metadata is what replaces the Metadata element in
            // the copied Package.xml.
            Metadata.UpdateMetadata(package.Metadata);
            // Built from the new package Id, so this path is where the copy is written, despite
            // the variable name.
            var sourcePackageDirectory =
                Path.Combine($"{AMFileShare}\\{Environment.Id}\\config\\packages", package.Id.ToString());
            // Built from the existing package's Id; this is the folder that is read from.
            var targetPackageDirectory =
                Path.Combine($"{AMFileShare}\\{Environment.Id}\\config\\packages", sourcePackage.Id.ToString());
            // Arguments go in as (folder read from, folder written to); the tuple carries the new
            // Id string, new name and category used to rewrite the copied XML.
            CopyPackageDirectoryDeep(targetPackageDirectory, sourcePackageDirectory, package.Metadata,
                new Tuple<string, string, PackageCategory>(targetPackageGuid, targetPackageName,
                    targetPackageCategory), sourcePackage.Id.ToString());
            // The audit record uses the new package's Id and name, recording the copy as a
            // creation.
            AddAuditingRecord(new Guid(targetPackageGuid), targetPackageName, "Package", ChangeType.Create, "");
            // Reloading after the copy means the new package and its variables come from the
            // rewritten files rather than from in-memory objects.
            ReadGlobalVariables();
            ReadPackages();
        }

        /// <summary>
        /// Recursively copies one package folder level. File.Copy is called without overwrite, so
        /// an existing file of the same name in destDirectory makes it throw. The dictionary is
        /// local to each call, so variable Ids renamed in a parent folder are not visible to
        /// VariableFilters.xml in a subfolder.
        /// </summary>
        private void CopyPackageDirectoryDeep(string sourceDirectory, string destDirectory,
            Data.Types.Metadata newMetadata, Tuple<string, string, PackageCategory> packageInfo, string sourcePackageId)
        {
            //Key: Source Variable Id / Value: New Generated Id
            var variableDic = new Dictionary<string, string>();
                // Recursive calls pass a subfolder path that may not exist yet, so every level
                // creates its own target.
                if (!Directory.Exists(destDirectory))
                    Directory.CreateDirectory(destDirectory);

                // Only files directly in this directory are handled here. Subdirectories are
                // walked further down, and a Files subdirectory is skipped because its content is
                // copied per imported item with renamed Ids.
                // Sorted by name, as Windows lists them, so GlobalVariables.xml gives the new
                // variable ids before VariableFilters.xml looks them up.
                foreach (var file in Directory.GetFiles(sourceDirectory).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    // Only the file name is kept so the copy lands in destDirectory with the same
                    // name.
                    var filename = Path.GetFileName(file);
                    var destFile = Path.Combine(destDirectory, filename);
                    // copy file
                    File.Copy(file, destFile);
                    // The check is case-sensitive: a file ending in ".XML" is copied but its
                    // contents are not rewritten.
                    if (filename.EndsWith(".xml"))
                    {
                        // Every XML file other than Package.xml and VariableFilters.xml is treated
                        // as a variable file, with its Variable children rewritten.
                        if (filename != "Package.xml")
                        {
                            // The copy is edited, not the source file, so the original package
                            // stays untouched.
                            var loadedXml = XDocument.Load(destFile);
                            // create new ID for Variable & VariableFilter and keep track of ID
                            foreach (var idElement in (filename != "VariableFilters.xml" ? loadedXml.Root.Elements("Variable").Select(v => v.Element("Id")) : loadedXml.Root.Elements("VariableFilter").Select(v => v.Element("Id"))))
                            {
                                // For example, a Variable with Id v1 gets a fresh Guid g1, and the
                                // pair v1 to g1 is stored. If the same original Id appears twice
                                // in one folder, Dictionary.Add throws.
                                var originalId = idElement.Value;
                                var newGeneratedId = Guid.NewGuid().ToString();
                                idElement.SetValue(newGeneratedId);
                                // Filter Ids are renamed but not recorded, since nothing else
                                // refers to them.
                                if (filename != "VariableFilters.xml")
                                    variableDic.Add(originalId, newGeneratedId);
                            }

                            // need to get VariableIDs for filters now
                            if (filename == "VariableFilters.xml")
                                foreach (var varIdElement in loadedXml.Root
                                             .Elements("VariableFilter").Select(v => v.Element("VariableId")))
                                    varIdElement.SetValue(variableDic[varIdElement.Value]);

                            // replace the Variable ParentID (which was packageguid) to the newly generated packageGuid
                            // Replace the VariableFilter ParentID (which was packageguid) to the newly generated packageGuid
                            foreach (var varIdElement in (filename != "VariableFilters.xml" ? loadedXml.Root.Elements("Variable").Select(v => v.Element("ParentId")) : loadedXml.Root.Elements("VariableFilter").Select(v => v.Element("ParentId"))))
                                varIdElement.SetValue(packageInfo.Item1);

                            // Update ImportedFiles and Imported Folders, generate new GUID and updatePackageGUIDS
                            CopyImportedFilesAndFolders(loadedXml, "ImportedFile", sourcePackageId, packageInfo.Item1);
                            CopyImportedFilesAndFolders(loadedXml, "ImportedFolder", sourcePackageId, packageInfo.Item1);
                            // Saving over the copied file keeps the same name but with the new
                            // Ids, ParentIds and PackageGuids.
                            loadedXml.Save(destFile);
                        }
                        else // This is the package XML
                        {
                            // Package.xml gets the new Id, name and category, fresh metadata, and
                            // loses any Version element.
                            var loadedXml = XDocument.Load(destFile);
                            var root = loadedXml.Root;
                            root.Element("Id").SetValue(packageInfo.Item1);
                            root.Element("Name").SetValue(packageInfo.Item2);
                            // With no category, the element is kept but emptied, so readers see an
                            // empty PackageCategoryId rather than a missing one.
                            root.Element("PackageCategoryId").SetValue(packageInfo.Item3 != null
                                ? packageInfo.Item3.Id.ToString()
                                : "");
                            // delete old metadata first
                            root.Element("Metadata").Remove();
                            // The new Metadata element is appended at the end of the root, not in
                            // the old element's position.
                            root.Add(GetMetadataAsXElement(newMetadata));
                            // copying a package removes the version element (on purpose)
                            if (root.Element("Version") != null)
                                root.Element("Version").Remove();

                            // Saving writes the rewritten Package.xml over the plain copy made
                            // earlier in the loop.
                            loadedXml.Save(destFile);
                        }
                    }
                }

                //copy contents of subdirectories
                foreach (var subDirectory in Directory.GetDirectories(sourceDirectory))
                {
                    // Subfolders are copied with the same package info and metadata. The Files
                    // folder is excluded by exact, case-sensitive name.
                    var dirName = Path.GetFileName(subDirectory);
                    if (dirName != "Files")
                    {
                        var destSubDirectory = Path.Combine(destDirectory, dirName);
                        // Recursion depth follows the folder depth of the source package.
                        CopyPackageDirectoryDeep(subDirectory, destSubDirectory, newMetadata, packageInfo,
                            sourcePackageId);
                    }
                }
        }


        /// <summary>
        /// For each element named elementName anywhere under the root, gives the item a new Id and
        /// points its PackageGuid at the target package. It then copies the stored file from the
        /// source package's Files folder to the target's, named with the new Id. The XDocument is
        /// changed in place; the caller saves it.
        /// </summary>
        public void CopyImportedFilesAndFolders(XDocument doc, string elementName, string sourcePackageGuid,
            string targetPackageGuid)
        {
            // Descendants finds matching elements at any depth. ToList takes a snapshot before the
            // elements are edited.
            var elements = doc.Root?.Descendants(elementName).ToList();

            if (elements?.Count > 0)
            {
                foreach (var element in elements)
                {
                    // Any exception for one item, such as a missing Id element or a missing stored
                    // file, is caught and the loop moves on to the next item.
                    try
                    {
                        var id = element.Element("Id");
                        var name = element.Element("Name");
                        var packageGuid = element.Element("PackageGuid");
                        var fileName = string.Empty;

                        if (name != null)
                        {
                            fileName = name.Value;
                        }

                        // Items without a name have no stored file name to build, so they are left
                        // with their old Id and PackageGuid.
                        if (string.IsNullOrEmpty(fileName))
                        {
                            continue;
                        }

                        var fileExt = "";
                        // Any other elementName leaves the extension empty, so the stored file is
                        // looked up with no extension.
                        switch (elementName)
                        {
                            case "ImportedFile":
                                fileExt = Path.GetExtension(fileName);
                                break;
                            case "ImportedFolder":
                                fileExt = ".zip";
                                break;
                        }

                        // For example, an ImportedFolder named Tools with Id f1 maps to
                        // Tools.f1.zip, and its name is not split at a dot.
                        var fileNameWithoutExt = elementName == "ImportedFolder" ? fileName : Path.GetFileNameWithoutExtension(fileName);
                        // Stored files are named "<name without extension>.<item Id><extension>".
                        // For example, setup.msi with Id a1 is stored as setup.a1.msi. An
                        // ImportedFolder keeps its whole name and is always stored as a .zip.
                        var sourcedir =
                            $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{sourcePackageGuid}\\Files\\{fileNameWithoutExt}.{id.Value}{fileExt}";

                        // generate new GUID
                        id.SetValue(Guid.NewGuid().ToString());
                        // set the packageGUID for the object TO the targetPackage
                        packageGuid?.SetValue(targetPackageGuid);

                        // copy file storage
                        var destdir =
                            $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{targetPackageGuid}\\Files\\{fileNameWithoutExt}.{id.Value}{fileExt}";


                        // This is always the target package's Files folder, so one creation serves
                        // every later item.
                        var directoryPath = Path.GetDirectoryName(destdir);
                        if (string.IsNullOrEmpty(directoryPath))
                        {
                            continue;
                        }

                        // check if target directory exists, if not, create it.
                        if (!Directory.Exists(directoryPath))
                        {
                            Directory.CreateDirectory(directoryPath);
                        }

                        // copy
                        File.Copy(sourcedir, destdir);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Checks only the in-memory package list, not the file share.
        /// </summary>
        public bool DoesPackageExist(Guid packageGuid)
        {
            return Environment.Packages.Any(pack => pack.Id == packageGuid);
        }

        /// <summary>
        /// Returns false for a null or empty string, or one whose parsed value is Guid.Empty,
        /// before searching the loaded categories.
        /// </summary>
        public bool DoesPackageCategoryExist(string categoryIdValue)
        {
            return !string.IsNullOrEmpty(categoryIdValue) && categoryIdValue.ParseGuid() != Guid.Empty &&
                   Environment.PackageCategories.Any(c => c.Id == categoryIdValue.ParseGuid());
        }

        /// <summary>
        /// Only checks that the revision's folder exists on disk; the folder's content is not
        /// inspected.
        /// </summary>
        public bool DoesMediaAndRevisionExist(Guid mediaGuid, int revision)
        {
            var mediaPath = MediaPathResolver.GetImportedMediaRevisionDirectoryPath(mediaGuid, revision);
            return Directory.Exists(mediaPath);
        }

        /// <summary>
        /// Returns true when none of the listed characters appear; an empty name passes, and a null
        /// name throws from IndexOfAny.
        /// </summary>
        public bool ValidatePackageName(string packageName)
        {
            var chars = "/\\[]:;|=+*?<>@\"".ToCharArray();
            return packageName.IndexOfAny(chars) == -1;
        }

        /// <summary>
        /// Serializes a package to the same shape that Package.xml uses, with Id, Name, Metadata,
        /// PackageCategoryId and the nested Version element that CopyPackageDirectoryDeep removes
        /// on a copy.
        /// </summary>
        private XElement GetPackageAsXElement(Package package)
        {
            // Used only as a null check; the Media element re-serializes the revision and keeps
            // just its child nodes, so no wrapper element appears inside Media.
            var versionArchive = SerializeObjectToXElement(package.MediaRevision);
            return new XElement("Package", new XElement("Id", package.Id),
                new XElement("Name", package.Name),
                new XElement("Description", package.Description),
                new XElement("Comments", package.Comments),
                new XElement(GetMetadataAsXElement(package.Metadata)),
                new XElement("PackageCategoryId",
                    package.PackageCategory != null ? package.PackageCategory.Id.ToString() : ""),
                new XElement("MediaPath", SerializeObjectToXElement(package.MediaPath)),
                new XElement("Version", SerializeObjectToXElement(package.Version)),
                GetOverriddenVariablesAsXElement(package.OverriddenVariables),
                GetActionSetAsXElement(package),
                new XElement("Groups", SerializeObjectToXElement(package.Groups)),
                new XElement("Targets", SerializeObjectToXElement(package.Targets)),
                new XElement("Media", versionArchive != null ? SerializeObjectToXElement(package.MediaRevision).Nodes() : null));
        }

        /// <summary>
        /// The error message repeats the character set from ValidatePackageName; both must change
        /// together.
        /// </summary>
        public void ValidatePackage(Package package, bool isNew)
        {
            ValidateObject(package, "Package", isNew);
            if (!ValidatePackageName(package.Name))
                throw new Exception(
                    "Package name cannot contain any of the following characters: /\\[]:;|=+*?<>@\"");
        }

        /// <summary>
        /// Validates as new, then writes the category file and adds it to the in-memory list.
        /// </summary>
        public void AddPackageCategory(PackageCategory category)
        {
            CheckLicense();
            ValidatePackageCategory(category, true);
            SavePackageCategoryToEnvironment(category);
        }

        /// <summary>
        /// The category must already be loaded and its XML file must exist, since XDocument.Load
        /// throws on a missing file. The root is replaced rather than edited, so the file always
        /// matches the in-memory object.
        /// </summary>
        public void EditPackageCategory(Guid categoryId)
        {
            CheckLicense();
            var category = Environment.PackageCategories.FirstOrDefault(o => o.Id == categoryId);
            if (category == null)
                throw new Exception(string.Format("Package category object with specified ID ({0}) not found",
                    categoryId));

            ValidatePackageCategory(category, false);

            var packageCategoryFilePath =
                $"{AMFileShare}\\{Environment.Id}\\config\\packagecategories\\{category.Id}.xml";

            var doc = XDocument.Load(packageCategoryFilePath);

            if (doc.Root != null)
                doc.Root.Remove();

            doc.Add(GetPackageCategoryAsXElement(category));
            doc.Save(packageCategoryFilePath);
        }

        /// <summary>
        /// Collects the category and all its descendants, children before parents, deleting each
        /// XML file on the way. Only then does it remove them from the in-memory list and detach
        /// their packages.
        /// </summary>
        public void DeletePackageCategory(Guid categoryId)
        {
            CheckLicense();
            var category = Environment.PackageCategories.FirstOrDefault(o => o.Id == categoryId);
            if (category == null)
                throw new Exception(string.Format("Package category object with specified ID ({0}) not found",
                    categoryId));

            // Categories are removed after the recursion ends, because removing them from the list
            // while the recursion is still enumerating it would break that enumeration.
            var categoriesToRemove = new List<PackageCategory>();
            DeletePackageCategoryRecursively(category, categoriesToRemove);

            foreach (var cat in categoriesToRemove)
            {
                Environment.PackageCategories.Remove(cat);
                SetPackageCategoryToNull(cat.Id);
            }
        }

        /// <summary>
        /// Counts only packages directly in this category; packages in child categories are not
        /// checked.
        /// </summary>
        public bool CheckForPackageCategoryChildItems(PackageCategory packageCategory)
        {
            CheckLicense();
            return Environment.Packages.Any(package => package.PackageCategory != null && package.PackageCategory.Id == packageCategory.Id);
        }

        public void ValidatePackageCategory(PackageCategory category, bool isNew)
        {
            ValidateObject(category, "Package Category", isNew);
        }

        /// <summary>
        /// Adds a category only if its Id is not already loaded. If its name clashes with a loaded
        /// name, ignoring case, it is renamed through Naming.GetAvailableName before saving.
        /// </summary>
        public void InsertPackageCategory(PackageCategory packageCategory)
        {
            if (Environment.PackageCategories.All(c => c.Id != packageCategory.Id))
            {
                packageCategory.Name = Naming.GetAvailableName(packageCategory.Name,
                    name => Environment.PackageCategories.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)));
                SavePackageCategoryToEnvironment(packageCategory);
            }
        }

        /// <summary>
        /// ParentId comes from the Parent object when set, otherwise from ParentId. When ParentId
        /// is Guid.Empty the element is omitted, because XElement ignores null content.
        /// </summary>
        private static XElement GetPackageCategoryAsXElement(PackageCategory category)
        {
            return new XElement("PackageCategory", new XElement("Id", category.Id),
                new XElement("Name", category.Name),
                category.Parent != null
                    ? new XElement("ParentId", category.Parent.Id)
                    : category.ParentId == Guid.Empty
                        ? null
                        : new XElement("ParentId", category.ParentId));
        }

        /// <summary>
        /// Writes a fresh document for the category, overwriting any file with the same Id, then
        /// adds the category to the in-memory list without checking for duplicates.
        /// </summary>
        private void SavePackageCategoryToEnvironment(PackageCategory category)
        {
            var storageFilePath = $"{AMFileShare}\\{Environment.Id}\\config\\packagecategories\\{category.Id}.xml";

            var doc = GetNewDocument();

            doc.Add(GetPackageCategoryAsXElement(category));

            var xmlDirectory = $"{AMFileShare}\\{Environment.Id}\\config\\packagecategories";
            if (!Directory.Exists(xmlDirectory))
                Directory.CreateDirectory(xmlDirectory);
            doc.Save(storageFilePath);
            Environment.PackageCategories.Add(category);
        }

        /// <summary>
        /// Removes only the file; the in-memory removal is left to the caller through
        /// categoriesToRemove.
        /// </summary>
        private void DeletePackageCategory(PackageCategory category, List<PackageCategory> categoriesToRemove)
        {
            var storageFilePath = $"{AMFileShare}\\{Environment.Id}\\config\\packagecategories\\{category.Id}.xml";

            // delete file
            if (File.Exists(storageFilePath))
                File.Delete(storageFilePath);

            categoriesToRemove.Add(category);
        }

        /// <summary>
        /// Children are found by ParentId, not by the Parent reference, and are handled depth-first
        /// so descendants are listed before their ancestors.
        /// </summary>
        private void DeletePackageCategoryRecursively(PackageCategory category, List<PackageCategory> categoriesToRemove)
        {
            foreach (var childCategory in Environment.PackageCategories.Where(o => o.ParentId == category.Id))
            {
                DeletePackageCategoryRecursively(childCategory, categoriesToRemove);
            }

            DeletePackageCategory(category, categoriesToRemove);
        }

        /// <summary>
        /// Each affected package is detached and then saved through EditPackage, so its file loses
        /// the category too.
        /// </summary>
        private void SetPackageCategoryToNull(Guid packageCategoryId)
        {
            foreach (var package in Environment.Packages.Where(package => package.PackageCategory != null && package.PackageCategory.Id == packageCategoryId))
            {
                package.PackageCategory = null;
                EditPackage(package.Id);
            }
        }
        /// <summary>
        /// Each plugin gets its own folder named by Id holding Plugin.xml. plugin.Path is set to
        /// that folder only after the file is saved.
        /// </summary>
        public void AddPlugin(Plugin plugin)
        {
            CheckLicense();
            var packageXmlPath = $"{AMFileShare}\\{Environment.Id}\\config\\plugins\\{plugin.Id}\\Plugin.xml";
            ValidatePlugin(plugin, true);
            var doc = GetNewDocument();
            doc.Add(GetPluginAsXElement(plugin));
            var xmlDirectory = Directory.GetParent(packageXmlPath).ToString();
            if (!Directory.Exists(xmlDirectory))
                Directory.CreateDirectory(xmlDirectory);
            doc.Save(packageXmlPath);
            plugin.Path = xmlDirectory;
            Environment.Plugins.Add(plugin);
            AddAuditingRecord(plugin.Id, plugin.Name, "Plugin", ChangeType.Create, "");
        }

        /// <summary>
        /// Metadata is updated before the root is rebuilt, so the saved file carries the refreshed
        /// metadata.
        /// </summary>
        public void EditPlugin(Guid pluginId)
        {
            CheckLicense();
            var plugin = Environment.Plugins.FirstOrDefault(c => c.Id == pluginId);
            if (plugin == null)
                throw new Exception(string.Format("Plugin object with specified ID ({0}) not found", pluginId));

            ValidatePlugin(plugin, false);

            var packageFilePath = $"{AMFileShare}\\{Environment.Id}\\config\\plugins\\{pluginId}\\Plugin.xml";

            var doc = XDocument.Load(packageFilePath);

            Metadata.UpdateMetadata(plugin.Metadata);

            if (doc.Root != null)
                doc.Root.Remove();

            doc.Add(GetPluginAsXElement(plugin));
            doc.Save(packageFilePath);
            AddAuditingRecord(plugin.Id, plugin.Name, "Plugin", ChangeType.Update, "");
        }

        /// <summary>
        /// The plugin folder is deleted recursively even if the plugin is not loaded in memory.
        /// Overridden variables and the audit record are only handled when the plugin is found.
        /// </summary>
        public void DeletePlugin(Guid pluginId)
        {
            CheckLicense();
            var pluginDirectory = Directory
                .GetParent($"{AMFileShare}\\{Environment.Id}\\config\\plugins\\{pluginId}\\Plugin.xml").ToString();

            if (Directory.Exists(pluginDirectory))
                Directory.Delete(pluginDirectory, true);
            var packageToDelete = Environment.Plugins.FirstOrDefault(p => p.Id == pluginId);
            if (packageToDelete != null)
            {
                Environment.Plugins.Remove(packageToDelete);
                DeleteOverriddenVariables(packageToDelete.Id);
                AddAuditingRecord(packageToDelete.Id, packageToDelete.Name, "Plugin", ChangeType.Delete, "");
            }
        }

        /// <summary>
        /// Stores Id, Name, a copy of the metadata element and the action set; plugin.Path is not
        /// written to the file.
        /// </summary>
        private XElement GetPluginAsXElement(Plugin plugin)
        {
            return new XElement("Plugin", new XElement("Id", plugin.Id),
                new XElement("Name", plugin.Name),
                new XElement(GetMetadataAsXElement(plugin.Metadata)),
                GetActionSetAsXElement(plugin));
        }
        public void ValidatePlugin(Plugin plugin, bool isNew)
        {
            ValidateObject(plugin, "Plugin", isNew);
        }

        /// <summary>
        /// Metadata is filled in when missing, so the saved layer always has a Metadata element
        /// built from a real object.
        /// </summary>
        public void AddUserTargetedLayer(UserTargetedLayer utLayer)
        {
            CheckLicense();
            ValidateUserTargetedLayer(utLayer, true);
            var storageFilePath = $"{AMFileShare}\\{Environment.Id}\\config\\usertargetedlayers\\{utLayer.Id}.xml";
            if (utLayer.Metadata == null)
                utLayer.Metadata = Data.Types.Metadata.CreteNewMetadata();
            var doc = GetNewDocument();
            doc.Add(GetUserTargetedLayerAsXElement(utLayer));
            var xmlDirectory = $"{AMFileShare}\\{Environment.Id}\\config\\usertargetedlayers";
            if (!Directory.Exists(xmlDirectory))
                Directory.CreateDirectory(xmlDirectory);
            doc.Save(storageFilePath);
            Environment.UserTargetedLayers.Add(utLayer);
            AddAuditingRecord(utLayer.Id, utLayer.Name, utLayer.ToDisplayString(), ChangeType.Create, "");
        }

        /// <summary>
        /// The layer's file must exist, since XDocument.Load throws on a missing file. Its root is
        /// replaced with one built from the in-memory layer, including its current package list.
        /// </summary>
        public void EditUserTargetedLayer(Guid utLayerId)
        {
            CheckLicense();
            var utLayer = Environment.UserTargetedLayers.FirstOrDefault(l => l.Id == utLayerId);
            if (utLayer == null)
                throw new Exception(string.Format("User targeted layer object with specified ID ({0}) not found", utLayerId));

            ValidateUserTargetedLayer(utLayer, false);

            var userTargetedLayerFilePath = $"{AMFileShare}\\{Environment.Id}\\config\\usertargetedlayers\\{utLayerId}.xml";

            var doc = XDocument.Load(userTargetedLayerFilePath);
            Metadata.UpdateMetadata(utLayer.Metadata);
            if (doc.Root != null)
                doc.Root.Remove();

            doc.Add(GetUserTargetedLayerAsXElement(utLayer));
            doc.Save(userTargetedLayerFilePath);
            AddAuditingRecord(utLayer.Id, utLayer.Name, utLayer.ToDisplayString(), ChangeType.Update, "");
        }

        /// <summary>
        /// The audit record is written before the layer leaves the in-memory list, while its name
        /// and display string are still at hand.
        /// </summary>
        public void DeleteUserTargetedLayer(Guid utLayerId)
        {
            CheckLicense();
            var utLayer = Environment.UserTargetedLayers.FirstOrDefault(l => l.Id == utLayerId);
            if (utLayer == null)
                throw new Exception(string.Format("User targeted layer object with specified ID ({0}) not found", utLayerId));
            var userTargetedLayerFilePath = $"{AMFileShare}\\{Environment.Id}\\config\\usertargetedlayers\\{utLayerId}.xml";
            if (File.Exists(userTargetedLayerFilePath))
                File.Delete(userTargetedLayerFilePath);
            AddAuditingRecord(utLayer.Id, utLayer.Name, utLayer.ToDisplayString(), ChangeType.Delete, "");
            Environment.UserTargetedLayers.Remove(utLayer);
        }

        /// <summary>
        /// Only changes the in-memory package list; nothing is written to disk in this method.
        /// Adding a package the layer already holds, by Equals, throws.
        /// </summary>
        public void AddUserTargetedLayerPackage(Guid utLayerId, Guid packageId)
        {
            CheckLicense();
            var userTargetedLayer = Environment.UserTargetedLayers.FirstOrDefault(o => o.Id == utLayerId);
            if (userTargetedLayer == null)
                throw new Exception(string.Format("User targeted layer object with specified ID ({0}) not found", utLayerId));

            var package = Environment.Packages.FirstOrDefault(o => o.Id == packageId);
            if (package == null)
                throw new Exception(string.Format("Package object with specified ID ({0}) not found", packageId));

            if (userTargetedLayer.Packages == null)
                userTargetedLayer.Packages = new List<Package>();

            var utLayerPackage = userTargetedLayer.Packages.FirstOrDefault(p => p.Equals(package));

            if (utLayerPackage == null)
            {
                userTargetedLayer.Packages.Add(package);
            }
            else
            {
                throw new Exception("The package \"" + package.Name + "\" cannot be added because the " +
                                    userTargetedLayer.ToDisplayString() + " already contains it.");
            }
        }

        public void ValidateUserTargetedLayer(UserTargetedLayer utLayer, bool isNew)
        {
            ValidateObject(utLayer, utLayer.ToDisplayString(), isNew);
        }

        /// <summary>
        /// Null entries are skipped, and packages sharing an Id are written once, keeping the
        /// first.
        /// </summary>
        private static XElement GetUtlPackagesElementAsXElement(UserTargetedLayer utLayer)
        {
            var packagesElement = new XElement("Packages");
            if (utLayer.Packages != null)
            {
                foreach (var package in utLayer.Packages.Where(p => p != null).DistinctBy(p => p.Id))
                {
                    packagesElement.Add(new XElement("Package", new XElement("PackageId", package.Id)));
                }
            }
            return packagesElement;
        }

        private XElement GetUserTargetedLayerAsXElement(UserTargetedLayer utLayer)
        {
            return new XElement("UserTargetedLayer", new XElement("Id", utLayer.Id),
                new XElement("Name", utLayer.Name),
                new XElement("AutoAddPrefix", utLayer.AutoAddPrefix),
                new XElement("SecurityGroup", utLayer.SecurityGroup),
                new XElement(GetMetadataAsXElement(utLayer.Metadata)),
                GetUtlPackagesElementAsXElement(utLayer));
        }

        /// <summary>
        /// The XML file is chosen from the parent component's path, type and variable scope. Global
        /// variables go to the environment list; any other scope goes to the component's private
        /// list, which is created when missing.
        /// </summary>
        public void AddVariable(Variable variable)
        {
            CheckLicense();
            ValidateVariable(variable, true);
            var component = Environment.GetComponent(variable.ParentId);
            var variableXmlPath = GetVariableXmlPath(component, variable);
            AddVariable(variable, variableXmlPath);
            if (variable.VariableScope == VariableScope.Global)
                Environment.Variables.Add(variable);
            else
            {
                if (component.PrivateVariables == null)
                    component.PrivateVariables = new List<Variable>();
                component.PrivateVariables.Add(variable);
            }
        }

        /// <summary>
        /// The Variable element is appended to the root of the existing file, or of a new document
        /// with a Variables root, and then saved.
        /// </summary>
        private void AddVariable(Variable variable, string variableXmlPath)
        {
            var doc = GetNewOrExistingDocument(variableXmlPath, "Variables");
            doc.Root.Add(GetVariableAsXElement(variable));
            doc.Save(variableXmlPath);
        }

        /// <summary>
        /// Dispatches on the runtime type. A plain Variable is stored as a new variable and an
        /// OverriddenVariable as an override. Action item variables throw, and any other IVariable
        /// type does nothing.
        /// </summary>
        public void AddVariable(IVariable ivariable)
        {
            CheckLicense();
            if (ivariable == null)
                throw new Exception("Variable cannot be null.");

            if (ivariable is Variable)
            {
                // The cast makes the call below bind to the AddVariable(Variable) overload instead
                // of recursing into this one.
                var variable = (Variable)ivariable;
                AddVariable(variable);
            }
            else if (ivariable is OverriddenVariable)
            {
                var variable = (OverriddenVariable)ivariable;
                SetVariableOverride(variable);
            }
            else if (ivariable is ActionItemVariable)
            {
                throw new Exception("Do not use this method for action item variables.");
            }
        }

        private string GetVariableXmlPath(Component component, Variable variable)
        {
            return GetVariableXmlPath(component.Path, component.ComponentType, variable.VariableScope);
        }

        /// <summary>
        /// Chooses the Value format from the declared type, not from value.GetType(). Types in the
        /// BraviDor.Data.Types namespace are nested as serialized XML, while other values use
        /// ToString, so an int 5 becomes &lt;Value&gt;5&lt;/Value&gt;. A null value becomes an
        /// empty Value element.
        /// </summary>
        private XElement GetVariableValueAsXElement(object value, Type type)
        {
            XElement element;
            if (value == null)
                element = new XElement("Value", "");
            else if (type.ToString().StartsWith("BraviDor.Data.Types."))
                element = new XElement("Value", SerializeObjectToXElement(value));
            else
                element = new XElement("Value", value.ToString());
            return element;
        }
    }
}
