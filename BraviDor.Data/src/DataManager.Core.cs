/*
 * Persists environment configuration objects (collections, computers, configuration categories and
 * the environment itself) as one XML file each under {AMFileShare}\{EnvironmentId}\config, and
 * keeps the in-memory Environment lists in step with those files. Public add, edit and delete
 * methods first check the license, then validate against the matching Environment list, then write
 * or delete the file, and only then change the list. Validation is shared: ValidateObject checks
 * the Id and name rules for any IAMObject, using GetObjectList to choose the list to compare
 * against. Serialization helpers turn each object into an XElement, and SerializeObjectToXElement
 * encrypts password fields on a clone before writing them. Collection deletion takes locks through
 * the lazily created AMFileLocker and cascades to child collections and to the computers assigned
 * to them.
 */
using BraviDor.Data.Auditing;
using BraviDor.Data.Exceptions;
using BraviDor.Data.Extensions;
using BraviDor.Data.FileLocking;
using BraviDor.Data.Licensing;
using BraviDor.Data.Threading;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using BraviDor.Data.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace BraviDor.Data
{
    public partial class DataManager : DataReader
    {
        /// <summary>
        /// Besides the shared Id and name checks, a collection must have a non-empty EventMapId
        /// that exists in Environment.EventMap, and a parent, if set, must already be in
        /// Environment.Collections. Parents are matched by Id only, so an unsaved parent object
        /// with a known Id passes.
        /// </summary>
        public void ValidateCollection(Collection collection, bool isNew)
        {
            ValidateObject(collection, "Collection", isNew);
            if ((collection.Parent != null) && Environment.Collections.All<Collection>(c => c.Id != collection.Parent.Id))
            {
                throw new Exception("The specified parent collection does not exist.");
            }
            if (collection.EventMapId == Guid.Empty)
            {
                throw new Exception("Event map ID is not specified.");
            }
            if ((collection.EventMapId != Guid.Empty) && Environment.EventMap.All<EventMap>(e => e.Id != collection.EventMapId))
            {
                throw new Exception("The specified event map does not exist.");
            }
        }

        /// <summary>
        /// Removes the collection's file if it is present; a missing file is not an error. The
        /// object is only queued in collectionToRemove, and the caller takes it out of
        /// Environment.Collections later.
        /// </summary>
        private void DeleteCollection(Collection collection, List<Collection> collectionToRemove)
        {
            string path = $@"{AMFileShare}\{Environment.Id}\config\collections\{collection.Id}.xml";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            collectionToRemove.Add(collection);
        }

        /// <summary>
        /// Walks the tree depth-first and deletes children before their parent, so the list fills
        /// in post-order: for A with child B and grandchild C it becomes C, B, A. Each child is
        /// locked before its own subtree is visited, and each collection gets one Delete audit
        /// record after its file is removed.
        /// </summary>
        private void DeleteCollectionRecursively(Collection collection, List<Collection> collectionsToRemove)
        {
            foreach (var childCollection in Environment.Collections.Where(c => c.ParentId == collection.Id))
            {
                AMFileLocker.TryLockConditions(childCollection);
                DeleteCollectionRecursively(childCollection, collectionsToRemove);
            }
            DeleteCollection(collection, collectionsToRemove);
            AddAuditingRecord(collection.Id, collection.Name, "Collection", ChangeType.Delete, "");
        }

        /// <summary>
        /// Throws if the Id is unknown, locks the root and deletes the whole subtree before
        /// touching the in-memory list. The list removal is deferred until the recursion ends
        /// because DeleteCollectionRecursively enumerates Environment.Collections with Where, and
        /// removing items during that enumeration would invalidate it.
        /// </summary>
        public void DeleteCollection(Guid collectionId)
        {
            CheckLicense();

            Collection collection = Environment.Collections.FirstOrDefault<Collection>(o => o.Id == collectionId);
            if (collection == null)
            {
                throw new Exception($"Collection object with specified ID ({collectionId}) not found");
            }
            AMFileLocker.TryLockConditions(collection);

            List<Collection> collectionToRemove = new List<Collection>();
            DeleteCollectionRecursively(collection, collectionToRemove);
            foreach (var removedCollection in collectionToRemove)
            {
                Environment.Collections.Remove(removedCollection);
                // Every computer in a removed collection is unassigned and its file is rewritten.
                // The Guid.Empty reset has to come before EditComputer: ValidateComputer rejects a
                // CollectionId that is no longer in Environment.Collections, and the collection
                // was just removed from that list.
                foreach (var computer in Environment.GetComputers(removedCollection.Id))
                {
                    computer.CollectionId = Guid.Empty;
                    this.EditComputer(computer.Id);
                }
            }
            // Only the lock on the root collection is released here.
            AMFileLocker.RemoveLock(collection);
        }

        /// <summary>
        /// A null list gives an empty CollectionLayers element. Entries whose Layer is null are
        /// skipped, and only the layer Id, its order number and the install target type are stored,
        /// not the layer itself.
        /// </summary>
        private XElement GetCollectionLayersAsXElement(List<CollectionLayer> layers)
        {
            XElement element = new XElement("CollectionLayers");
            if (layers != null)
            {
                foreach (CollectionLayer layer in layers)
                {
                    if (layer.Layer != null)
                    {
                        XElement collectionLayerElement = new XElement("CollectionLayer", new XElement("LayerId", layer.Layer.Id), new XElement("ProcessOrderNumber", layer.ProcessOrderNumber), new XElement("InstallTarget", new XElement("InstallTargetType", layer.InstallTarget.InstallTargetType)));
                        element.Add(collectionLayerElement);
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Mirrors the layer serializer: a null list gives an empty CollectionPackages element,
        /// entries without a Package are dropped, and only the package Id, order number and install
        /// target type are written.
        /// </summary>
        private XElement GetCollectionPackagesAsXElement(List<CollectionPackage> packages)
        {
            XElement element = new XElement("CollectionPackages");
            if (packages != null)
            {
                foreach (CollectionPackage package in packages)
                {
                    if (package.Package != null)
                    {
                        XElement collectionPackageElement = new XElement("CollectionPackage", new XElement("PackageId", package.Package.Id), new XElement("OrderNumber", package.OrderNumber), new XElement("InstallTarget", new XElement("InstallTargetType", package.InstallTarget.InstallTargetType)));

                        element.Add(collectionPackageElement);
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Builds the complete Collection element that is stored on disk. ParentId is written as an
        /// empty string when there is no parent or the parent's Id is Guid.Empty. Version goes
        /// through SerializeObjectToXElement, so a null version leaves an empty Version element.
        /// </summary>
        private XElement GetCollectionAsXElement(Collection collection)
        {
            var root = new XElement(
                "Collection",
                new XElement("Id", collection.Id),
                new XElement("Name", collection.Name),
                new XElement("Description", collection.Description),
                GetMetadataAsXElement(collection.Metadata),
                new XElement("EnvironmentId", Environment.Id),
                new XElement("Version", SerializeObjectToXElement(collection.Version)),
                new XElement("ParentId", collection.Parent == null ? "" : (collection.Parent.Id == Guid.Empty ? "" : collection.Parent.Id.ToString())),
                new XElement("EventMapId", collection.EventMapId),
                new XElement("AutoAddRule", collection.AutoAddRule),
            GetCollectionLayersAsXElement(collection.Layers),
            GetCollectionPackagesAsXElement(collection.Packages),
                GetOverriddenVariablesAsXElement(collection.OverriddenVariables));
            // Deduplication runs on the finished tree, because the overrides element comes from
            // the shared GetOverriddenVariablesAsXElement helper.
            FixDuplicatedOverrides(root);
            
            return root;
        }

        /// <summary>
        /// User can add duplicated overridden variables.
        ///  Because of that there is an additional step at the end of the saving proces.
        ///  This step will remove duplicated overrides.
        /// </summary>
        /// <param name="rootElement">
        /// XElement that represents whole collection.
        /// This element will be searched for OverriddenVariablesElement.
        /// </param>
        private void FixDuplicatedOverrides(XElement rootElement)
        {
            // Any failure, for example a Variable element without an Id or ParentId child (which
            // makes .Value throw), is only written to standard error. The collection is then saved
            // with its duplicates still in place.
            try
            {
                XElement overridesRootElement = rootElement?.Element("OverriddenVariables");
                if (overridesRootElement == null)
                {
                    return;
                }
                var overridenElements = overridesRootElement.Elements("Variable").ToList();
                // A duplicate is the same variable Id overridden for the same ParentId. The same
                // variable for two different targets forms two groups and both are kept.
                var overridenVariablesIds = overridenElements.GroupBy(e => new
                {
                    VariableId = e.Element("Id")
                        .Value,
                    TargetId = e.Element("ParentId")
                        .Value
                });
                foreach (var overrideGroup in overridenVariablesIds.ToList())
                {
                    // With 3 entries in a group, TakeLast(2) removes the second and third, keeping
                    // the earliest in document order. A group of 1 gives TakeLast(0), which
                    // removes nothing.
                    var overideOccurences = overrideGroup.Count();
                    //take all duplicated override entries, keeping the first one
                    var overridenVariablesToRemove = overrideGroup.TakeLast(overideOccurences - 1);
                    // ToList copies the elements first so that Remove does not change the sequence
                    // being iterated.
                    overridenVariablesToRemove.ToList().ForEach(element => element.Remove());
                }
            }catch (Exception ex)
            {
                Console.Error.WriteLine("Removing of duplicated overrides failed. "+ex.Message);
            }
        }

       

        /// <summary>
        /// Optional references are written as empty strings: ConfigurationCategoryId when no
        /// category is set, and ParentId when it is Guid.Empty. A null ActionSets list yields an
        /// empty ActionSets element.
        /// </summary>
        private XElement GetActionSetAsXElement(Component component)
        {
            XElement element = new XElement("ActionSets") { };
            if (component.ActionSets != null)
            {
                foreach (ActionSet set in component.ActionSets)
                {
                    element.Add(new XElement("ActionSet",
                        new XElement("Id", set.Id),
                        new XElement("ConfigurationCategoryId", (set.ConfigurationCategory != null) ? set.ConfigurationCategory.Id.ToString() : ""),
                        new XElement("PluginId", set.PluginId),
                        new XElement("ParentId", (set.ParentId != Guid.Empty) ? set.ParentId.ToString() : ""),
                        new XElement("Name", set.Name),
                        new XElement("OrderNumber", set.OrderNumber),
                        new XElement("Enabled", set.Enabled),
                        new XElement("FilterExpression",set.FilterExpression)));
                }
            }
            return element;
        }

      


        /// <summary>
        /// The license check uses the current computer count before this computer is added. The
        /// file is written before the object is added to Environment.Computers, so if validation or
        /// the save throws, the in-memory list is left unchanged.
        /// </summary>
        public void AddComputer(Computer computer)
        {
            CheckLicense(Environment.Computers.Count, 0);
            ValidateComputer(computer, true);
            string path = $@"{AMFileShare}\{Environment.Id}\config\systems\{computer.Id}.xml";
            XDocument document = GetNewDocument();
            document.Add(GetComputerAsXElement(computer));
            string directoryName = $@"{AMFileShare}\{Environment.Id}\config\systems";
            // The systems folder is created on the first add into an environment.
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            document.Save(path);
            Environment.Computers.Add(computer);
        }


        /// <summary>
        /// Saves changes that were already made to the in-memory object; the caller passes only the
        /// Id. The file must already exist, because XDocument.Load throws when it does not. The old
        /// root is replaced and the loaded declaration is kept.
        /// </summary>
        public void EditComputer(Guid computerId)
        {
            CheckLicense();
            Computer computer = Environment.Computers.FirstOrDefault<Computer>(c => c.Id == computerId);
            if (computer == null)
            {
                throw new Exception($"Computer object with specified ID ({computerId}) not found");
            }
            // With isNew false, the object itself is excluded by reference, so a computer does not
            // clash with its own Id or name.
            this.ValidateComputer(computer, false);
            string path = $@"{AMFileShare}\{Environment.Id}\config\systems\{computerId}.xml";
            XDocument document = XDocument.Load(path);
            if (document.Root != null)
            {
                document.Root.Remove();
            }
            document.Add(GetComputerAsXElement(computer));
            document.Save(path);
        }

        /// <summary>
        /// Tolerates a missing file and a missing list entry, so calling it twice does not throw.
        /// No validation or lock is done, and collections are not updated.
        /// </summary>
        public void DeleteComputer(Guid computerId)
        {
            CheckLicense();
            string path = $@"{AMFileShare}\{Environment.Id}\config\systems\{computerId}.xml";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            Computer item = Environment.Computers.FirstOrDefault<Computer>(c => c.Id == computerId);
            if (item != null)
            {
                Environment.Computers.Remove(item);
            }
        }

        /// <summary>
        /// Name and Value elements are required; without them .Value throws a
        /// NullReferenceException. BackgroundColor is -1 when the element is absent or empty, and
        /// otherwise goes through int.Parse, so "255" becomes 255 and a non-integer text throws
        /// FormatException.
        /// </summary>
        public KeyValuePair<string, DashboardComputerParamaterData> ReadComputerStatusMetricFile(string xmlPath)
        {
            CheckLicense();
            XElement root = XDocument.Load(xmlPath).Root;
            return new KeyValuePair<string, DashboardComputerParamaterData>(root.Element("Name").Value,
                new DashboardComputerParamaterData
                {
                    Value = root.Element("Value").Value,
                    BackgroundColor = (root.Element("BackgroundColor") != null) ? ((string.IsNullOrEmpty(root.Element("BackgroundColor").Value)) ? -1 : int.Parse(root.Element("BackgroundColor").Value)) : -1
                });
        }


        /// <summary>
        /// Only the collection Id is stored, and Guid.Empty means the computer is unassigned.
        /// </summary>
        private XElement GetComputerAsXElement(Computer computer)
        {
            return new XElement("Computer", new XElement("Id", computer.Id), new XElement("Name", computer.Name), new XElement("CollectionId", computer.CollectionId), GetOverriddenVariablesAsXElement(computer.OverriddenVariables));
        }

        public void ValidateComputer(Computer computer, bool isNew)
        {
            ValidateObject(computer, "Computer", isNew);
            // Guid.Empty is accepted as "no collection"; any other Id must match an existing
            // collection.
            if ((computer.CollectionId != Guid.Empty) && Environment.Collections.All<Collection>(c => c.Id != computer.CollectionId))
            {
                throw new Exception("The specified collection does not exist.");
            }
        }

      

        /// <summary>
        /// Same flow as AddComputer: validate, create the categories folder if needed, save the
        /// file, then add to the list. This path uses the plain license check with no object count.
        /// </summary>
        public void AddConfigurationCategory(ConfigurationCategory category)
        {
            CheckLicense();
            ValidateConfigurationCategory(category, true);
            string path = $@"{AMFileShare}\{Environment.Id}\config\categories\{category.Id}.xml";
            XDocument document = GetNewDocument();
            document.Add(GetConfigurationCategoryAsXElement(category));
            string directoryName = $@"{AMFileShare}\{Environment.Id}\config\categories";
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            document.Save(path);
            Environment.ConfigurationCategories.Add(category);
        }

        /// <summary>
        /// Requires the category file to exist and rewrites its root from the in-memory object
        /// after revalidating names and Ids.
        /// </summary>
        public void EditConfigurationCategory(Guid categoryId)
        {
            CheckLicense();
            ConfigurationCategory category = Environment.ConfigurationCategories.FirstOrDefault<ConfigurationCategory>(o => o.Id == categoryId);
            if (category == null)
            {
                throw new Exception($"Configuration category object with specified ID ({categoryId}) not found");
            }
            ValidateConfigurationCategory(category, false);
            string path = $@"{AMFileShare}\{Environment.Id}\config\categories\{category.Id}.xml";
            XDocument document = XDocument.Load(path);
            if (document.Root != null)
            {
                document.Root.Remove();
            }
            document.Add(GetConfigurationCategoryAsXElement(category));
            document.Save(path);
        }

        /// <summary>
        /// Removes the file and the list entry if they exist. References to the category from
        /// action sets are not touched here.
        /// </summary>
        public void DeleteConfigurationCategory(Guid categoryId)
        {
            CheckLicense();
            string path = $@"{AMFileShare}\{Environment.Id}\config\categories\{categoryId}.xml";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            ConfigurationCategory item = Environment.ConfigurationCategories.FirstOrDefault<ConfigurationCategory>(o => o.Id == categoryId);
            if (item != null)
            {
                Environment.ConfigurationCategories.Remove(item);
            }
        }

        /// <summary>
        /// Categories have no rules beyond the shared Id and name checks.
        /// </summary>
        public void ValidateConfigurationCategory(ConfigurationCategory category, bool isNew)
        {
            ValidateObject(category, "Configuration Category", isNew);
        }

        private static XElement GetConfigurationCategoryAsXElement(ConfigurationCategory category)
        {
            return new XElement("ConfigurationCategory", new XElement("Id", category.Id), new XElement("Name", category.Name));
        }

        /// <summary>
        /// Created on first access and cached in _amFileLocker, so every caller gets the same
        /// locking authority bound to this DataManager.
        /// </summary>
        public AMFileLockingAuthority AMFileLocker
        {
            get
            {
                if (_amFileLocker != null)
                {
                    return _amFileLocker;
                }
                _amFileLocker = new AMFileLockingAuthority(this);
                return _amFileLocker;
            }
        }

        /// <summary>
        /// Only the constructor that takes an environment user name sets a username; the others
        /// leave it empty.
        /// </summary>
        public EnvironmentUser EnvironmentUser { get; internal set; }

        /// <summary>
        /// Initialized before any constructor body runs, so the ReadLicense calls in the
        /// constructors can use it.
        /// </summary>
        public ILicenseManager LicenseManager = new LicenseManager();

        private List<PackageCategory> _exportableCategories = new List<PackageCategory>();

        /// <summary>
        /// Each constructor calls ReadLicense and discards the result, so the license is loaded as
        /// soon as the instance is created.
        /// </summary>
        public DataManager()
        {
            EnvironmentUser = new EnvironmentUser("");
            this.ReadLicense();
        }

        public DataManager(Guid environmentId, string environmentUser = "") : base(environmentId)
        {
            EnvironmentUser = new EnvironmentUser("");
            if (!String.IsNullOrEmpty(environmentUser))
            {
                EnvironmentUser.SetUsername(environmentUser);
            }
            this.ReadLicense();
        }

        public DataManager(string aMFileShare) : base(aMFileShare)
        {
            EnvironmentUser = new EnvironmentUser("");
            this.ReadLicense();
        }

        public DataManager(string fileShare, Guid environmentId) : base(fileShare, environmentId)
        {
            EnvironmentUser = new EnvironmentUser("");
            this.ReadLicense();
        }

        public LicenseInfo ReadLicense()
        {
            return LicenseManager.GetCurrentLicense();
        }

        public LicenseInfo ReadLicense(string path)
        {
            return LicenseManager.ReadLicense(path);
        }

        public LicenseInfo TryGetLicense()
        {
            return LicenseManager.TryGetLicense();
        }

        public void CheckLicenseGracePeriod()
        {
            LicenseManager.CheckLicenseGracePeriod();
        }

        private void CheckLicense()
        {
            LicenseManager.CheckLicense();
        }

        private void CheckLicense(int numberOfObjects, int exceedingObject)
        {
            LicenseManager.CheckLicense(numberOfObjects, exceedingObject);
        }


        /// <summary>
        /// Returns null for a null argument, and also when XmlSerializer throws
        /// InvalidOperationException, for example on a type it cannot serialize. The empty
        /// namespace set keeps the xsi and xsd declarations off the root element.
        /// </summary>
        protected XElement SerializeObjectToXElement(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            XElement element;
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                try
                {

                    // The encrypted password is set on the object returned by Clone, not on the
                    // argument, so the caller keeps the plain value. The serializer was built from
                    // the original runtime type, so the clone is expected to be of that same type.
                    if (obj is Credentials credentials && !string.IsNullOrEmpty(credentials.Password))
                    {
                        obj = credentials.Clone();
                        ((Credentials)obj).Password = Encrypt(credentials.Password);
                    }
                    if (obj is AMPassword password && !password.IsNullOrEmpty())
                    {
                        obj = password.Clone();
                        ((AMPassword)obj).Password = Encrypt(password.Password);
                    }
                    serializer.Serialize(stream, obj, namespaces);
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
                // The stream is rewound before it is read back, because serialization leaves its
                // position at the end.
                stream.Position = 0L;
                element = XDocument.Load(XmlReader.Create(stream)).Root;
            }
            return element;
        }

        protected XDocument GetNewDocument()
        {
            return XmlUtilities.GetNewDocument();
        }

        protected XDocument GetNewOrExistingDocument(string path, string documentRoot)
        {
            return XmlUtilities.GetNewOrExistingDocument(path, documentRoot);
        }

        /// <summary>
        /// Maps an object to the Environment list that holds others of its kind, using is-checks in
        /// the order shown, so the first matching type wins. Any other type throws "Not
        /// implemented", which makes ValidateObject unusable for it.
        /// </summary>
        private IEnumerable<IAMObject> GetObjectList(IAMObject obj)
        {
            IEnumerable<IAMObject> list = new List<IAMObject>();
            if (obj is Collection)
            {
                list = Environment.Collections;
                return list;
            }
            if (obj is Computer)
            {
                list = Environment.Computers;
                return list;
            }
            if (obj is ConfigurationCategory)
            {
                list = Environment.ConfigurationCategories;
                return list;
            }
            if (obj is Filter)
            {
                list = Environment.Filters;
                return list;
            }
            if (obj is Layer)
            {
                list = Environment.Layers;
                return list;
            }
            if (obj is UserTargetedLayer)
            {
                list = Environment.UserTargetedLayers;
                return list;
            }
            if (obj is Package)
            {
                list = Environment.Packages;
                return list;
            }
            if (obj is PackageCategory)
            {
                list = Environment.PackageCategories;
                return list;
            }
            if (obj is Plugin)
            {
                list = Environment.Plugins;
                return list;
            }
            throw new Exception("Not implemented");
        }

        public FileLockObject CreateFileLockObject(IAMObject obj)
        {
            throw new NotImplementedException("The method has been moved to AmFileLockingAuthority.");
        }

        /// <summary>
        /// Keeps an existing version number and only fills in what is missing: a null version
        /// becomes number 0 with the given prefix, and an empty prefix is replaced.
        /// </summary>
        protected void CheckAndFixVersion(IAMVersionObject versionAmObject, string prefix)
        {
            if (versionAmObject.Version == null)
            {
                versionAmObject.Version = new AMVersion(0, prefix);
            }
            if (string.IsNullOrEmpty(versionAmObject.Version.EnvironmentPrefix))
            {
                versionAmObject.Version.EnvironmentPrefix = prefix;
            }
        }

        /// <summary>
        /// Unlike CheckAndFixVersion, this resets the version to 0 with the environment's prefix
        /// whenever retainVersion is false, even if a version exists.
        /// </summary>
        private void FixVersion(IAMVersionObject amVersionObject, bool retainVersion)
        {
            if ((amVersionObject.Version == null) || !retainVersion)
            {
                amVersionObject.Version = new AMVersion(0, Environment.Prefix);
            }
        }

        /// <summary>
        /// For an edit, the object being edited is skipped by reference, so a different instance
        /// carrying the same Id still counts as a duplicate.
        /// </summary>
        protected bool CheckIfIdAlreadyExists(IAMObject obj, IEnumerable<IAMObject> list, bool isNew)
        {
            if (!isNew)
            {
                return list.Any((item => item != obj && item.Id == obj.Id));
            }
            return list.Any((item => item.Id == obj.Id));
        }

        /// <summary>
        /// The name match ignores case, so "Server" and "SERVER" clash.
        /// </summary>
        private bool CheckIfNameAlreadyExists(IAMObject obj, IEnumerable<IAMObject> list, bool isNew)
        {
            if (!isNew)
            {
                return list.Any((item => item != obj && obj.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)));
            }
            return list.Any((item => obj.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Checks run in this order: null object, null list, empty Id, duplicate Id, empty name,
        /// duplicate name. The first failing rule decides which exception is thrown. The list is
        /// copied once so that both duplicate checks enumerate the same snapshot.
        /// </summary>
        protected void ValidateObject(IAMObject obj, IEnumerable<IAMObject> objectList, string objectName, bool isNew)
        {
            if (obj == null)
            {
                throw new NoNullAllowedException("Object cannot be null.");
            }
            if (objectList == null)
            {
                throw new NoNullAllowedException("Object list cannot be null.");
            }
            List<IAMObject> list = objectList.ToList<IAMObject>();
            if (obj.Id == Guid.Empty)
            {
                throw new NoNullOrEmptyValueAllowed($"{objectName} ID cannot be empty.");
            }
            if (CheckIfIdAlreadyExists(obj, list, isNew))
            {
                throw new ObjectAlreadyExistsException($"{objectName} with the specified ID already exists.");
            }
            if (string.IsNullOrEmpty(obj.Name))
            {
                throw new NoNullOrEmptyValueAllowed($"{objectName} name cannot be empty.");
            }
            // Collections use CheckForExistingCollectionName instead of the list-based name check,
            // and the isNew flag is not passed to it.
            if (obj is Collection collection)
            {
                if (CheckForExistingCollectionName(obj.Name, collection))
                {
                    throw new ObjectAlreadyExistsException($"Collection with the name \"{obj.Name}\" already exists.");
                }
            }
            else if (CheckIfNameAlreadyExists(obj, list, isNew))
            {
                throw new ObjectAlreadyExistsException($"{objectName} with the name \"{obj.Name}\" already exists.");
            }
        }

        private void ValidateObject(IAMObject obj, string objectName, bool isNew)
        {
            ValidateObject(obj, GetObjectList(obj).ToList<IAMObject>(), objectName, isNew);
        }

        /// <summary>
        /// Dispatches on the exact runtime type name, so any other type, including a subtype with a
        /// different name, does nothing. The parameters array is positional: Collection needs two
        /// Guids at 0 and 1, and Package needs a PackageCategory at 0. A missing entry throws
        /// IndexOutOfRangeException and a wrong type throws InvalidCastException.
        /// </summary>
        public async Task CopyAmObjecTask(IAMObject amObject, string nameOfCopy, Guid idOfCopy, AMProgress amProgress, CancellationToken cancellationToken, params object[] parameters)
        {
            switch (amObject.GetType().Name)
            {
                case "Collection":
                    await Task.Run(() => this.CopyCollection((Collection)amObject, nameOfCopy, idOfCopy, (Guid)parameters[0], (Guid)parameters[1])).ConfigureAwait(false);
                    break;
                case "Layer":
                    await Task.Run(() => this.CopyLayer((Layer)amObject, nameOfCopy, idOfCopy)).ConfigureAwait(false);
                    break;
                case "Package":
                    await Task.Run(() => this.CopyPackage((Package)amObject, (PackageCategory)parameters[0], nameOfCopy, idOfCopy)).ConfigureAwait(false);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Blocks the calling thread until the copy finishes, with a progress callback that does
        /// nothing and no cancellation. Task.Wait wraps any failure from the copy in an
        /// AggregateException.
        /// </summary>
        public void CopyAmObject(IAMObject amObject, string nameOfCopy, Guid idOfCopy, params object[] parameters)
        {
            AMProgress amProgress = new AMProgress(delegate (ProgressInfo a) { });
            this.CopyAmObjecTask(amObject, nameOfCopy, idOfCopy, amProgress, default(CancellationToken), parameters).Wait();
        }

        /// <summary>
        /// For non-admin users this returns an empty string before the null check, so null input
        /// then gives "" rather than an exception.
        /// </summary>
        private string Encrypt(string plainText)
        {
            if (!UserIsAdmin())
            {
                return "";
            }
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            // Three random bytes are drawn for each call, so encrypting the same text twice gives
            // different output.
            byte[] rgbSalt = new byte[3];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(rgbSalt);
            }
            using (TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider())
            {
                using (ICryptoTransform transform = provider.CreateEncryptor(RgbKey, RgbInitVector))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                            // The salt is encrypted in front of the text, and FlushFinalBlock pads
                            // and writes the last block before the buffer is read.
                            cryptoStream.Write(rgbSalt, 0, rgbSalt.Length);
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            cryptoStream.FlushFinalBlock();

                            stream.Seek(0L, SeekOrigin.Begin);
                            // Three bytes encode to exactly four Base64 characters with no
                            // padding, so a reader can split off the first four characters as the
                            // salt and treat the rest as the ciphertext.
                            return Convert.ToBase64String(rgbSalt) + Convert.ToBase64String(stream.ToArray());
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Uses the Id of the environment passed in rather than the current Environment. The
        /// existing Environment.xml must be present, and its root is replaced with the serialized
        /// environment.
        /// </summary>
        protected void EditEnvironment(Types.Environment environment)
        {
            string path = $@"{AMFileShare}\{environment.Id}\config\Environment.xml";
            XDocument document = XDocument.Load(path);
            if (document.Root != null)
            {
                document.Root.Remove();
            }
            document.Add(GetEnvironmentAsXElement(environment));
            document.Save(path);
        }

        /// <summary>
        /// Always throws; there is nothing left to edit here.
        /// </summary>
        public void EditServiceAccount()
        {
            throw new InvalidOperationException("Service account settings moved to Active directory plugin");
        }



        public void DeleteEnvironment()
        {
            DeleteEnvironment(Environment);
        }

        /// <summary>
        /// Goes two levels up from config\Environment.xml: the first GetParent gives
        /// {AMFileShare}\{Id}\config and the second gives {AMFileShare}\{Id}. That whole
        /// environment folder is deleted recursively, and nothing happens if it does not exist.
        /// </summary>
        protected void DeleteEnvironment(Types.Environment environment)
        {
            string directoryName = $@"{AMFileShare}\{environment.Id}\config\Environment.xml";
            string path = Directory.GetParent(Directory.GetParent(directoryName).ToString()).ToString();
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }





    }
}
