/*
 * Reads import archives: zip files with a root contents.xml and collection XML files under
 * Collections/. It turns their XML into import descriptions: collections, layers, packages with
 * their files, media and category, and collection–package links. Each entry is flagged by whether
 * the current Environment already holds it. The public ReadImportManifest overloads feed one
 * private XDocument parser, which builds entries through GetIdNamePair and GetPackageInfo. The
 * path overload also checks each collection's event map and, on most other failures, retries with
 * ReadImportManifestMS. ImportCategoryFromList separately adds a category and its missing
 * ancestors to the environment, parents first, through AddPackageCategory.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BraviDor.Data.Exceptions;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using BraviDor.Data.Import;
using BraviDor.Data.Types.Import;
using Ionic.Crc;
using Ionic.Zip;

#endregion

namespace BraviDor.Data
{
    public partial class DataManager
    {
        /// <summary>
        /// Walks upward from initialCategoryId through ParentId links in categories, queuing each
        /// category whose id and name both match no environment category. For example, with chain
        /// C→B→A (A a root) and only B's name already present, the queue is C, A; after reversal A
        /// is added before C, and C's parent B is then resolved by name.
        /// </summary>
        private void ImportCategoryFromList(Guid initialCategoryId, List<PackageCategoryInfo> categories)
        {
            var needToImportList = new List<PackageCategoryInfo>();
            var currentCategoryId = initialCategoryId;

            // The walk stops at a root (ParentId of Guid.Empty) or at an entry without an id; it
            // does not stop at categories that already exist, so their ancestors are still
            // examined.
            while (currentCategoryId != Guid.Empty)
            {
                var packageCategory = categories.FirstOrDefault(pc => pc.Id == currentCategoryId);
                if (packageCategory.Id == Guid.Empty)
                {
                    break;
                }
                // All(...) is true only when every environment category differs in both id and
                // name, so a match on either one keeps the category out of the queue.
                if (Environment.PackageCategories.All(c => c.Id != currentCategoryId && c.Name != packageCategory.Name))
                {
                    needToImportList.Add(packageCategory);
                }
                currentCategoryId = packageCategory.ParentId;
            }

            // Reversing puts the topmost ancestor first, so each parent is in the environment
            // before its children are added.
            needToImportList.Reverse();
            for (var i = 0; i < needToImportList.Count; i++)
            {
                var packageCategoryInfo = needToImportList[i];
                // Only environment categories are checked here. Parents queued earlier in this
                // loop have already been added by then, so a child points at its real parent. A
                // parent that was not queued because its name already exists is found by that
                // name. A parent found nowhere is cleared to Guid.Empty and the child becomes a root.
                if (packageCategoryInfo.ParentId != Guid.Empty)
                {
                    var parentName = categories.FirstOrDefault(pc => pc.Id == packageCategoryInfo.ParentId).Name;
                    var parent = Environment.PackageCategories.FirstOrDefault(pc => pc.Id == packageCategoryInfo.ParentId)
                                 ?? Environment.PackageCategories.FirstOrDefault(pc => pc.Name == parentName);
                    packageCategoryInfo.ParentId = parent == null ? Guid.Empty : parent.Id;
                }
                // A queued category whose id is already in the environment is passed on as the
                // existing object instead of a new one.
                var pkgCat = Environment.PackageCategories.FirstOrDefault(pc => pc.Id == packageCategoryInfo.Id);
                if (pkgCat != null)
                {
                    AddPackageCategory(pkgCat);
                    continue;
                }

                // The new category takes the ParentId as remapped above, not necessarily the one
                // from the archive.
                var newPkgCat = new PackageCategory { Id = packageCategoryInfo.Id, Name = packageCategoryInfo.Name, ParentId = packageCategoryInfo.ParentId };
                AddPackageCategory(newPkgCat);
            }
        }

        /// <summary>
        /// Reads packages and package categories from contents.xml in an already opened zip, which
        /// the caller still owns and disposes. A missing contents.xml entry, bad XML or any parse
        /// error is written to the console and replaced by one generic exception, so the original
        /// type and message do not reach the caller.
        /// </summary>
        private ImportedPackagesAndCategories ReadImportedPackageCategories(ZipFile zip)
        {
            var packageInfo = new List<PackageInfo>();
            var packageCategories = new List<PackageCategoryInfo>();
            try
            {
                // The name must equal contents.xml ignoring case, so only an entry at the archive
                // root matches; First throws when there is none, which the catch below reports.
                using (CrcCalculatorStream fileStream = zip.Entries.First(e => e.FileName.Equals("contents.xml", StringComparison.OrdinalIgnoreCase)).OpenReader())
                {
                    var packageAndCategoriesDoc = XDocument.Load(fileStream);
                    var metaData = packageAndCategoriesDoc.Root;
                    var packages = metaData?.Element("Packages");

                    if (packages != null)
                    {
                        // Copying the lazy GetPackageInfo query into a list runs it here, inside
                        // the try, so id parsing and existence checks fail into the catch and not
                        // later in the caller.
                        packageInfo = new List<PackageInfo>(packages.Element("Package") == null ? new List<PackageInfo>() : GetPackageInfo(packages.Elements("Package")));
                    }

                    // Categories are read even when Packages is absent; a document without a root
                    // gives an empty list.
                    packageCategories = GetPackageCategoryInfo(metaData);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw new Exception("Problem encountered while reading archive file.");
            }

            return new ImportedPackagesAndCategories
            {
                PackageInfos = packageInfo,
                Categories = packageCategories
            };
        }

        /// <summary>
        /// The package categories that an archive's contents.xml lists.
        /// </summary>
        private static List<PackageCategoryInfo> GetPackageCategoryInfo(XElement metaData)
        {
            var packageCategories = new List<PackageCategoryInfo>();
            var packageCatsElements = metaData?.Element("PackageCategories");
            if (packageCatsElements != null)
            {
                foreach (var packageCatElement in packageCatsElements.Elements("PackageCategory"))
                {
                    var name = packageCatElement.Element("CategoryName").Value;
                    var id = packageCatElement.Element("CategoryID").Value;
                    var parentId = packageCatElement.Element("CategoryParentID").Value;
                    // Guid.Parse throws on a missing or badly formed id. The callers report this
                    // as the general read error.
                    packageCategories.Add(new PackageCategoryInfo { Name = name, Id = Guid.Parse(id), ParentId = Guid.Parse(parentId) });
                }
            }

            return packageCategories;
        }

        /// <summary>
        /// Reads the manifest from an archive path. A missing file throws before the try, so no
        /// fallback is attempted for it. Otherwise contents.xml is parsed, then the collection
        /// files are checked. Any failure except ObjectNotFoundException, including the
        /// corrupted-file errors thrown below, is caught, and the archive is re-read with
        /// ReadImportManifestMS. If that also fails, one generic exception is thrown.
        /// </summary>
        public ImportInfo ReadImportManifest(string inputPath)
        {
            if (!File.Exists(inputPath))
            {
                throw new Exception("Archive file could not be found.");
            }
            ImportInfo info;
            try
            {
                using (var zip = ZipFile.Read(inputPath))
                {
                    using (var fileStream = zip.Entries.First(e => e.FileName.Equals("contents.xml", StringComparison.OrdinalIgnoreCase)).OpenReader())
                    {
                        var importDoc = XDocument.Load(fileStream);
                        info = ReadImportManifest(importDoc);
                    }

                    // The event map check runs only when the manifest lists at least one
                    // collection, and then covers every .xml entry under Collections/.
                    if (info.Collections != null && info.Collections.Count > 0)
                    {
                        //Check eventmap for collections is present
                        var collectionEntries = zip.Entries
                            .Where(e => e.FileName.StartsWith("Collections/") &&
                                        e.FileName.EndsWith(".xml"));

                        foreach (var collEntry in collectionEntries)
                        {
                            using (var fileStream = collEntry.OpenReader())
                            {
                                var collectionDoc = XDocument.Load(fileStream);
                                if (collectionDoc.Root != null)
                                {
                                    var eventMapIdElement = collectionDoc.Root.Element("EventMapId");

                                    // A collection file without an EventMapId, or with an empty
                                    // one, passes without a check.
                                    if (eventMapIdElement != null &&
                                        !string.IsNullOrEmpty(eventMapIdElement.Value))
                                    {
                                        Guid eventMapId;
                                        if (Guid.TryParse(eventMapIdElement.Value, out eventMapId))
                                        {
                                            var eventMap = Environment.EventMap.FirstOrDefault(e => e.Id == eventMapId);
                                            if (eventMap == null)
                                            {
                                                throw new ObjectNotFoundException(
                                                    "The collection type of this collection is not available in this environment, unable to import this collection.");
                                            }
                                        }
                                        else
                                        {
                                            // This exception, like the one for a missing root
                                            // below, is caught by the general handler and leads to
                                            // the ReadImportManifestMS retry, not straight to the
                                            // caller.
                                            throw
                                                new Exception(
                                                    string.Format(
                                                        "Corrupted XML file: {0}",
                                                        collEntry.FileName));
                                        }
                                    }
                                }
                                else
                                {
                                    throw
                                        new Exception(
                                            string.Format(
                                                "Corrupted XML file: {0}",
                                                collEntry.FileName));
                                }
                            }
                        }
                    }
                }
            }
            catch (ObjectNotFoundException)
            {
                //This exception must be rethrown, otherwise it would be wrapped in a new Exception
                throw;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                try
                {
                    info = ReadImportManifestMS(inputPath);
                }
                catch (Exception excpt)
                {
                    Console.WriteLine(excpt.Message);
                    throw new Exception("Problem encountered while reading archive file.");
                }
            }

            return info;
        }

        /// <summary>
        /// Reads the manifest from contents XML already held in memory, then requires every id in
        /// EventMapIds to exist in Environment.EventMap; an empty EventMapIds passes. XML or parse
        /// errors here propagate unwrapped, with no fallback.
        /// </summary>
        public ImportInfo ReadImportManifest(AmImportInfo importInfo)
        {
            var contentsXmlDocument = XDocument.Parse(importInfo.ContentsXml);
            var info = ReadImportManifest(contentsXmlDocument);

            if (importInfo.EventMapIds.Any(eventMapId => Environment.EventMap.FirstOrDefault(e => e.Id == eventMapId) == null))
            {
                throw new ObjectNotFoundException(
                    "The collection type of this collection is not available in this environment, unable to import this collection.");
            }

            return info;
        }

        /// <summary>
        /// Parses a contents document into ImportInfo. Collections and layers are flagged as
        /// existing by id against the environment. When the root has none of Collections, Layers or
        /// Packages, the root element itself is read as one package description.
        /// </summary>
        private ImportInfo ReadImportManifest(XDocument contentsXmlDocument)
        {
            var importElement = contentsXmlDocument.Root;
            var collectionsElements = importElement?.Element("Collections");
            var layersElements = importElement?.Element("Layers");
            var packagesElements = importElement?.Element("Packages");
            var collectionPackagesElements = importElement?.Element("CollectionPackages");

            // For example, a root holding only Name, Id and Files children sets this flag, and
            // that root becomes the single package.
            var isDeveloperConnect = collectionsElements == null && layersElements == null && packagesElements == null;

            var collectionElement = collectionsElements?.Element("Collection");
            var layerElement = layersElements?.Element("Layer");
            var packageElement = packagesElements?.Element("Package");

            // Testing for a first Collection child makes an empty Collections element give an
            // empty list instead of running GetIdNamePair.
            var collections = collectionElement == null
                ? new List<IdNamePair>()
                : GetIdNamePair(collectionsElements.Elements("Collection"), Environment.Collections.Select(c => c.Id.ToString()));

            // Copying into a list runs the lazy query now, so Guid parsing errors and existence
            // checks happen inside this method.
            var collList = new List<IdNamePair>(collections);

            var layers = layerElement == null
                ? new List<IdNamePair>()
                : GetIdNamePair(layersElements.Elements("Layer"), Environment.Layers.Select(l => l.Id.ToString()));

            var layerList = new List<IdNamePair>(layers);

            // A Packages element with no Package children gives an empty list even when
            // Collections and Layers are also absent, because the root fallback only applies when
            // all three sections are missing.
            var packages = packageElement == null
                ? !isDeveloperConnect
                    ? new List<PackageInfo>()
                    : GetPackageInfo(new List<XElement> { importElement }.AsEnumerable())
                : GetPackageInfo(packagesElements.Elements("Package"));

            // CollectionPackages is passed as null when the element is absent and as a list,
            // possibly empty, when present; each pair needs parseable Collection and Package ids
            // or Guid.Parse throws.
            return new ImportInfo(
                collList,
                layerList,
                new List<PackageInfo>(packages),
                collectionPackagesElements == null
                    ? null
                    : collectionPackagesElements.Elements("CollectionPackage")
                        .Select(
                            cp =>
                                new CollectionPackageInfo(
                                    Guid.Parse(cp.Element("Collection").Value),
                                    Guid.Parse(cp.Element("Package").Value)))
                        .ToList());
        }

        /// <summary>
        /// Builds a lazy sequence of id and name pairs. Name, Id and ParentId are required. The
        /// exists flag compares the Id text ordinally with each entry of idList, which is
        /// re-enumerated for every element. Guid.Empty is never counted as existing.
        /// </summary>
        private IEnumerable<IdNamePair> GetIdNamePair(IEnumerable<XElement> elements, IEnumerable<string> idList)
        {
            return
                elements.Select(
                    col =>
                    new IdNamePair(
                        col.Element("Name").Value,
                        Guid.Parse(col.Element("Id").Value),
                        idList.Any(
                            id =>
                            id.Equals(col.Element("Id").Value) && !id.Equals(Guid.Empty.ToString())),
                        Guid.Parse(col.Element("ParentId").Value)));
        }
        /// <summary>
        /// Builds a lazy PackageInfo for each element. Id and Files are required. Name defaults to
        /// Imported_Package_ followed by the id. A missing or empty ParentId becomes Guid.Empty,
        /// and a missing HasGlobalVariables means false.
        /// </summary>
        private IEnumerable<PackageInfo> GetPackageInfo(IEnumerable<XElement> elements)
        {
            return elements
                    .Select(
                        ele =>
                        {
                            var filesElement = ele.Element("Files");
                            var nameElement = ele.Element("Name");
                            var idElement = ele.Element("Id");
                            var parentIdElement = ele.Element("ParentId");
                            var packageCategoryElement = ele.Element("PackageCategory");
                            var hasGlobalVarsElement = ele.Element("HasGlobalVariables");
                            var mediaElement = ele.Element("Media");

                            var packageInfo = new PackageInfo(new IdNamePair(nameElement == null
                                ? string.Format("Imported_Package_{0}", idElement.Value)
                                : nameElement.Value, Guid.Parse(idElement.Value), DoesPackageExist(Guid.Parse(idElement.Value)), parentIdElement == null ? Guid.Empty : string.IsNullOrEmpty(parentIdElement.Value) ? Guid.Empty : new Guid(parentIdElement.Value)),
                                bool.Parse(hasGlobalVarsElement == null
                                    ? false.ToString()
                                    : hasGlobalVarsElement.Value));

                            // A category is set only when both CategoryName and CategoryId are
                            // present; otherwise, or without a PackageCategory element,
                            // PackageCategoryInfo.Empty is used.
                            packageInfo.PackageCategoryInfo = packageCategoryElement == null
                                ? PackageCategoryInfo.Empty
                                : packageCategoryElement.Element("CategoryName") != null &&
                                    packageCategoryElement.Element("CategoryId") != null
                                    ? new PackageCategoryInfo
                                    {
                                        Id = new Guid(packageCategoryElement.Element("CategoryId").Value),
                                        Name = packageCategoryElement.Element("CategoryName").Value,
                                        AlreadyExists = DoesPackageCategoryExist(packageCategoryElement.Element("CategoryId").Value)
                                    }
                                    : PackageCategoryInfo.Empty;

                            // Within Files, only ArrayOfString is optional; without it the file
                            // list is empty.
                            var arrayOfString = filesElement.Element("ArrayOfString");

                            packageInfo.FileList = arrayOfString != null
                                ? (List<string>)DeserializeXElementToObject(arrayOfString, typeof(List<string>))
                                : new List<string>();


                            packageInfo.MediaId = mediaElement == null
                                    ? Guid.Empty
                                    : Guid.Parse(mediaElement.Element("MediaId").Value);

                            // Revision is converted to Int16, so a value outside -32768 to 32767
                            // or not numeric throws; with Media present, MediaId and Revision are
                            // both required.
                            packageInfo.MediaRevisionId = mediaElement == null
                                    ? 0
                                    : Convert.ToInt16(mediaElement.Element("Revision").Value);


                            var mediaId = mediaElement == null
                                    ? Guid.Empty
                                    : Guid.Parse(mediaElement.Element("MediaId").Value);

                            var revisionId = mediaElement == null
                                    ? 0
                                    : Convert.ToInt16(mediaElement.Element("Revision").Value);

                            // Without a Media element the existence check is made with Guid.Empty
                            // and revision 0.
                            packageInfo.MediaAndRevisionExists = DoesMediaAndRevisionExist(mediaId, revisionId);

                            return packageInfo;
                        });
        }
    }
}
