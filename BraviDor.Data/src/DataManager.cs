/*
 * Stores action items, auditing records and collections for the current environment as XML files
 * under AMFileShare, and keeps the in-memory Environment model in step with them. Action items
 * live at config\packages\{component}\AI\{item}\ActionItem.xml, collections at
 * config\collections\{id}.xml, and each audit entry is its own file under auditing, named by a
 * fresh Guid. Writes follow one pattern: find the object in Environment, validate it, and build
 * its XML with a Get...AsXElement builder. The result is then either saved as a new document, or
 * an existing file is loaded, its root dropped and the rebuilt root added. Many public mutators
 * call CheckLicense first, and adding or editing a collection also writes an audit record.
 * Collection copies run on a pool thread, copying descendants depth-first and then reloading
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BraviDor.Data.Auditing;
using BraviDor.Data.Exceptions;
using BraviDor.Data.FileLocking;
using BraviDor.Data.Threading;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using Folder = BraviDor.Data.Types.Folder;

namespace BraviDor.Data
{
    /// <summary>
    /// DataManager is used for creating and editing AMWS objects.
    /// </summary>
    public partial class DataManager : DataReader
    {
        private AMFileLockingAuthority _amFileLocker;

        private AMProgress _progress;
        private CancellationToken _cancellationTokenSource;

        private bool _doNotCreatePackageCategory;

        private const string NullFilterOrComponentExceptionMessage = "VariableFilter and Component cannot be null.";

        /// <summary>
        /// Adds a new Action Item object to a package.
        /// </summary>
        /// <param name="componentId">Id of the parent package.</param>
        /// <param name="actionItem">Action Item instance to add to the package.</param>
        public void AddActionItem(Guid componentId, ActionItem actionItem)
        {
            CheckLicense();

            var component = Environment.GetComponent(componentId);

            // Throws exception if not valid.
            ValidateActionItem(componentId, actionItem);

            // component is dereferenced only after ValidateActionItem, which throws for an unknown
            // componentId, so a bad id fails with the validation message instead of a
            // NullReferenceException here.
            string directory =
                $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{component.Id}\\AI\\{actionItem.Id}";

            // Verify that the element folder already exists on AMFileShare, create if not
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }

            string elementPath = Path.Combine(directory, "ActionItem.xml");

            // A fresh document is built, so an ActionItem.xml already in this folder is
            // overwritten; SaveActionItem sends items whose file exists to EditActionItem instead.
            XDocument newDocument = GetNewDocument();
            newDocument.Add(GetActionItemAsXElement(actionItem));
            newDocument.Save(elementPath);

            // The file is written before the model is touched. Contains keeps an item that is
            // already listed in the set from being added a second time.
            ActionSet actionSet =
                component.ActionSets.FirstOrDefault(
                    a => a.Id == actionItem.ActionSetId);

            if (actionSet != null) {
                if (!actionSet.ActionItems.Contains(actionItem))
                {
                    actionSet.ActionItems.Add(actionItem);
                }
            }
        }

        /// <summary>
        /// Edits an existing Action Item object.
        /// </summary>
        /// <param name="component">Parent of the Action Item.</param>
        /// <param name="actionItem">Action Item instance to edit.</param>
        public void EditActionItem(Component component, ActionItem actionItem)
        {
            EditActionItem(component, actionItem, true);
        }

        /// <summary>
        /// Rewrites an existing ActionItem.xml from the in-memory item. The file must already
        /// exist, because XDocument.Load throws when it doesn't; new items go through
        /// AddActionItem. enableValidation is false only when EditActionItems rewrites a
        /// component's items in bulk.
        /// </summary>
        private void EditActionItem(Component component, ActionItem actionItem, bool enableValidation)
        {
            CheckLicense();

            if (enableValidation) {
                // Passing Guid.Empty for a null component makes ValidateActionItem throw its
                // "parent component is not specified" error.
                ValidateActionItem(component == null ? Guid.Empty : component.Id, actionItem);
            }

            string elementPath = Path.Combine(string.Format("{0}\\{1}\\config\\packages\\{2}\\AI\\{3}", AMFileShare, Environment.Id, component.Id, actionItem.Id), "ActionItem.xml");

            XDocument elementFile = XDocument.Load(elementPath);
            // The old root has to go before the rebuilt one is added, because an XDocument holds
            // only one root element. The loaded declaration is kept.
            if (elementFile.Root != null)
            {
                elementFile.Root.Remove();
            }
            elementFile.Add(GetActionItemAsXElement(actionItem));
            elementFile.Save(elementPath);
        }

        /// <summary>
        /// Re-serializes an item already held in memory, found by component, action set and item
        /// id. Changes must be made on that object before this call, since the file's old content
        /// is only read to be replaced.
        /// </summary>
        public void EditActionItem(Guid componentId, Guid actionSetId, Guid actionItemId)
        {
            CheckLicense();

            var component = Environment.GetComponent(componentId);

            if (component == null) {
                throw new Exception($"Component object with specified ID ({componentId}) not found");
            }

            var actionItem = component.GetActionItem(actionSetId, actionItemId);

            if (actionItem == null) {
                throw new Exception($"ActionItem object with specified ID ({actionItemId}) not found");
            }

            ValidateActionItem(componentId, actionItem);

            string elementPath = Path.Combine(
                $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{componentId}\\AI\\{actionItemId}", 
                "ActionItem.xml");

            XDocument elementFile = XDocument.Load(elementPath);
            
            if (elementFile.Root != null)
            {
                elementFile.Root.Remove();
            }
            elementFile.Add(GetActionItemAsXElement(actionItem));
            elementFile.Save(elementPath);
        }

        /// <summary>
        /// Chooses add or edit by whether ActionItem.xml exists on disk, not by whether the item is
        /// in memory. For example, a first save finds no file and calls AddActionItem, which
        /// creates the folder; a later save finds the file and rewrites it. Both branches run
        /// CheckLicense.
        /// </summary>
        public void SaveActionItem(Package package, ActionItem actionItem)
        {
            string elementDirectory = $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{package.Id}\\AI\\{actionItem.Id}";

            if (File.Exists(Path.Combine(elementDirectory, "ActionItem.xml"))) {
                EditActionItem(package, actionItem);
            } else {
                AddActionItem(package.Id, actionItem);
            }
        }

        /// <summary>
        /// The item folder is deleted first and regardless of the model, so it goes even when the
        /// component or action set is no longer in Environment. Imported files are cleaned up only
        /// when the item is still found in its set, because DeleteActionItemFiles needs the item's
        /// variables.
        /// </summary>
        public void DeleteActionItem(Guid componentId, Guid actionSetId, Guid actionItemId)
        {
            CheckLicense();

            string actionItemDir = $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{componentId}\\AI\\{actionItemId}";

            if (Directory.Exists(actionItemDir))
            {
                Directory.Delete(actionItemDir, true);
            }

            var component = Environment.GetComponent(componentId);

            if (component == null) {
                return;
            }

            var actionSet = component.GetActionSet(actionSetId);

            if (actionSet != null) {
                var actionItem = component.GetActionItem(actionSetId, actionItemId);

                if (actionItem != null) {
                    actionSet.ActionItems.Remove(actionItem);

                    DeleteActionItemFiles(actionItem);
                }
            }
        }

        /// <summary>
        /// Passes each variable, whatever its type, to DeleteImportedFileOrFolder. The Variables
        /// list must be non-null for the foreach.
        /// </summary>
        public void DeleteActionItemFiles(ActionItem actionItem)
        {
            foreach (ActionItemVariable actionItemVariable in actionItem.Variables) {
                DeleteImportedFileOrFolder(actionItemVariable);
            }
        }

        /// <summary>
        /// A null list yields an empty ActionItemVariables element, so the serialized item always
        /// contains this element.
        /// </summary>
        private XElement GetActionItemVariablesAsXElement(List<ActionItemVariable> actionItemVariables)
        {
            XElement xelement = new XElement("ActionItemVariables");

            if (actionItemVariables != null)
            {
                foreach (ActionItemVariable actionItemVariable in actionItemVariables)
                {
                    xelement.Add(GetActionItemVariableAsXElement(actionItemVariable));
                }
            }

            return xelement;
        }

        private XElement GetActionItemVariableAsXElement(ActionItemVariable variable)
        {
            // A null entry becomes an empty ActionItemVariable element with no Id child.
            if (variable == null) {
                return new XElement("ActionItemVariable");
            }

            // The shape of the value element is chosen by GetVariableValueAsXElement from the
            // variable's Type.
            XElement actionItemVariableXml = new XElement("ActionItemVariable",
                new XElement("Id", variable.Id),
                new XElement("ActionItemId", variable.ActionItemId),
                new XElement("Name", variable.Name),
                new XElement("Type", variable.Type.ToString()),
                GetVariableValueAsXElement(variable.Value, variable.Type));

            return actionItemVariableXml;
        }

        /// <summary>
        /// Replaces one variable inside an existing action item file, matched by Id. The new
        /// element is inserted after the old one and then the old one is removed, so the variable
        /// keeps its place in the list. When nothing matches, the file is saved back unchanged. The
        /// root must contain ActionItemVariables, and every entry needs a parsable Id, or the query
        /// throws.
        /// </summary>
        private void EditActionItemVariable(ActionItemVariable variable, string variableXmlPath)
        {
            XDocument document = XDocument.Load(variableXmlPath);

            var variableToRemove = document.Root
                .Element("ActionItemVariables")
                .Elements("ActionItemVariable")
                .Where(item => new Guid(item.Element("Id").Value) == variable.Id)
                .FirstOrDefault();

            if (variableToRemove != null) {
                variableToRemove.AddAfterSelf(GetActionItemVariableAsXElement(variable));
                variableToRemove.Remove();
            }

            document.Save(variableXmlPath);
        }

        /// <summary>
        /// ActionItemTemplate must be non-null because its Id is read here; ValidateActionItem
        /// enforces this on the validated paths. The child order here is the order written to
        /// ActionItem.xml.
        /// </summary>
        private XElement GetActionItemAsXElement(ActionItem actionItem)
        {
            XElement actionItemXml = new XElement("ActionItem",
                new XElement("Id", actionItem.Id),
                new XElement("Name", actionItem.Name),
                new XElement("ActionItemTemplateId", actionItem.ActionItemTemplate.Id),
                new XElement("ActionSetId", actionItem.ActionSetId),
                new XElement("Description", actionItem.Description),
                new XElement("OrderNumber", actionItem.OrderNumber),
                new XElement("Enabled", actionItem.Enabled),
                GetActionItemVariablesAsXElement(actionItem.Variables));

            return actionItemXml;
        }

        /// <summary>
        /// Throws on the first rule that fails and writes nothing. The item must be present, the
        /// component id given and found, the template set, and the action set id given and present
        /// in that component. Every template field then needs a variable with the same name,
        /// compared ignoring case, so a field "Source" is matched by a variable named "source".
        /// Variables that aren't in the template are not checked.
        /// </summary>
        public void ValidateActionItem(Guid componentId, ActionItem actionItem)
        {
            if (actionItem == null) {
                throw new NoNullAllowedException("Action item cannot be null.");
            }

            if (componentId == Guid.Empty) {
                throw new NoNullAllowedException("Parent component of the action item is not specified.");
            }

            var component = Environment.GetComponent(componentId);

            if (component == null) {
                throw new Exception($"Parent component with the specified ID \"{componentId}\" does not exist.");
            }

            if (actionItem.ActionItemTemplate == null) {
                throw new NoNullOrEmptyValueAllowed("Action item template is not specified.");
            }

            if (actionItem.ActionSetId == Guid.Empty) {
                throw new NoNullOrEmptyValueAllowed("Action set ID is not specified.");
            }

            if (component.ActionSets.All(a => a.Id != actionItem.ActionSetId)) {
                throw new Exception($"Action set with ID \"{actionItem.ActionSetId}\" is not found in the parent component \"{component.Name}\".");
            }

            foreach (ActionItemVariable field in actionItem.ActionItemTemplate.Fields) {
                // When several variables share a name ignoring case, FirstOrDefault picks the
                // first one in the list.
                ActionItemVariable variable =
                    actionItem.Variables.FirstOrDefault(v =>
                        String.Equals(v.Name, field.Name, StringComparison.OrdinalIgnoreCase));

                if (variable == null) {
                    throw new Exception($"Action item doesn't contain variable \"{field.Name}\".");
                }

                // Empty variables are allowed.
                if (variable.IsRequired == false) {
                    continue;
                }

                // The casts below assume Value matches the declared Type; a mismatch throws
                // InvalidCastException instead of failing as a validation error. For example, a
                // required string variable with Value "" throws NoNullOrEmptyValueAllowed.
                bool isValueNull;

                // Checking if the object's values are null, if fails throw exception.
                // Only need to check if string is empty or file/folder path is empty.
                // Actions should not allow an int or bool value to be empty.
                if (variable.Type == Type.GetType("System.String")) {
                    isValueNull = String.IsNullOrEmpty((string)variable.Value);
                } else if (variable.Type == typeof(Types.File)) {
                    Types.File file = (Types.File)variable.Value;
                    isValueNull = file == null || String.IsNullOrEmpty(file.Path);
                } else if (variable.Type == typeof(Folder)) {
                    Folder folder = (Folder)variable.Value;
                    isValueNull = folder == null || String.IsNullOrEmpty(folder.Path);
                } else {
                    isValueNull = variable.Value == null;
                }

                if (isValueNull) {
                    throw new NoNullOrEmptyValueAllowed($"Variable \"{field.Name}\" cannot be null.");
                }
            }
        }

        /// <summary>
        /// Rewrites every action item of the component with validation turned off, so items that
        /// would fail ValidateActionItem are still written in the current format. A missing
        /// component or null ActionSets does nothing and adds no audit record. The flag is cleared
        /// only after all files are rewritten; if one write throws, the flag stays set and no audit
        /// is added.
        /// </summary>
        public void EditActionItems(Guid componentId)
        {
            Component component = Environment.GetComponent(componentId);

            if (component?.ActionSets != null) {
                foreach (ActionItem actionItem in component.ActionSets.SelectMany(actionSet => actionSet.ActionItems)) {
                    EditActionItem(component, actionItem, false);
                }

                // Unlike the AddAuditingRecord overload that takes an id, the author here comes
                // from Windows.GetCurrentUser().
                AuditingRecord auditingRecord = new AuditingRecord
                {
                    Time = DateTime.Now,
                    Author = Windows.GetCurrentUser(),
                    ChangeType = ChangeType.Update,
                    Change = $"Updated legacy Action Item instances for Package: {component.Name} (ID: {component.Id})",
                };

                component.ContainsOldFormatActionItems = false;

                AddAuditingRecord(auditingRecord);
            }
        }

        //Should be called after the package has been copied
        public void ReplaceImportedVariables(ActionItem actionItem, Guid targetPackageId)
        {
            // Points the item's ImportedFile and ImportedFolder variables at targetPackageId and
            // copies their stored files into that package's Files folder. A null item is ignored.
            if (actionItem == null) {
                return;
            }

            IEnumerable<ActionItemVariable> importedVariables =
                actionItem.Variables.Where(v => v.Type == typeof(ImportedFile) || v.Type == typeof(ImportedFolder));

            foreach (ActionItemVariable importedVariable in importedVariables) {
                // Each imported variable gets its own new id, which is used both for the cloned
                // value and in the copied file's name.
                var newObjectId = Guid.NewGuid();
                importedVariable.ParentId = targetPackageId;

                // importedFile and importedFolder keep the reference read before Value is replaced
                // by the Clone() result. The source path below is built from their Id and
                // PackageGuid.
                ImportedFile importedFile = importedVariable.Value as ImportedFile;
                ImportedFolder importedFolder = importedVariable.Value as ImportedFolder;

                if (importedFile != null || importedFolder != null) {
                    string importedVariableName;

                    if (importedFile != null) {
                        importedVariable.Value = importedFile.Clone();
                        ImportedFile newImportedFile = (ImportedFile)importedVariable.Value;

                        newImportedFile.Id = newObjectId;
                        importedVariableName = newImportedFile.Name;
                        newImportedFile.PackageGuid = targetPackageId;
                    } else {
                        importedVariable.Value = importedFolder.Clone();
                        ImportedFolder newImportedFolder = (ImportedFolder)importedVariable.Value;

                        newImportedFolder.Id = newObjectId;
                        importedVariableName = newImportedFolder.Name;
                        newImportedFolder.PackageGuid = targetPackageId;
                    }

                    // Stored names follow {name}.{id}{extension}, with folders stored as .zip. For
                    // example, a file "setup.msi" with id X in package P is read from
                    // packages\P\Files\setup.X.msi and copied to packages\T\Files\setup.N.msi,
                    // where N is newObjectId. A folder "Scripts" is stored as Scripts.X.zip, and a
                    // folder name with a dot such as "my.tools" is cut to my.X.zip.
                    string fileExtension = importedFile != null
                        ? Path.GetExtension(importedVariableName)
                        : ".zip";

                    string fileName = Path.GetFileNameWithoutExtension(importedVariableName);
                    Guid fileObjGuid = importedFile?.Id ?? importedFolder.Id;
                    Guid filePkgGuid = importedFile?.PackageGuid ?? importedFolder.PackageGuid;

                    string oldFilePath =
                        $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{filePkgGuid}\\Files\\{fileName}.{fileObjGuid}{fileExtension}";

                    // If the source file is missing, the variable is still retargeted but nothing
                    // is copied. File.Copy neither creates folders nor overwrites, so the target
                    // folder is created first and an existing target file makes the copy throw.
                    if (File.Exists(oldFilePath)) {
                        string newFileDirectory = $"{AMFileShare}\\{Environment.Id}\\config\\packages\\{targetPackageId}\\Files\\{fileName}.{newObjectId}{fileExtension}";

                        string newFilePath = Path.GetDirectoryName(newFileDirectory);

                        if (!string.IsNullOrEmpty(newFilePath)) {
                            if (!Directory.Exists(newFilePath)) {
                                Directory.CreateDirectory(newFilePath);
                            }

                            File.Copy(oldFilePath, newFileDirectory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the change text from changeType. For example, Create with "Collection" and "Main"
        /// gives "Added Collection: Main (ID: ...)". A ChangeType with no case here, such as Clear,
        /// leaves the verb empty, and the text then starts with a space. A null or empty author
        /// falls back to EnvironmentUser.Username.
        /// </summary>
        public void AddAuditingRecord(Guid objectId, string objectName, string objectType, ChangeType changeType, string author = "") {
            AuditingRecord record = new AuditingRecord
            {
                Time = DateTime.Now,
                Author = string.IsNullOrEmpty(author) ? EnvironmentUser.Username : author,
                ChangeType = changeType,
            };

            string changeStr = "";

            switch (changeType) {
                case ChangeType.Create:
                    changeStr = "Added";
                    break;
                case ChangeType.Update:
                    changeStr = "Modified";
                    break;
                case ChangeType.Delete:
                    changeStr = "Removed";
                    break;
                case ChangeType.Import:
                    changeStr = "Imported";
                    break;
                case ChangeType.Restart:
                    changeStr = "Restarted";
                    break;
                case ChangeType.EnableLogon:
                    changeStr = "Enabled logons";
                    break;
                case ChangeType.DisableLogon:
                    changeStr = "Disabled logons";
                    break;
                case ChangeType.DrainLogon:
                    changeStr = "Drained logons";
                    break;
                case ChangeType.InvokeMaintenance:
                    changeStr = "Invoked maintenance";
                    break;
                case ChangeType.InvokeBackgroundConfig:
                    changeStr = "Invoked background configuration";
                    break;
                case ChangeType.SendTo:
                    changeStr = "Sent";
                    break;
            }

            record.Change = $"{changeStr} {objectType}: {objectName} (ID: {objectId})";

            AddAuditingRecord(record);
        }

        /// <summary>
        /// Each call adds a new file named by a fresh Guid rather than editing a shared log, so
        /// records are ordered only by their Time value. Time is stored as UTC ticks.
        /// </summary>
        public void AddAuditingRecord(AuditingRecord auditingRecord)
        {
            var elementPath = $"{AMFileShare}\\{Environment.Id}\\auditing\\{Guid.NewGuid()}.xml";
            var newDocument = GetNewDocument();
            newDocument.Add(new XElement("AuditingRecord",
                new XElement("Time", auditingRecord.Time.ToUniversalTime().Ticks),
                new XElement("Author", auditingRecord.Author),
                new XElement("ChangeType", auditingRecord.ChangeType),
                new XElement("Change", auditingRecord.Change)));

            var auditPath = $"{AMFileShare}\\{Environment.Id}\\auditing";
            // The folder is created right before saving, because XDocument.Save does not create
            // missing folders.
            if (!Directory.Exists(auditPath))
            {
                Directory.CreateDirectory(auditPath);
            }

            newDocument.Save(elementPath);
        }

        /// <summary>
        /// Runs only when the auditing folder exists; otherwise nothing is deleted and no record is
        /// written. It deletes every file GetElementXmlFiles returns, then writes a single Clear
        /// record naming who cleared the log. If a delete throws, the Clear record is not written.
        /// </summary>
        public void DeleteAllAuditingRecords()
        {
            string auditingDirectoryPath = $"{AMFileShare}\\{Environment.Id}\\auditing";

            if (Directory.Exists(auditingDirectoryPath))
            {
                string[] xmlFiles = GetElementXmlFiles(auditingDirectoryPath);

                foreach (string file in xmlFiles)
                {
                    File.Delete(file);
                }

                var elementPath = $"{AMFileShare}\\{Environment.Id}\\auditing\\{Guid.NewGuid()}.xml";
                var newDocument = GetNewDocument();

                newDocument.Add(new XElement("AuditingRecord",
                    new XElement("Time", DateTime.UtcNow.Ticks),
                    new XElement("Author", EnvironmentUser.Username),
                    new XElement("ChangeType", ChangeType.Clear),
                    new XElement("Change", "Cleared auditing data")));

                //Create the directory if it doesn't exist
                if (!Directory.Exists(auditingDirectoryPath))
                {
                    Directory.CreateDirectory(auditingDirectoryPath);
                }

                newDocument.Save(elementPath);
            }
        }


        /// <summary>
        /// Adds a new Collection object to an Environment.
        /// </summary>
        /// <param name="collection">Collection instance to add to the Environment.</param>
        public void AddCollection(Collection collection)
        {
            // The order is license check, validation as a new collection, save with retainVersion
            // false, then audit. The audit reads Metadata.LastAuthor after the save, by which
            // point SaveCollectionToEnvironment has created Metadata if it was null.
            CheckLicense(Environment.Collections.Count, 1);

            // Throws exception if not valid.
            ValidateCollection(collection, true);

            SaveCollectionToEnvironment(collection, false);
            AddAuditingRecord(collection.Id, collection.Name, "Collection", ChangeType.Create, collection.Metadata.LastAuthor);
        }

        /// <summary>
        /// Writes the collection to config\collections\{Id}.xml, overwriting any existing file, and
        /// appends it to Environment.Collections without checking for a duplicate Id.
        /// InsertCollection removes an entry with the same Id before calling this. retainVersion
        /// goes to FixVersion: AddCollection passes false, InsertCollection passes true.
        /// </summary>
        private void SaveCollectionToEnvironment(Collection collection, bool retainVersion)
        {
            string elementPath = $"{AMFileShare}\\{Environment.Id}\\config\\collections\\{collection.Id}.xml";

            if (collection.Metadata == null) {
                collection.Metadata = Metadata.CreteNewMetadata();
            }

            FixVersion(collection, retainVersion);

            XDocument newDocument = GetNewDocument();
            newDocument.Add(GetCollectionAsXElement(collection));

            CreateCollectionDirectory();

            newDocument.Save(elementPath);
            Environment.Collections.Add(collection);
        }

        public void InsertCollection(Collection collection, ChangeType changeType)
        {
            InsertCollection(collection);
            AddAuditingRecord(collection.Id, collection.Name, "Collection", changeType, collection.Metadata.LastAuthor);
        }

        /// <summary>
        /// Replaces any collection with the same Id. DeleteCollection runs with the incoming
        /// collection and an empty list, the old in-memory entry is removed, and the new one is
        /// saved with its version kept. No license check or validation runs here.
        /// </summary>
        public void InsertCollection(Collection collection)
        {
            Collection collectionToOverwrite = Environment.Collections.FirstOrDefault(c => c.Id == collection.Id);

            if (collectionToOverwrite != null) {
                DeleteCollection(collection, new List<Collection>());
                Environment.Collections.Remove(collectionToOverwrite);
            }

            SaveCollectionToEnvironment(collection, true);
        }

        private void CreateCollectionDirectory() {
            string collectionDir = $"{AMFileShare}\\{Environment.Id}\\config\\collections";

            if (!Directory.Exists(collectionDir)) {
                Directory.CreateDirectory(collectionDir);
            }
        }

        /// <summary>
        /// Edits an existing Collection object.
        /// </summary>
        /// <param name="collectionId">Id of the Collection object.</param>
        public void EditCollection(Guid collectionId)
        {
            // Rewrites the collection's file from the in-memory object found by id, calling
            // AMFileLocker.TryLockConditions before validation. If the file doesn't exist, the
            // method returns after validation with no metadata update, no version bump and no
            // audit.
            CheckLicense();

            Collection collection = Environment.Collections.FirstOrDefault(o => o.Id == collectionId);

            if (collection == null)
            {
                throw new Exception($"Collection object with the specified ID ({collectionId}) not found");
            }

            AMFileLocker.TryLockConditions(collection);

            ValidateCollection(collection, false);

            string collectionPath =
                $"{AMFileShare}\\{Environment.Id}\\config\\collections\\{collectionId}.xml";

            if (!File.Exists(collectionPath))
            {
                return;
            }

            XDocument collectionDocument = XDocument.Load(collectionPath);

            if (collectionDocument.Root != null)
            {
                collectionDocument.Root.Remove();
            }

            // Metadata and Version are changed on the in-memory object just before it is
            // serialized, so the file and the model agree. Each edit that reaches this point
            // increments Version once and stamps it with Environment.Prefix.
            Metadata.UpdateMetadata(collection.Metadata);

            collection.Version = collection.Version + 1;
            collection.Version.EnvironmentPrefix = Environment.Prefix;

            collectionDocument.Add(GetCollectionAsXElement(collection));

            collectionDocument.Save(collectionPath);
            AddAuditingRecord(collection.Id, collection.Name, "Collection", ChangeType.Update, collection.Metadata.LastAuthor);
        }

        /// <summary>
        /// Changes only the in-memory collection and writes nothing to the share; the addition
        /// reaches disk when the collection is next serialized, for example by EditCollection. A
        /// null Packages list is created first. A package that is already present, compared with
        /// Package.Equals, throws instead of being added twice.
        /// </summary>
        public void AddCollectionPackage(Guid collectionId, Guid packageId, int defaultOrderNumber)
        {
            CheckLicense();

            Collection collection = Environment.Collections.FirstOrDefault(o => o.Id == collectionId);

            if (collection == null)
            {
                throw new Exception($"Collection object with the specified ID ({collectionId}) not found.");
            }

            Package package = Environment.Packages.FirstOrDefault(o => o.Id == packageId);

            if (package == null)
            {
                throw new Exception($"Package object with the specified ID ({packageId}) not found.");
            }

            if (collection.Packages == null)
            {
                collection.Packages = new List<CollectionPackage>();
            }

            var cp = collection.Packages.FirstOrDefault(p => p.Package.Equals(package));

            if (cp == null)
            {
                var collectionPackage = new CollectionPackage(package, defaultOrderNumber);

                collection.Packages.Add(collectionPackage);
            }
            else
            {
                throw new Exception($"The package \"{package.Name}\" cannot be added because the collection already contains it.");
            }
        }

        /// <summary>
        /// Works like AddCollectionPackage but for layers: it changes memory only, creates a null
        /// Layers list, and throws for a layer that is already present.
        /// </summary>
        public void AddCollectionLayer(Guid collectionId, Guid layerId, int defaultOrderNumber)
        {
            CheckLicense();

            Collection collection = Environment.Collections.FirstOrDefault(o => o.Id == collectionId);

            if (collection == null)
            {
                throw new Exception($"Collection object with the specified ID ({collectionId}) not found.");
            }

            Layer layer = Environment.Layers.FirstOrDefault(o => o.Id == layerId);

            if (layer == null)
            {
                throw new Exception($"Layer object with the specified ID ({layerId}) not found.");
            }

            if (collection.Layers == null)
            {
                collection.Layers = new List<CollectionLayer>();
            }

            var cl = collection.Layers.FirstOrDefault(p => p.Layer.Equals(layer));

            if (cl == null)
            {
                var collectionLayer = new CollectionLayer(layer, defaultOrderNumber);

                collection.Layers.Add(collectionLayer);
            }
            else
            {
                throw new Exception($"The layer \"{layer.Name}\" cannot be added because the collection already contains it.");
            }
        }

        /// <summary>
        /// Clones the collection and gives the clone the supplied id, name, parent and event map,
        /// then refreshes its metadata on the calling thread. If parentCollectionId matches no
        /// collection, Parent becomes null. The task then adds the copy (validation, save and
        /// audit), copies each descendant under it, and reloads the collection list with
        /// ReadCollections.
        /// </summary>
        public async Task CopyCollection(Collection originalCollection, string nameOfCopy, Guid idOfCopy, Guid parentCollectionId, Guid eventMapId)
        {
            var eventMap = Environment.EventMap.FirstOrDefault(e => e.Id == eventMapId);
            Collection parentCollection = Environment.Collections.FirstOrDefault(c => c.Id == parentCollectionId);
            // Holds the ids of copies made in this run; it is shared through the recursion so that
            // any copy met again during the walk is skipped.
            var copiedCollections = new List<Guid>();

            Collection collectionCopy = (Collection) ObjectCloner.Clone(originalCollection);

            collectionCopy.Id = idOfCopy;
            collectionCopy.Name = nameOfCopy;
            collectionCopy.Parent = parentCollection;
            collectionCopy.EventMapId = eventMapId;

            Metadata.UpdateMetadata(collectionCopy.Metadata);

            await Task.Run(() =>
            {
                AddCollection(collectionCopy);
                copiedCollections.Add(collectionCopy.Id);

                CopyChildCollections(originalCollection.Id, idOfCopy, eventMapId, copiedCollections);
                ReadCollections();
            });
        }

        /// <summary>
        /// Copies each child of originalParentId depth-first, placing each copy under the copy of
        /// its parent. The ToList snapshot is needed because AddCollection appends to
        /// Environment.Collections while the loop runs. A copy whose ParentId falls inside the tree
        /// being copied would show up among the originals' children, and copiedCollections makes
        /// the walk skip it.
        /// </summary>
        private void CopyChildCollections(Guid originalParentId, Guid idOfParentCopy, Guid eventMapId, List<Guid> copiedCollections)
        {
            foreach (Collection originalChild in Environment.Collections.Where(c => c.ParentId == originalParentId).ToList())
            {
                if (!copiedCollections.Contains(originalChild.Id))
                {
                    Collection childCopy = (Collection) ObjectCloner.Clone(originalChild);

                    childCopy.Id = Guid.NewGuid();
                    childCopy.EventMapId = eventMapId;
                    // GetAvailableName starts from "{name}-Copy" and tests names with
                    // case-sensitive Equals, unlike CheckForExistingCollectionName, which ignores
                    // case.
                    childCopy.Name = Naming.GetAvailableName($"{originalChild.Name}-Copy", (name) => Environment.Collections.Any(c => c.Name.Equals(name)));
                    // The parent copy can be found here because AddCollection added it to
                    // Environment.Collections before this recursion step.
                    childCopy.Parent = Environment.Collections.FirstOrDefault(c => c.Id == idOfParentCopy);

                    Metadata.UpdateMetadata(childCopy.Metadata);

                    AddCollection(childCopy);
                    copiedCollections.Add(childCopy.Id);

                    CopyChildCollections(originalChild.Id, childCopy.Id, eventMapId, copiedCollections);
                }
            }
        }

        public bool CheckForExistingCollectionName(string collectionName, Collection collection)
        {
            // The check ignores case and excludes the collection itself, so keeping its current
            // name is not a conflict. For example, "main" clashes with another collection named
            // "Main". collection must be non-null.
            return Environment.Collections.Any(col => col.Id != collection.Id && col.Name.Equals(collectionName, StringComparison.OrdinalIgnoreCase));
        }

        public bool ParentCollectionWithIdExists(Guid collectionId)
        {
            var parentCollections = GetParentCollections(collectionId);

            // Looks for a second appearance of the id along its own ancestor chain. A collection
            // reachable from itself through ParentId is yielded again, which means the parent
            // links form a cycle; the walk stops there. A plain chain yields the id once.
            return parentCollections.Where(c => c.Id == collectionId).Skip(1).Any();
        }

        /// <summary>
        /// Lazily yields the collection with this id, then recurses on its ParentId to walk up the
        /// chain. For example, with C under B under A and A's ParentId empty, starting at C yields
        /// C, B, A and stops at Guid.Empty. An unknown id yields nothing. On a cycle the walk
        /// doesn't end by itself, so callers have to stop enumerating.
        /// </summary>
        private IEnumerable<Collection> GetParentCollections(Guid initialParentGuid)
        {
            foreach (var collection in Environment.Collections.Where(c => c.Id == initialParentGuid))
            {
                yield return collection;
            }

            if (initialParentGuid != Guid.Empty)
            {
                var newTargetParent = Environment.Collections.FirstOrDefault(c => c.Id == initialParentGuid);

                if (newTargetParent != null)
                {
                    foreach (var collection in GetParentCollections(newTargetParent.ParentId))
                    {
                        yield return collection;
                    }
                }
            }
        }
    }
}
