/*
 * Loads one environment's configuration from per-element XML files on a file share into an
 * in-memory Environment object, and also reads monitoring, maintenance, media and notification
 * data for it. The constructors pick the share root and call ReadEnvironment, which parses
 * Environment.xml and can then run the per-kind readers in an order where later readers look up
 * objects that earlier ones placed on Environment. For example, categories are read before
 * packages, global variables before overrides, and packages before layers and collections. Most
 * readers rebuild one list and assign it to Environment, and they return early when no environment
 * is loaded. A file that fails to load or map is usually appended to CorruptedXmlFiles rather than
 * stopping the load, though the audit, metric and notification readers skip failures quietly.
 * Typed values go through XmlSerializer, and stored passwords are decrypted only when the process
 * runs as an administrator.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Collections.Generic;
using AM.Data.WellKnown;
using BraviDor.Data.Auditing;
using BraviDor.Data.Exceptions;
using BraviDor.Data.ErrorHandling;
using BraviDor.Data.Extensions;
using BraviDor.Data.MediaConfig;
using BraviDor.Data.Serialization;
using BraviDor.Data.Types;
using BraviDor.Data.Utilities;
using System.Security.Claims;
using System.Security.Principal;
using BraviDor.Data.Maintenance;
using System.Diagnostics;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using System.Globalization;

namespace BraviDor.Data
{
    /// <summary>
    /// Holds one loaded Environment at a time, and the readers replace its lists wholesale. Calling
    /// one reader again therefore creates new objects while lists filled by the other readers still
    /// reference the earlier ones.
    /// </summary>
    public class DataReader
    {
        /// <summary>
        /// Convenience overload that also rewrites relative file and folder paths of the item
        /// variables into paths under the package's media revision.
        /// </summary>
        public void ReadActionItems(Guid componentId)
        {
            ReadActionItems(componentId, true);
        }

        /// <summary>
        /// Reloads the action items of one component from its AI folder, one ActionItem.xml per
        /// element subdirectory, and attaches each item to the action set named by its ActionSetId.
        /// It needs Environment.ActionItemTemplates from ReadActionItemTemplates. With
        /// replaceRelativePaths false, absolute paths that point into the media revision are cut
        /// back to relative paths instead.
        /// </summary>
        public void ReadActionItems(Guid componentId, bool replaceRelativePaths)
        {
            if (Environment == null)
            {
                return;
            }

            var component = Environment.GetComponent(componentId);
            // An unknown component id, or a component without action sets, is a no-op.
            if (component == null || component.ActionSets == null)
            {
                return;
            }

            // Every action set is emptied before reading, so a repeated call does not duplicate
            // items. A set whose list is null gets a new one, so the Add further down cannot fail
            // on it.
            foreach (var actionSet in component.ActionSets)
            {
                if (actionSet.ActionItems != null)
                {
                    actionSet.ActionItems.Clear();
                }
                else
                {
                    actionSet.ActionItems = new List<ActionItem>();
                }
            }

            // Action items live in <share>\<environment id>\config\packages\<component id>\AI,
            // with one subdirectory per item.
            var dir = $@"{AMFileShare}\{Environment.Id}\config\packages\{component.Id}\AI";
            // When the AI folder does not exist, the action sets simply stay empty after the
            // clearing above.
            if (Directory.Exists(dir))
            {
                var actionItemDirs = GetElementDirectories(dir);

                foreach (var itemDir in actionItemDirs)
                {

                    var filePath = Path.Combine(itemDir, "ActionItem.xml");
                    // Any exception for this item, whether from loading or from a missing required
                    // element, records the file as corrupted and moves on to the next item. Items
                    // already attached stay in place.
                    try
                    {
                        var doc = XDocument.Load(filePath);
                        var ai = doc.Element("ActionItem");
                        var ac = new ActionItem();
                        // Id and ActionSetId are required. A missing element makes the .Value
                        // access throw, which the catch below turns into a corrupted-file entry.
                        ac.Id = new Guid(ai.Element("Id").Value);
                        // The template is optional. When the id names no loaded template the
                        // reference is null, and ReadActionItemVariables then returns an empty
                        // variable list.
                        ac.ActionItemTemplate = ai.Element("ActionItemTemplateId") == null
                            ? null
                            : Environment.ActionItemTemplates.FirstOrDefault(t =>
                                t.Id == new Guid(ai.Element("ActionItemTemplateId").Value));
                        var nameElement = ai.Element("Name");
                        // Name falls back first to the template's name and then to an empty
                        // string.
                        ac.Name = nameElement != null ? nameElement.Value : ac.ActionItemTemplate != null ? ac.ActionItemTemplate.Name : String.Empty;
                        ac.ActionSetId = new Guid(ai.Element("ActionSetId").Value);
                        ac.Description = ai.Element("Description") == null ? "" : ai.Element("Description").Value;
                        // A missing OrderNumber means 0 and a missing Enabled means enabled.
                        // Values that are present must parse, otherwise the whole item is recorded
                        // as corrupted.
                        ac.OrderNumber = ai.Element("OrderNumber") == null ? 0 : int.Parse(ai.Element("OrderNumber").Value);
                        ac.Enabled = ai.Element("Enabled") == null || bool.Parse(ai.Element("Enabled").Value);
                        // Variables are built from the template's field list and then have their
                        // file and folder paths resolved. For a component that is not a Package
                        // the cast gives null, and the package is then looked up from each
                        // variable's ParentId.
                        ac.Variables = ReadActionItemVariables(component, ac.ActionItemTemplate, ac, ai.Element("ActionItemVariables"));
                        ResolveFileFolderVariablePaths(ac.Variables.Cast<IVariable>().ToList(), replaceRelativePaths, component as Package);

                        // An item whose ActionSetId matches no action set of this component is
                        // read but not attached anywhere.
                        var actionSet = component.ActionSets.FirstOrDefault(a => a.Id == ac.ActionSetId);
                        actionSet?.ActionItems.Add(ac);
                    }
                    catch (Exception e)
                    {
                        var corruptedFile = new CorruptedXml()
                        {
                            Path = filePath,
                            Exception = e
                        };
                        // The item built so far is discarded; only the path and exception are
                        // kept.
                        this.CorruptedXmlFiles.Add(corruptedFile);
                    }
                }
            }
        }

        /// <summary>
        /// Produces at most one variable per template field, in template order. Fields added to the
        /// template after the item was saved still appear, and stored variables that match no field
        /// are dropped. Returns an empty list when either the stored block or the template is
        /// missing.
        /// </summary>
        private List<ActionItemVariable> ReadActionItemVariables(Component component, ActionItemTemplate template, ActionItem actionItem, XElement variablesElement)
        {
            var fields = new List<ActionItemVariable>();
            if (variablesElement != null && template != null)
            {
                foreach (var field in template.Fields)
                {
                    // The first match compares the stored Id with the field Id. Entries without an
                    // Id element are passed over here, and a non-Guid Id throws out to
                    // ReadActionItems.
                    var variableElement = variablesElement.Elements("ActionItemVariable").FirstOrDefault(v => { var variableIdElement = v.Element("Id"); return variableIdElement != null && new Guid(variableIdElement.Value) == field.Id; });

                    // field can possibly be in the old format where the Id element does not exist.
                    if (variableElement == null)
                    {
                        // The fallback matches by name, ignoring case, and flags the component as
                        // holding old-format items. This method only ever sets that flag.
                        variableElement = variablesElement.Elements("ActionItemVariable").FirstOrDefault(v => { var variableNameElement = v.Element("Name"); return variableNameElement != null && string.Compare(variableNameElement.Value, field.Name, StringComparison.OrdinalIgnoreCase) == 0; });
                        if (!component.ContainsOldFormatActionItems && variableElement != null)
                        {
                            component.ContainsOldFormatActionItems = true;
                        }
                    }

                    // A stored entry is read through ReadActionItemVariable, while a field with no
                    // stored entry gets a fresh instance from the template. A null from either
                    // path leaves that field out of the result.
                    var newField = variableElement != null ? this.ReadActionItemVariable(component, template, actionItem.Id, variableElement) : template.CreateVariableInstance(component.Id, actionItem, field);
                    if (newField != null)
                    {
                        fields.Add(newField);
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Builds a variable from one stored entry and returns null when the entry is null or no
        /// template field matches it. Id, Type, Description and IsRequired come from the matching
        /// template field, and only the value comes from the stored XML. Name comes from the field
        /// when matched by Id and from the stored entry when matched by name.
        /// </summary>
        private ActionItemVariable ReadActionItemVariable(Component component, ActionItemTemplate template, Guid actionItemId, XElement variableElement)
        {
            if (variableElement == null)
            {
                return null;
            }

            var variable = new ActionItemVariable();
            // A missing Id element gives Guid.Empty, which sends the lookup down the name path
            // below.
            var variableId = variableElement.Element("Id") == null ? Guid.Empty : new Guid(variableElement.Element("Id").Value);

            ActionItemVariable tempItem;
            // An Id that is present but unknown to the template also falls back to the name
            // lookup. That lookup needs a Name element, and without one the .Value access throws.
            if (variableId != Guid.Empty && template.Fields.Any(f => f.Id == variableId))
            {
                tempItem = template.Fields.FirstOrDefault(f => f.Id == variableId);
                if (tempItem == null)
                {
                    return null;
                }
                variable.Name = tempItem.Name;
            }
            else
            {
                variable.Name = variableElement.Element("Name").Value;

                // The name comparison ignores case: a stored name "installdir" matches a field
                // named "InstallDir", and the variable then takes that field's Id.
                tempItem = template.Fields.FirstOrDefault(f => string.Compare(f.Name, variable.Name, StringComparison.OrdinalIgnoreCase) == 0);
                if (tempItem == null)
                {
                    return null;
                }
            }

            variable.Id = tempItem.Id;
            variable.ParentId = component.Id;
            variable.ActionItemId = actionItemId;
            variable.Type = tempItem.Type;
            variable.Description = tempItem.Description;
            variable.IsRequired = tempItem.IsRequired;

            try
            {
                // The value is parsed with the type named in the stored entry's own Type element,
                // not the template field's type. A missing Type element is handled like any other
                // read failure below.
                variable.VariableValue = GetVariableValue(variableElement.Element("Value"), TypeResolver.GetType(variableElement.Element("Type").Value));
            }
            catch (Exception)
            {
                // A List value that cannot be read becomes an empty List, reset to the template's
                // default value and possible values. Failures for any other type are rethrown, so
                // ReadActionItems records the whole ActionItem.xml as corrupted.
                if (variable.Type == typeof(BraviDor.Data.Types.List))
                {
                    variable.Value = new List();
                    SetListPossibleValues(template, variable, resetToDefaultValue: true);
                }
                else
                {
                    throw;
                }
            }

            // Runs after the value is set, so imported files and folders carry the owning
            // component's id. Possible values are then refreshed from the template while keeping
            // the stored selection.
            SetPackageGuidPropertyForImportedFileFolder(component.Id, variable);
            SetListPossibleValues(template, variable);

            return variable;
        }

        /// <summary>
        /// Stamps the component id onto an ImportedFile or ImportedFolder value; any other value is
        /// left untouched.
        /// </summary>
        private void SetPackageGuidPropertyForImportedFileFolder(Guid componentGuid, IVariable variable)
        {
            var file = variable.Value as ImportedFile;
            if (file != null)
            {
                file.PackageGuid = componentGuid;
            }

            var folder = variable.Value as ImportedFolder;
            if (folder != null)
            {
                folder.PackageGuid = componentGuid;
            }
        }

        /// <summary>
        /// Copies the template field's PossibleValues onto a List value, so the choices come from
        /// the template rather than from the stored item. With resetToDefaultValue, the selected
        /// value is also replaced by the template's. Nothing happens unless both the variable value
        /// and the matching template field value are List instances.
        /// </summary>
        private void SetListPossibleValues(ActionItemTemplate template, ActionItemVariable variable, bool resetToDefaultValue = false)
        {
            var list = variable.Value as List;
            if (list != null)
            {
                var templateField = template.Fields.FirstOrDefault(f => f.Id == variable.Id);
                if (templateField != null)
                {
                    var templateFieldList = templateField.Value as List;
                    if (templateFieldList != null)
                    {
                        list.PossibleValues = templateFieldList.PossibleValues;
                        if (resetToDefaultValue)
                        {
                            list.Value = templateFieldList.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds Environment.ActionItemTemplates from config\actionitems, one Template.xml per
        /// subdirectory, with Invoke-ActionItem.ps1 beside it as the script path. A template whose
        /// content cannot be mapped is still added, as an empty template with IsValid false. Only a
        /// file that cannot be loaded as XML ends up in CorruptedXmlFiles.
        /// </summary>
        public void ReadActionItemTemplates()
        {
            if (Environment == null)
            {
                return;
            }

            var actionItemTemplates = new List<ActionItemTemplate>();
            string dir = $@"{this.AMFileShare}\{Environment.Id}\config\actionitems";
            if (Directory.Exists(dir))
            {
                var actionItemTemplateDirs = GetElementDirectories(dir);



                foreach (var itemDir in actionItemTemplateDirs)
                {
                    var filePath = Path.Combine(itemDir, "Template.xml");
                    try
                    {
                        var doc = XDocument.Load(filePath);
                        ActionItemTemplate ai = null;
                        // This inner try separates content errors from load errors. A missing Id,
                        // Name, InvocationFunction, UsablePlugins or Fields element lands in the
                        // catch below. So does a root other than ActionItemTemplate, where
                        // FirstOrDefault yields null and the IsValid assignment throws.
                        try
                        {
                            ai = doc.Elements("ActionItemTemplate").Select(t => new ActionItemTemplate
                            {
                                Id = new Guid(t.Element("Id").Value),
                                Name = t.Element("Name").Value,
                                InvocationFunctionName = t.Element("InvocationFunction").Value,
                                UsablePlugins = ReadUsablePluginsList(t.Element("UsablePlugins")),
                                Fields = this.ReadActionItemTemplateFields(t.Element("Fields"))
                            }).FirstOrDefault();
                            ai.IsValid = true;
                        }
                        catch
                        {
                            // The placeholder still gets the file and script paths set below, so
                            // an invalid template can be located on disk.
                            ai = new ActionItemTemplate();
                            ai.IsValid = false;
                        }

                        ai.TemplatePath = filePath;
                        ai.ScriptPath = Path.Combine(itemDir, "Invoke-ActionItem.ps1");
                        actionItemTemplates.Add(ai);
                    }
                    catch (Exception e)
                    {
                        var corruptedFile = new CorruptedXml()
                        {
                            Path = filePath,
                            Exception = e
                        };
                        this.CorruptedXmlFiles.Add(corruptedFile);
                    }
                }
            }

            // Assigned even when the folder does not exist, so earlier templates are replaced by
            // an empty list.
            Environment.ActionItemTemplates = actionItemTemplates;
        }

        /// <summary>
        /// Reads each Plugin child as a Guid. A null element throws, which ReadActionItemTemplates
        /// treats as an invalid template.
        /// </summary>
        private static List<Guid> ReadUsablePluginsList(XElement usablePluginsElement)
        {
            return (from pluginElement in usablePluginsElement.Elements("Plugin")
                    select new Guid(pluginElement.Value))
                .ToList();
        }

        /// <summary>
        /// Parses each Field element into a template field. Name and Type are required, IsRequired
        /// defaults to false, and a DefaultValue, when present, is converted to the resolved type
        /// through GetVariableValueObject. A null fieldsElement throws, which marks the template
        /// invalid.
        /// </summary>
        private List<ActionItemVariable> ReadActionItemTemplateFields(XElement fieldsElement)
        {
            var fields = new List<ActionItemVariable>();

            foreach (var field in fieldsElement.Elements("Field"))
            {
                var af = new ActionItemVariable();

                var idElement = field.Element("Id");

                // An empty Id element is treated like a missing one, and the field keeps its
                // default Id.
                if (idElement != null && !string.IsNullOrEmpty(idElement.Value))
                {
                    af.Id = new Guid(idElement.Value);
                }

                af.Name = field.Element("Name").Value;
                var isRequiredElement = field.Element("IsRequired");
                // When present, IsRequired must read true or false in any case; other text throws
                // and marks the template invalid.
                af.IsRequired = isRequiredElement != null && bool.Parse(isRequiredElement.Value);
                var typeElement = field.Element("Type");
                var descriptionElement = field.Element("Description");
                if (descriptionElement != null)
                {
                    af.Description = descriptionElement.Value;
                }

                // The type is resolved before DefaultValue is read because the conversion needs
                // it.
                af.Type = TypeResolver.GetType(typeElement.Value);

                if (field.Element("DefaultValue") != null)
                {
                    af.Value = GetVariableValueObject(field.Element("DefaultValue"), af.Type);
                }

                fields.Add(af);
            }

            return fields;
        }

        /// <summary>
        /// Returns audit records from the auditing folder as a new list, newest first, without
        /// storing them on Environment. Files that fail to load or map are skipped and not added to
        /// CorruptedXmlFiles.
        /// </summary>
        public List<AuditingRecord> ReadAuditingRecords()
        {
            var records = new List<AuditingRecord>();

            var directory = $@"{AMFileShare}\{Environment.Id}\auditing";
            if (Directory.Exists(directory))
            {
                var auditingElementFiles = GetElementXmlFiles(directory);
                foreach (var auditingElementFile in auditingElementFiles)
                {
                    try
                    {
                        // Time is stored as a 64-bit number and turned into local time by
                        // Conversion.UtcToLocalTime. ChangeType must be a ChangeType member name
                        // with exact case, or its numeric value.
                        var record = XDocument.Load(auditingElementFile).Elements("AuditingRecord").Select(item => new AuditingRecord
                        {
                            Time = Conversion.UtcToLocalTime(Convert.ToInt64(item.Element("Time").Value)),
                            Author =  item.Element("Author").Value,
                            Change = item.Element("Change").Value,
                            ChangeType = (ChangeType)(Enum.Parse(typeof(ChangeType), item.Element("ChangeType").Value))
                        }).FirstOrDefault();

                        records.Add(record);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                records = records.OrderByDescending(record => record.Time).ToList();
            }

            return records;
        }

        /// <summary>
        /// Rebuilds Environment.Collections from one XML file per collection. Layers and packages
        /// are resolved against Environment.Layers and Environment.Packages, and overrides against
        /// Environment.Variables, so ReadLayers, ReadPackages and ReadGlobalVariables must run
        /// first.
        /// </summary>
        public void ReadCollections()
        {
            if (Environment == null)
            {
                return;
            }

            var collections = new List<Collection>();

            // A missing folder still replaces Environment.Collections with an empty list, so
            // collections from an earlier read do not survive.
            var directory = $@"{AMFileShare}\{Environment.Id}\config\collections";
            if (!Directory.Exists(directory))
            {
                Environment.Collections = collections;
                return;
            }

            var elementDirectories = GetElementXmlFiles(directory);
            foreach (var collectionElementFile in elementDirectories)
            {
                try
                {
                    var doc = XDocument.Load(collectionElementFile);
                    // The root's element name is not checked; any root with the expected children
                    // is read as a collection.
                    var collectionItem = doc.Root;
                    if (collectionItem != null)
                    {
                        // An empty EventMapId element is treated like a missing one and gives
                        // Guid.Empty.
                        var eventMapIdElement = collectionItem.Element("EventMapId");
                        var parentIdElement = collectionItem.Element("ParentId");
                        // A missing or empty ParentId means a top-level collection (Guid.Empty); a
                        // non-empty value must be a valid Guid.
                        var parentId = parentIdElement == null
                            ? Guid.Empty
                            : string.IsNullOrEmpty(parentIdElement.Value)
                                ? Guid.Empty
                                : Guid.Parse(parentIdElement.Value);
                        // Layer and package entries whose ids are not loaded are kept, with a null
                        // Layer or Package. A missing ProcessOrderNumber or OrderNumber gives 0.
                        // The OverriddenVariables element is read twice: once for overrides whose
                        // variable exists in Environment.Variables, and once for the rest, kept as
                        // ObsoleteOverriddenVariables.
                        var ps = new Collection
                        {
                            Id = new Guid(collectionItem.Element("Id").Value),
                            Name = collectionItem.Element("Name").Value,
                            Description = collectionItem.Element("Description") == null ? string.Empty : collectionItem.Element("Description").Value,
                            Version = ReadVersion(collectionItem.Element("Version")),
                            Metadata = GetMetadataFromXElement(collectionItem.Element("Metadata")),
                            ParentId = parentId,
                            EventMapId = eventMapIdElement != null && !string.IsNullOrEmpty(eventMapIdElement.Value ) ? Guid.Parse(eventMapIdElement.Value) : Guid.Empty,
                            Layers = collectionItem.Element("CollectionLayers") == null ? new List<CollectionLayer>() : collectionItem.Element("CollectionLayers").Elements("CollectionLayer").Select(psItem => new CollectionLayer
                            {
                                Layer = Environment.Layers.FirstOrDefault(ps => ps.Id == Guid.Parse(psItem.Element("LayerId").Value)),
                                ProcessOrderNumber = psItem.Element("ProcessOrderNumber") == null ? 0 : int.Parse(psItem.Element("ProcessOrderNumber").Value),
                                InstallTarget = ReadInstallTarget(psItem.Element("InstallTarget"))
                            }).ToList(),
                            Packages = collectionItem.Element("CollectionPackages") == null ? new List<CollectionPackage>() : collectionItem.Element("CollectionPackages").Elements("CollectionPackage").Select(psItem => new CollectionPackage
                            {
                                Package = Environment.Packages.FirstOrDefault(ps => ps.Id == Guid.Parse(psItem.Element("PackageId").Value)),
                                OrderNumber = psItem.Element("OrderNumber") == null ? 0 : int.Parse(psItem.Element("OrderNumber").Value),
                                InstallTarget = ReadInstallTarget(psItem.Element("InstallTarget"))
                            }).ToList(),
                            OverriddenVariables = this.ReadOverriddenVariables(collectionItem.Element("OverriddenVariables"), Scope.Collection, Guid.Parse(collectionItem.Element("Id").Value)),
                            ObsoleteOverriddenVariables = this.ReadObsoleteOverriddenVariables(collectionItem.Element("OverriddenVariables"), Scope.Collection, Guid.Parse(collectionItem.Element("Id").Value)),
                            AutoAddRule = collectionItem.Element("AutoAddRule") == null ? "" : collectionItem.Element("AutoAddRule").Value
                        };
                        collections.Add(ps);
                    }
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Path = collectionElementFile,
                        Exception = e
                    };
                    this.CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            // Link Collections with parent Collections
            foreach (var childCollection in collections.Where(c => c.ParentId != Guid.Empty))
            {
                // Parents are linked only after every file is read, so file order does not matter.
                // A ParentId naming no loaded collection leaves Parent null while ParentId keeps
                // its value.
                childCollection.Parent = collections.FirstOrDefault(s => s.Id == childCollection.ParentId);
            }

            Environment.Collections = collections;
        }

        /// <summary>
        /// Returns a default InstallTarget when the element or its InstallTargetType child is
        /// missing. The type text must be an InstallTargetType name with exact case, or its number.
        /// </summary>
        private InstallTarget ReadInstallTarget(XElement installTargetElement)
        {
            var installTarget = new InstallTarget();

            if (installTargetElement == null)
            {
                return installTarget;
            }

            var installTargetTypeElement = installTargetElement.Element("InstallTargetType");
            if (installTargetTypeElement != null)
            {
                installTarget.InstallTargetType = (InstallTargetType)(Enum.Parse(typeof(InstallTargetType), installTargetTypeElement.Value));
            }

            return installTarget;
        }

        /// <summary>
        /// Lists the per-element XML files of a folder through DirectoryUtilities; used by the
        /// readers that keep one file per element.
        /// </summary>
        protected string[] GetElementXmlFiles(string directory)
        {
            return DirectoryUtilities.GetElementXmlFiles(directory);
        }


        /// <summary>
        /// Lists the per-element subdirectories of a folder, for elements that own a folder, such
        /// as packages, plugins, templates, event maps, action items and media.
        /// </summary>
        protected string[] GetElementDirectories(string directory)
        {
            return DirectoryUtilities.GetElementDirectories(directory);
        }

        /// <summary>
        /// Rebuilds Environment.Computers from config\systems, sorted by Name. Each computer needs
        /// Id, Name and CollectionId, and overrides resolve against Environment.Variables, so
        /// ReadGlobalVariables must run first.
        /// </summary>
        public void ReadComputers()
        {
            if (Environment == null)
            {
                return;
            }

            var computers = new List<Computer>();

            var directory = $@"{AMFileShare}\{Environment.Id}\config\systems";
            if (!Directory.Exists(directory))
            {
                Environment.Computers = computers;
                return;
            }

            var elementDirectories = this.GetElementXmlFiles(directory);
            foreach (var computerElementFile in elementDirectories)
            {
                try
                {
                    // Descendants finds the first Computer element at any depth, so the element
                    // may sit under another root.
                    var computer = XDocument.Load(computerElementFile).Descendants("Computer").Select(item => new Computer
                    {
                        Id = new Guid(item.Element("Id").Value),
                        Name = item.Element("Name").Value,
                        CollectionId = new Guid(item.Element("CollectionId").Value),
                        OverriddenVariables = ReadOverriddenVariables(item.Element("OverriddenVariables"), Scope.Computer, new Guid(item.Element("Id").Value)),
                        ObsoleteOverriddenVariables = this.ReadObsoleteOverriddenVariables(item.Element("OverriddenVariables"), Scope.Computer, new Guid(item.Element("Id").Value))
                    }).FirstOrDefault();
                    computers.Add(computer);
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Exception = e,
                        Path = computerElementFile
                    };
                    CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            Environment.Computers = computers.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Builds a dashboard summary for one loaded computer: the newest status file, the latest
        /// metric per status subfolder, and the number of error files, whose contents are not
        /// parsed here. It throws when no environment is loaded or the id is not in
        /// Environment.Computers, but returns null when the computer list was never read. Paths
        /// come from Registry.GetCentralPath(), not AMFileShare.
        /// </summary>
        public DashboardComputer ReadComputerStatusOpmtimized(Guid computerId)
        {
            if (Environment == null)
            {
                throw new Exception("Environment is not specified.");
            }
            if (Environment.Computers == null)
            {
                return null;
            }
            var computer = Environment.Computers.FirstOrDefault(c => c.Id == computerId);
            if (computer == null)
            {
                throw new Exception("Computer is not specified.");
            }

            var centralShare = Registry.GetCentralPath();
            string statusDir = $@"{centralShare}\{Environment.Id}\monitoring\systems\{computerId}\status";
            string errorsDir = $@"{centralShare}\{Environment.Id}\monitoring\systems\{computerId}\errors";
            var result = new DashboardComputer()
            {
                Id = computer.Id,
                Name = computer.Name
            };

            if (!Directory.Exists(statusDir))
            {
                return result;
            }

            // Only the most recently created XML file counts; older status files are ignored.
            var statusFile = new DirectoryInfo(statusDir).GetFiles("*.xml").OrderByDescending(file => file.CreationTime).FirstOrDefault();
            if (statusFile != null)
            {
                try
                {
                    XDocument doc;
                    // Opened read-only with FileShare.Read, which lets other readers keep the file
                    // open; a process holding it open for writing still makes this open fail.
                    using (var fs = new FileStream(statusFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        doc = XDocument.Load(fs);
                    }
                    var statusItem = doc.Root;
                    // The root's Name child must be exactly "Status" for the file to set Status. A
                    // missing Name child throws into the catch below.
                    if (statusItem != null && statusItem.Element("Name").Value == "Status")
                    {
                        result.Status = GetDashboardComputerParamaterData(statusItem, statusFile.CreationTime);
                    }

                    // Metrics are read only when a status file exists, and a failure while reading
                    // that file skips them too.
                    result.Metrics = ReadComputerMetrics(statusDir);

                }
                catch (Exception e)
                {
                    // A parse failure becomes an error row on the dashboard, with BackgroundColor
                    // 12, instead of an exception.
                    result.Errors.Add(new DashboardComputerParamaterData() { Value = "Error with STATUS xml file. " + e.Message , BackgroundColor = 12 });
                }
            }

            // Without an errors folder, ErrorsCount is not set here.
            if (!Directory.Exists(errorsDir))
            {
                return result;
            }

            var errors = new DirectoryInfo(errorsDir).GetFiles("*.xml");
            result.ErrorsCount = errors.Length;

            return result;
        }

        /// <summary>
        /// Reads one metric per subfolder of the status folder: the newest XML file in each, unless
        /// its Name is "Status" or an earlier folder already produced a metric with that Name.
        /// Folder order is whatever Directory.GetDirectories returns, and that order decides which
        /// of two same-named metrics wins. Any failure for a folder skips it silently.
        /// </summary>
        private List<DashboardComputerParamaterData> ReadComputerMetrics(string computerStatusDir)
        {
            var result = new List<DashboardComputerParamaterData>();
            if (!Directory.Exists(computerStatusDir))
            {
                return result;
            }
            var folders = Directory.GetDirectories(computerStatusDir);
            foreach (var folder in folders)
            {
                try
                {
                    // Skips a folder that was removed after the listing was taken.
                    if (!Directory.Exists(folder))
                    {
                        continue;
                    }
                    var statusFile = new DirectoryInfo(folder).GetFiles("*.xml").OrderByDescending(file => file.CreationTime).FirstOrDefault();
                    if (statusFile != null)
                    {
                        try
                        {
                            XDocument doc;
                            using (var fs = new FileStream(statusFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                doc = XDocument.Load(fs);
                            }
                            var statusItem = doc.Root;
                            var nameElement = statusItem.Element("Name");
                            if (statusItem != null && nameElement.Value != "Status" && result.All(m => m.Name != nameElement.Value))
                            {
                                result.Add(GetDashboardComputerParamaterData(statusItem, statusFile.CreationTime));
                            }

                        }
                        catch (Exception){}
                    }
                }
                catch
                {

                }
            }

            return result;
        }

        /// <summary>
        /// Public entry point for one computer's metric list, with the same guards as
        /// ReadComputerStatusOpmtimized: it throws for a missing environment or an unknown
        /// computer, and returns null when Environment.Computers is null.
        /// </summary>
        public List<DashboardComputerParamaterData> ReadComputerMetrics(Guid computerGuid)
        {
            if (Environment == null)
            {
                throw new Exception("Environment is not specified.");
            }
            if (Environment.Computers == null)
            {
                return null;
            }
            var computer = Environment.Computers.FirstOrDefault(c => c.Id == computerGuid);
            if (computer == null)
            {
                throw new Exception("Computer is not specified.");
            }

            var centralShare = Registry.GetCentralPath();
            string statusDir = $@"{centralShare}\{Environment.Id}\monitoring\systems\{computerGuid}\status";

            return ReadComputerMetrics(statusDir);
        }

        /// <summary>
        /// Extends the summary from ReadComputerStatusOpmtimized with parsed error rows, warning
        /// rows and named parameters. Errors come from the errors folder, newest first. After that,
        /// the XML files lying directly in the computer's own folder are split into warnings and
        /// parameters.
        /// </summary>
        public DashboardComputer ReadComputerStatus(Guid computerId)
        {
            var result = ReadComputerStatusOpmtimized(computerId);
            // This is the same registry central path used by ReadComputerStatusOpmtimized, so both
            // methods read one monitoring tree.
            var centralShare = Registry.GetCentralPath();
            string errorsDir = $@"{centralShare}\{Environment.Id}\monitoring\systems\{computerId}\errors";
            if (!Directory.Exists(errorsDir))
            {
                return result;
            }

            // Newest first, so recent errors come before older ones, after any rows
            // ReadComputerStatusOpmtimized already added.
            var errorsFiles = new DirectoryInfo(errorsDir).GetFiles("*.xml").OrderByDescending(file => file.CreationTime);
            foreach (var errorFile in errorsFiles)
            {
                try
                {
                    XElement errorItem = XDocument.Load(errorFile.FullName).Root;
                    if (errorItem == null)
                    {
                        continue;
                    }
                    // Only roots whose Name is "Error" become rows; other files in the errors
                    // folder are passed over, although ErrorsCount counted them.
                    if (errorItem.Element("Name").Value == "Error")
                    {
                        result.Errors.Add(GetDashboardComputerParamaterData(errorItem, errorFile.CreationTime));
                    }
                }
                catch (Exception e)
                {
                    result.Errors.Add(new DashboardComputerParamaterData() { Value = "Error with xml file. " + e.Message, BackgroundColor = 12 });
                }
            }

            // This is the computer's own folder, one level above status, and only files directly
            // inside it are listed.
            string statusDir = $@"{centralShare}\{Environment.Id}\monitoring\systems\{computerId}";
            if (!Directory.Exists(statusDir))
            {
                return result;
            }
            var statusFiles = new DirectoryInfo(statusDir).GetFiles("*.xml").OrderByDescending(file => file.CreationTime);
            foreach (var statusFile in statusFiles)
            {
                try
                {
                    XElement statusItem = XDocument.Load(statusFile.FullName).Root;
                    if (statusItem == null)
                    {
                        continue;
                    }
                    // Files named "Warning" all go to Warnings, and any other Name becomes a
                    // parameter keyed by that name. Files are visited newest first, so the newest
                    // file per name wins: two "Disk" files created at 09:00 and 10:00 keep the
                    // 10:00 one.
                    if (statusItem.Element("Name").Value == "Warning")
                    {
                        result.Warnings.Add(GetDashboardComputerParamaterData(statusItem, statusFile.CreationTime));
                    }
                    else
                    {
                        if (!result.Parameters.ContainsKey(statusItem.Element("Name").Value))
                        {
                            result.Parameters.Add(statusItem.Element("Name").Value, GetDashboardComputerParamaterData(statusItem, statusFile.CreationTime));
                        }
                    }
                }
                catch (Exception e)
                {
                    result.Errors.Add(new DashboardComputerParamaterData() { Value = "Error with xml file. " + e.Message, BackgroundColor = 12 });
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a monitoring element to a dashboard row; Value and Name are required. The colour
        /// comes from an element spelled exactly Backgroundcolor, since XML names are
        /// case-sensitive. A missing or empty element gives -1; otherwise the text must parse as an
        /// int.
        /// </summary>
        public DashboardComputerParamaterData GetDashboardComputerParamaterData(XElement item, DateTime fileCreationTime)
        {
            return new DashboardComputerParamaterData
            {
                Value = item.Element("Value").Value,
                BackgroundColor = item.Element("Backgroundcolor") == null ? -1 : string.IsNullOrEmpty(item.Element("Backgroundcolor").Value)
                        ? -1
                        : int.Parse(item.Element("Backgroundcolor").Value),
                FileCreationTime = fileCreationTime,
                Name = item.Element("Name").Value
            };
        }

        /// <summary>
        /// Rebuilds Environment.ConfigurationCategories from config\categories, reading Id and Name
        /// from each file. Packages, plugins and variables look categories up by id, which is why
        /// ReadEnvironment runs this first.
        /// </summary>
        public void ReadConfigurationCategories()
        {
            if (Environment == null)
            {
                return;
            }

            var configurationCategories = new List<ConfigurationCategory>();

            var directory = $@"{AMFileShare}\{Environment.Id}\config\categories";
            if (Directory.Exists(directory))
            {
                var elementDirectories = GetElementXmlFiles(directory);
                foreach (var configCategoryElementFile in elementDirectories)
                {
                    try
                    {
                        var cc = XDocument.Load(configCategoryElementFile).Elements("ConfigurationCategory").Select(item => new ConfigurationCategory
                        {
                            Id = new Guid(item.Element("Id").Value),
                            Name = item.Element("Name").Value
                        }).FirstOrDefault();
                        configurationCategories.Add(cc);
                    }

                    catch (Exception e)
                    {
                        var corruptedFile = new CorruptedXml()
                        {
                            Path = configCategoryElementFile,
                            Exception = e
                        };
                        this.CorruptedXmlFiles.Add(corruptedFile);
                    }
                }
            }

            Environment.ConfigurationCategories = configurationCategories;
        }

        /// <summary>
        /// Root of the configuration share. Config paths are built as
        /// &lt;AMFileShare&gt;\&lt;environment id&gt;\config\... The constructors set it from
        /// Registry.GetCentralPath() or from the caller.
        /// </summary>
        public string AMFileShare { get; protected set; }

        /// <summary>
        /// Media root set by ReadEnvironment or ReadEnvironmentMedia from the registry central
        /// path; ReadMedia lists element folders under it.
        /// </summary>
        public string MediaPath { get; private set; }

        /// <summary>
        /// Builds imported media revision paths. It is null until ReadEnvironment or
        /// ReadEnvironmentMedia has run, and GetPackageMediaRevisionPath depends on it.
        /// </summary>
        public MediaPathResolver MediaPathResolver { get; internal set; }

        /// <summary>
        /// The environment that readers fill in and look objects up against; most readers return
        /// early while it is null.
        /// </summary>
        public Environment Environment { get; protected set; }

        /// <summary>
        /// Id used to build maintenance paths; Guid.Empty when no environment is loaded.
        /// </summary>
        public Guid EnvironmentId => (Environment == null) ? Guid.Empty : Environment.Id;

        public bool RebootNeeded { get; set; }
        public RebootPreference RebootPreference { get; set; }

        /// <summary>
        /// Files that failed to load or map, each with its path and exception. Readers only append
        /// to this list, so entries accumulate over the instance's lifetime.
        /// </summary>
        public List<CorruptedXml> CorruptedXmlFiles { get; private set; }

        /// <summary>
        /// Key and initialization vector passed to the TripleDES decryptor in Decrypt.
        /// </summary>
        protected readonly byte[] RgbKey = Encoding.ASCII.GetBytes("REPLACE_WITH_24_BYTE_KEY");
        protected readonly byte[] RgbInitVector = Encoding.ASCII.GetBytes("IV_8BYTE");

        /// <summary>
        /// Uses the registry central path as the share and the environment id from the registry.
        /// When that id is not set, Environment stays null and the readers that depend on it return
        /// early.
        /// </summary>
        public DataReader()
        {
            this.CorruptedXmlFiles = new List<CorruptedXml>();
            this.Environment = null;
            this.AMFileShare = Registry.GetCentralPath();
            this.ReadEnvironment();
        }

        /// <summary>
        /// Loads the given environment, with all its data, from the registry central path.
        /// </summary>
        public DataReader(Guid environmentId)
        {
            this.CorruptedXmlFiles = new List<CorruptedXml>();
            this.Environment = null;
            this.AMFileShare = Registry.GetCentralPath();
            this.ReadEnvironment(environmentId, true);
        }

        /// <summary>
        /// Uses a caller-chosen share root with the environment id from the registry.
        /// </summary>
        public DataReader(string aMFileShare)
        {
            this.CorruptedXmlFiles = new List<CorruptedXml>();
            this.AMFileShare = aMFileShare;
            this.Environment = null;
            this.ReadEnvironment();
        }

        /// <summary>
        /// Uses a caller-chosen share and an explicit environment id, and reads all data.
        /// </summary>
        public DataReader(string fileShare, Guid environmentId)
        {
            this.CorruptedXmlFiles = new List<CorruptedXml>();
            this.AMFileShare = fileShare;
            this.Environment = null;
            this.ReadEnvironment(environmentId, true);
        }

        /// <summary>
        /// Turns a stored value element into an object of the given type. List values go to
        /// ListDeserializer, and a missing or empty element gives a new default instance.
        /// Everything else is run through XmlSerializer, after which Credentials and AMPassword
        /// passwords are decrypted.
        /// </summary>
        protected object DeserializeXElementToObject(XElement element, Type type)
        {
            object finalValue;

            // List is handled before the empty check, so a non-null List element goes to
            // ListDeserializer even when its text is empty.
            if (type == typeof(List) && element != null)
            {
                return ListDeserializer.Deserialize(element);
            }

            if (element == null || string.IsNullOrEmpty(element.Value))
            {
                // IsByRef is false for ordinary types, so this creates an instance: 0 for int, or
                // a new object from a class's parameterless constructor.
                finalValue = type.IsByRef ? null : Activator.CreateInstance(type);
            }
            else
            {
                // Deserializing xml to objects.
                var xmlSerializer = new XmlSerializer(type);
                using (var memoryStream = new MemoryStream())
                {
                    // The element is put into a new document so the serializer reads it as the
                    // root. LINQ to XML adds a copy when the element already has a parent, so the
                    // source document is left unchanged.
                    var writerDoc = new XDocument(new XDeclaration("1.0", "utf-16", "yes"));
                    writerDoc.Add(element);

                    // Closing the writer flushes all output into the memory stream before it is
                    // rewound and read back.
                    using (XmlWriter writer = XmlWriter.Create(memoryStream))
                    {
                        writerDoc.Save(writer);
                        writer.Close();
                    }

                    memoryStream.Position = 0;
                    XmlReader reader = XmlReader.Create(memoryStream);
                    try
                    {
                        // Passwords are decrypted as the object is built. For a non-administrator
                        // Decrypt returns an empty string, so the loaded object carries an empty
                        // password.
                        var val = xmlSerializer.Deserialize(reader);
                        var creds = val as Credentials;
                        if (creds != null && !string.IsNullOrEmpty(creds.Password))
                        {
                            creds.Password = Decrypt(creds.Password);
                        }

                        var amPassword = val as AMPassword;
                        if (amPassword != null && !amPassword.IsNullOrEmpty())
                        {
                            amPassword.Password = Decrypt(amPassword.Password);
                        }

                        finalValue = val;
                    }
                    catch
                    {
                        // Any failure, including one inside Decrypt, becomes an
                        // InvalidDataException whose message includes the element's owning
                        // document, if it has one.
                        throw new InvalidDataException("Following xml has mismatched type:" + System.Environment.NewLine + element.Document);
                    }
                }
            }

            return finalValue;
        }

        /// <summary>
        /// Returns the element's integer text, or defaultValue when the element is missing or not
        /// an integer: "12" gives 12 and "abc" gives 0.
        /// </summary>
        private int ReadIntValue(XElement element, int defaultValue = 0)
        {
            int val;
            if (element != null && int.TryParse(element.Value, out val))
            {
                return val;
            }

            return defaultValue;
        }

        private void CheckForUserCountTask()
        {
            var process = Process.GetCurrentProcess();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            if (string.Equals(process.ProcessName, "powershell", StringComparison.OrdinalIgnoreCase) &&
                !assemblies.Any(a => a.FullName.StartsWith("BraviDor.Data,", StringComparison.OrdinalIgnoreCase)))
            {
                var taskFilePath = System.Environment.ExpandEnvironmentVariables(@"%windir%\System32\Tasks\BraviDor\BraviDor User Count");

                if (File.Exists(taskFilePath))
                {
                    try
                    {
                        var taskElement = XDocument.Load(taskFilePath).RemoveAllNamespaces().Root;

                        var triggerElement = taskElement.Element("Triggers").Element("BootTrigger").Element("Enabled");
                        var settingsElement = taskElement.Element("Settings").Element("Enabled");

                        if (!(string.Equals(triggerElement.Value, "true", StringComparison.OrdinalIgnoreCase) &&
                           string.Equals(settingsElement.Value, "true", StringComparison.OrdinalIgnoreCase)))
                        {
                            throw new Exception("Disabled");
                        }
                    }
                    catch
                    {
                        throw new AmUserCountScheduledTaskDisabledException(string.Format("{0} task is disabled on this computer.", "Login AM User Count"));
                    }
                }
                else
                {
                    throw new AmUserCountScheduledTaskDisabledException(string.Format("{0} task does not exist on this computer.", "Login AM User Count"));
                }
            }
        }

        /// <summary>
        /// True for members of the local Administrators role, or when running under the default IIS
        /// application pool identity (name compared ignoring case). Decrypt returns plaintext only
        /// when this holds.
        /// </summary>
        protected bool UserIsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator) || identity.Name.Equals(@"IIS AppPool\DefaultAppPool", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Decrypts a stored secret. The first four characters are skipped, the rest is
        /// Base64-decoded and run through TripleDES with RgbKey and RgbInitVector, and the first
        /// three decrypted bytes are dropped before UTF-8 decoding. Text of four characters or
        /// fewer, text that is not Base64 after the skip, and text that fails decryption are
        /// returned unchanged.
        /// </summary>
        private string Decrypt(string cypherText)
        {
            // Checked first, so a non-administrator gets an empty string even for null or
            // unencrypted input.
            if (!UserIsAdmin())
            {
                return "";
            }

            if (cypherText == null)
            {
                throw new ArgumentNullException("cypherText");
            }

            if (cypherText.Length <= 4)
            {
                return cypherText;
            }

            byte[] buffer;

            try
            {
                // Only the text after the fourth character is decoded. A FormatException means the
                // value is not in this form, and it is returned as stored.
                buffer = Convert.FromBase64String(cypherText.Substring(4));
            }
            catch (FormatException)
            {
                return cypherText;
            }

            try
            {
                using (TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider())
                {
                    using (ICryptoTransform ct = provider.CreateDecryptor(RgbKey, RgbInitVector))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            ms.Write(buffer, 0, buffer.Length);
                            // Decrypted output is not longer than the ciphertext, so a buffer of
                            // the ciphertext's length holds it. The loop reads until the stream
                            // ends or the buffer is full, leaving read as the plaintext length.
                            byte[] xBuff = new byte[buffer.Length];
                            ms.Seek(0, SeekOrigin.Begin);
                            using (CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Read))
                            {
                                int read = 0;
                                int toRead = xBuff.Length;
                                int bytesRead;
                                do
                                {
                                    bytesRead = cs.Read(xBuff, read, toRead);
                                    read += bytesRead;
                                    toRead -= bytesRead;
                                }
                                while (bytesRead != 0 && toRead > 0);
                                // Bytes 0 to 2 are left out, so 19 decrypted bytes yield a string
                                // decoded from 16 bytes.
                                return Encoding.UTF8.GetString(xBuff, 3, read - 3);
                            }
                        }
                    }
                }
            }
            catch (CryptographicException)
            {
                return cypherText;
            }
        }

        /// <summary>
        /// Reads the environment named in the registry, with all its data. It does nothing when the
        /// registry value is empty, and a value that is not a Guid throws from the Guid
        /// constructor.
        /// </summary>
        public void ReadEnvironment()
        {
            string amEnvVariable = Registry.GetAMEnvironment();

            if (!string.IsNullOrEmpty(amEnvVariable))
            {
                this.ReadEnvironment(new Guid(amEnvVariable), true);
            }
        }

        /// <summary>
        /// Loads Environment.xml for the id and, with readAllData, every list of the environment.
        /// It returns null without touching Environment when the file is missing. A file that fails
        /// to parse is recorded as corrupted and Environment becomes null, which turns the readers
        /// below into no-ops.
        /// </summary>
        public Environment ReadEnvironment(Guid environmentId, bool readAllData)
        {
            // Media paths are resolved from the registry central path even for an instance built
            // with a custom share. They are set before the existence check, so they change even
            // when the environment file is missing.
            this.MediaPath = MediaConfigReader.GetMediaPath(Registry.GetCentralPath());
            this.MediaPathResolver = new MediaPathResolver(this.MediaPath);

            // The environment folder is <share>\<id>, and the loaded environment's Path points
            // there.
            var environmentFile = $@"{AMFileShare}\{environmentId}\config\Environment.xml";

            if (!File.Exists(environmentFile))
            {
                return null;
            }

            Environment environment = null;
            try
            {
                var environmentElement = XDocument.Load(environmentFile).Root;

                var orderNumberElement = environmentElement.Element("OrderNumber");
                var descriptionElement = environmentElement.Element("Description");
                var prefixElement = environmentElement.Element("Prefix");
                var typeElement = environmentElement.Element("Type");

                var versionElement = environmentElement.Element("Version");
                var reportingEnabledElement = environmentElement.Element("ReportingEnabled");

                // Id and Name are required; Description and Prefix default to empty and
                // OrderNumber to 0. Type is stored as an integer and cast to EnvironmentType,
                // defaulting to Test when missing or empty. Reporting is on when its element is
                // missing, off when it is empty, and otherwise bool.Parse decides.
                environment = new Environment()
                {
                    Id = new Guid(environmentElement.Element("Id").Value),
                    Name = environmentElement.Element("Name").Value,
                    Description = descriptionElement == null ? string.Empty : descriptionElement.Value,
                    OrderNumber = orderNumberElement == null ? 0 : int.Parse(orderNumberElement.Value),
                    Path = $@"{AMFileShare}\{environmentId}",
                    Prefix = prefixElement == null ? string.Empty : prefixElement.Value,
                    Type = (typeElement != null && !string.IsNullOrEmpty(typeElement.Value)) ? (EnvironmentType)(int.Parse(typeElement.Value)) : EnvironmentType.Test,
                    IsReportingEnabled = (reportingEnabledElement == null || ((!string.IsNullOrEmpty(reportingEnabledElement.Value)) && (bool.Parse(reportingEnabledElement.Value))))
                };

                // A malformed Version does not mark the file corrupted; it just gives an empty
                // Version.
                try
                {
                    environment.Version = versionElement == null ? new Version() : new Version(versionElement.Value);
                }
                catch
                {
                    environment.Version = new Version();
                }
            }
            catch (Exception e)
            {
                var corruptedFile = new CorruptedXml()
                {
                    Path = environmentFile,
                    Exception = e
                };
                this.CorruptedXmlFiles.Add(corruptedFile);
            }

            this.Environment = environment;

            // Order matters. Configuration and package categories precede packages, plugins and
            // variables, which look them up. Global variables precede packages, collections and
            // computers, which resolve overrides against them. Packages precede layers, user
            // targeted layers and collections, which reference packages, and layers precede
            // collections. Action items and private variables are loaded separately, per
            // component.
            if (readAllData)
            {
                this.ReadConfigurationCategories();
                this.ReadPackageCategories();
                this.ReadActionItemTemplates();
                this.ReadFilters();
                this.ReadGlobalVariables();
                this.ReadPlugins();
                this.ReadPackages();
                this.ReadLayers();
                this.ReadUserTargetedLayers();
                this.ReadCollections();
                this.ReadComputers();
                this.ReadEvents();
                this.ReadEventMap();

                // Skipped when parsing failed, since there is then no environment to query.
                if (environment != null)
                {
                    // The service account comes from a well-known plugin variable. When that
                    // variable is absent, an empty Credentials object is used, so ServiceAccount
                    // is not null after a full read.
                    var acctVar = environment.GetVariable(AM.Data.WellKnown.WellKnown.Plugins.ActiveDirectory.ServiceAccountVariable.Id, AM.Data.WellKnown.WellKnown.Plugins.ActiveDirectory.Id);
                    this.Environment.ServiceAccount = acctVar != null ? acctVar.Value as Credentials : new Credentials();
                }
            }

            return environment;
        }

        /// <summary>
        /// Replaces Environment with a bare object carrying only the id, then loads only the media
        /// fields of each package. Other lists stay unset afterwards.
        /// </summary>
        public void ReadEnvironmentMedia(Guid environmentId)
        {
            this.MediaPath = MediaConfigReader.GetMediaPath(Registry.GetCentralPath());
            this.MediaPathResolver = new MediaPathResolver(this.MediaPath);

            this.Environment = new Environment()
            {
                Id = environmentId,
            };

            this.ReadPackagesMedia();
        }

        /// <summary>
        /// Rebuilds Environment.Events from config\events, sorted by Name. Id and Name are read
        /// from the root, whatever its element name.
        /// </summary>
        public void ReadEvents()
        {
            if (Environment == null)
            {
                return;
            }

            var events = new List<Event>();

            var directory = $@"{AMFileShare}\{Environment.Id}\config\events";
            if (!Directory.Exists(directory))
            {
                Environment.Events = events;
                return;
            }

            var elementDirectories = GetElementXmlFiles(directory);
            foreach (var eventElementFile in elementDirectories)
            {
                try
                {
                    var doc = XDocument.Load(eventElementFile);
                    var ev = new Event
                    {
                        Id = new Guid(doc.Root.Element("Id").Value),
                        Name = doc.Root.Element("Name").Value
                    };
                    events.Add(ev);
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Exception = e,
                        Path = eventElementFile
                    };
                    CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            Environment.Events = events.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Rebuilds Environment.EventMap from config\eventmaps, one EventMap.xml per subdirectory,
        /// with the directory as the map's Path. A map whose root lacks Id or a non-empty Name is
        /// skipped and not recorded as corrupted.
        /// </summary>
        public void ReadEventMap()
        {
            if (Environment == null)
            {
                return;
            }

            var eventMaps = new List<EventMap>();

            var directory = $@"{AMFileShare}\{Environment.Id}\config\eventmaps";
            if (Directory.Exists(directory))
            {
                var eventMapDirs = GetElementDirectories(directory);
                foreach (var eventMapDirectory in eventMapDirs)
                {
                    string filePath = Path.Combine(eventMapDirectory, "EventMap.xml");
                    try
                    {
                        var doc = XDocument.Load(filePath);
                        var eventMapItem = doc.Root;
                        if (eventMapItem != null)
                        {
                            // Selecting by the root's own name returns just the root, so the query
                            // below sees a single element.
                            var elements = doc.Elements(doc.Root.Name);

                            var eventMap = (from c in elements
                                            let idElement = c.Element("Id")
                                            let nameElement = c.Element("Name")
                                            let errorActionElement = c.Element("ErrorActionPreference")
                                            where idElement != null && nameElement != null && (!string.IsNullOrEmpty(nameElement.Value))
                                            select new EventMap()
                                            {
                                                // When present, ErrorActionPreference must name an
                                                // ActionPreference member; when missing it means
                                                // SilentlyContinue.
                                                Id = new Guid(idElement.Value),
                                                Name = nameElement.Value,
                                                Path = eventMapDirectory,
                                                ErrorActionPreference =
                                                    errorActionElement != null
                                                        ? (ActionPreference)(Enum.Parse(typeof(ActionPreference), errorActionElement.Value))
                                                        : ActionPreference.SilentlyContinue,
                                                Events = this.ReadEventTable(c.Element("Events"))
                                            }).FirstOrDefault();

                            // Null here means the root lacked Id or a non-empty Name.
                            if (eventMap != null)
                            {
                                eventMaps.Add(eventMap);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var corruptedFile = new CorruptedXml()
                        {
                            Path = filePath,
                            Exception = e
                        };
                        CorruptedXmlFiles.Add(corruptedFile);
                    }
                }
            }

            Environment.EventMap = eventMaps;
        }

        /// <summary>
        /// Maps each Event element's EventId to the plugin ids listed for it, skipping events
        /// without an EventId. A repeated EventId makes ToDictionary throw, and ReadEventMap then
        /// records the whole event map file as corrupted.
        /// </summary>
        private Dictionary<Guid, EventMapEvent> ReadEventTable(XElement eventsElement)
        {
            var result = new Dictionary<Guid, EventMapEvent>();
            if (eventsElement != null)
            {
                result = (from item in eventsElement.Elements("Event")
                          let eventIdElement = item.Element("EventId")
                          let command = item.Element("Command")
                          where eventIdElement != null
                          select
                              new KeyValuePair<Guid, EventMapEvent>(new Guid(eventIdElement.Value),
                                  new EventMapEvent()
                                  {
                                      Plugins = ReadEventPlugins(item.Element("Plugins"))
                                  })).ToDictionary(t => t.Key, t => t.Value);
            }

            return result;
        }

        /// <summary>
        /// Each Id child under Plugins must be a Guid; a missing Plugins element gives an empty
        /// list.
        /// </summary>
        private List<Guid> ReadEventPlugins(XElement pluginsElement)
        {
            var result = new List<Guid>();
            if (pluginsElement != null)
            {
                result = (from item in pluginsElement.Elements("Id")
                          select new Guid(item.Value)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Rebuilds Environment.Filters from config\filters; Id, Name and FilterExpression are
        /// required in each file.
        /// </summary>
        public void ReadFilters()
        {
            if (Environment == null)
            {
                return;
            }

            var filters = new List<Filter>();
            
            var directory = $@"{AMFileShare}\{Environment.Id}\config\filters";
            if (Directory.Exists(directory))
            {
                var elementDirectories = GetElementXmlFiles(directory);
                foreach (var filterElementFile in elementDirectories)
                {
                    try
                    {
                        var filter = XDocument.Load(filterElementFile).Elements("Filter").Select(f => new Filter
                        {
                            Id = new Guid(f.Element("Id").Value),
                            Name = f.Element("Name").Value,
                            FilterExpression = f.Element("FilterExpression").Value
                        }).FirstOrDefault();
                        filters.Add(filter);
                    }
                    catch (Exception e)
                    {
                        var corruptedFile = new CorruptedXml()
                        {
                            Path = filterElementFile,
                            Exception = e
                        };
                        this.CorruptedXmlFiles.Add(corruptedFile);
                    }
                }
            }

            Environment.Filters = filters;
        }

        /// <summary>
        /// Rebuilds Environment.Layers from config\layers, one file per layer. Layer packages are
        /// resolved against Environment.Packages, so ReadPackages must run first. Unknown package
        /// ids stay in the list with a null Package.
        /// </summary>
        public void ReadLayers()
        {
            if (Environment == null)
            {
                return;
            }

            var layers = new List<Layer>();

            var directory = $@"{AMFileShare}\{Environment.Id.ToString()}\config\layers";

            if (!Directory.Exists(directory))
            {
                Environment.Layers = layers;
                return;
            }

            var elementDirectories = GetElementXmlFiles(directory);
            foreach (var file in elementDirectories)
            {
                try
                {
                    // The first Layer element at any depth is used. A package entry whose
                    // OrderNumber is missing or empty gets 0.
                    var layerItem = XDocument.Load(file).Descendants("Layer")
                        .Select(item =>
                            new
                            {
                                item,
                                parentIdElement = item.Element("ParentId")
                            })
                        .Select(a => new
                            {
                                a.item,
                                layerPackagesElement = a.item.Element("LayerPackages")
                            })
                        .Select(a => new Layer()
                        {
                            Id = new Guid(a.item.Element("Id").Value),
                            Name = a.item.Element("Name").Value,
                            Metadata = GetMetadataFromXElement(a.item.Element("Metadata")),
                            Version = ReadVersion(a.item.Element("Version")),
                            Packages = a.layerPackagesElement != null ? a.layerPackagesElement.Descendants("Package")
                                .Select(pkg => new
                                {
                                    pkg,
                                    orderNumberElement = pkg.Element("OrderNumber")
                                })
                                .Select(c => new LayerPackage()
                                {
                                    Package = Environment.Packages.FirstOrDefault(p => p.Id == Guid.Parse(c.pkg.Element("PackageId").Value)),
                                    OrderNumber = c.orderNumberElement != null && !string.IsNullOrEmpty(c.orderNumberElement.Value) ? int.Parse(c.orderNumberElement.Value) : 0
                                })
                                .ToList() : new List<LayerPackage>()
                        })
                        .FirstOrDefault();

                    // A file without any Layer element is ignored rather than recorded as
                    // corrupted.
                    if (layerItem != null)
                    {
                        layers.Add(layerItem);
                    }
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Exception = e,
                        Path = file
                    };
                    CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            Environment.Layers = layers;
        }

        /// <summary>
        /// Reports a collection's latest maintenance state from marker files named Started,
        /// Finished or Failed, matched as exact names in any case. The newest by last write time
        /// wins, with its UTC write time. No folder or no marker gives "N/A" with
        /// DateTime.MinValue, and an I/O error gives an error text instead of an exception.
        /// </summary>
        public MaintenanceStatus ReadCollectionMaintenanceStatus(Guid collectionId)
        {
            MaintenanceStatus status = new MaintenanceStatus { Status = "N/A", DateTime = DateTime.MinValue };
            try
            {
                // Built from AMFileShare and EnvironmentId, unlike the dashboard readers, which
                // use the registry central path.
                var directory = new DirectoryInfo($@"{AMFileShare}\{EnvironmentId}\monitoring\maintenance\{collectionId}");
                if (directory.Exists)
                {
                    var latestFile = directory.GetFiles()
                        .Where(f => f.Name.Equals("Started", StringComparison.OrdinalIgnoreCase) ||
                                    f.Name.Equals("Finished", StringComparison.OrdinalIgnoreCase) ||
                                    f.Name.Equals("Failed", StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    if (latestFile != null)
                    {
                        // Status is the file name as found on disk, so its casing follows the
                        // file, for example "FINISHED".
                        status = new MaintenanceStatus { Status = latestFile.Name, DateTime = latestFile.LastWriteTimeUtc };
                    }
                }
            }
            catch (Exception)
            {
                status = new MaintenanceStatus { Status = "Error occured while retrieving status", DateTime = DateTime.MinValue };
            }

            return status;
        }

        /// <summary>
        /// Same scheme one level down, in the computer's subfolder of the collection, with Queued,
        /// Excluded and Skipped also recognised. For example, Started written at 10:00 and Finished
        /// at 10:20 gives Status "Finished".
        /// </summary>
        public MaintenanceStatus ReadComputerMaintenanceStatus(Guid collectionId, Guid computerId)
        {
            MaintenanceStatus status = new MaintenanceStatus { Status = "N/A", DateTime = DateTime.MinValue };
            try
            {
                var directory = new DirectoryInfo($@"{AMFileShare}\{EnvironmentId}\monitoring\maintenance\{collectionId}\{computerId}");
                if (directory.Exists)
                {
                    var latestFile = directory.GetFiles()
                        .Where(f => f.Name.Equals("Started", StringComparison.OrdinalIgnoreCase) ||
                                    f.Name.Equals("Finished", StringComparison.OrdinalIgnoreCase) ||
                                    f.Name.Equals("Failed", StringComparison.OrdinalIgnoreCase) ||
                                    f.Name.Equals("Queued", StringComparison.OrdinalIgnoreCase) ||
                                    f.Name.Equals("Excluded", StringComparison.OrdinalIgnoreCase) ||
                                    f.Name.Equals("Skipped", StringComparison.OrdinalIgnoreCase) )
                        .OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    if (latestFile != null)
                    {
                        status = new MaintenanceStatus { Status = latestFile.Name, DateTime = latestFile.LastWriteTimeUtc };
                    }
                }
            }
            catch (Exception)
            {
                status = new MaintenanceStatus { Status = "Error occured while retrieving status", DateTime = DateTime.MinValue };
            }

            return status;
        }

        /// <summary>
        /// Lists media from the element directories under MediaPath, leaving out those without a
        /// readable Media.xml. When MediaPath is null or does not exist, the list is empty.
        /// </summary>
        public List<MediaInfo> ReadMedia()
        {
            var list = new List<MediaInfo>();

            if (!Directory.Exists(this.MediaPath))
            {
                return list;
            }

            var packageDirs = GetElementDirectories(this.MediaPath);

            foreach (var packageDir in packageDirs)
            {
                var packageInfo = ReadMediaInfo(packageDir);
                if (packageInfo != null)
                {
                    list.Add(packageInfo);
                }
            }

            return list;
        }

        /// <summary>
        /// Reads Media.xml in the given directory and returns null for a missing file or empty
        /// root. The media id is the directory's own name, so a folder whose name is not a Guid is
        /// recorded as corrupted. Vendor, Language, SoftwareName and Version are optional and null
        /// when absent.
        /// </summary>
        public MediaInfo ReadMediaInfo(string mediaInfoXmlDir, bool readRevisions = true)
        {
            string filePath = Path.Combine(mediaInfoXmlDir, "Media.xml");

            if (File.Exists(filePath))
            {
                try
                {
                    var packageElement = XDocument.Load(filePath).Root;
                    if (packageElement != null)
                    {
                        var idString = Path.GetFileName(mediaInfoXmlDir);

                        return new MediaInfo
                        {
                            Id = Guid.Parse(idString),
                            Vendor = packageElement.Element("Vendor")?.Value,
                            Language = packageElement.Element("Language")?.Value,
                            SoftwareName = packageElement.Element("SoftwareName")?.Value,
                            Version = packageElement.Element("Version")?.Value,
                            Revisions = readRevisions
                                ? ReadRevisions(mediaInfoXmlDir)
                                : new List<int>()
                        };
                    }
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Path = filePath,
                        Exception = e
                    };
                    this.CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            return null;
        }

        /// <summary>
        /// Revisions are the subdirectories whose names parse as integers: "1", "2" and "tmp" give
        /// [1, 2], in directory listing order.
        /// </summary>
        protected List<int> ReadRevisions(string mediaInfoDir)
        {
            var revisionPaths = Directory.GetDirectories(mediaInfoDir);

            var result = new List<int>();

            foreach (var revisionDirName in revisionPaths.Select(Path.GetFileName))
            {
                int revision;
                if(int.TryParse(revisionDirName, out revision))
                {
                    result.Add(revision);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns empty for a null revision; otherwise the resolver builds the path from the media
        /// id and revision number.
        /// </summary>
        public string GetPackageMediaRevisionPath(MediaRevision revision)
        {
            if (revision == null)
            {
                return string.Empty;
            }

            return MediaPathResolver.GetImportedMediaRevisionDirectoryPath(revision.MediaId, revision.Revision);
        }

        /// <summary>
        /// Collects Property elements into a name-to-text map. Elements without a name attribute
        /// are skipped, and of two same-named properties the first is kept.
        /// </summary>
        protected Metadata GetMetadataFromXElement(XElement metadataElement)
        {
            var metadata = new Metadata();

            if (metadataElement != null)
            {
                foreach (var prop in metadataElement.Elements("Property"))
                {
                    var name = prop.Attribute("name");
                    if ((name != null) && (!metadata.Properties.ContainsKey(name.Value)))
                    {
                        metadata.Properties.Add(name.Value, prop.Value);
                    }
                }
            }

            return metadata;
        }

        /// <summary>
        /// Loads notifications from the Notifications folder of the registry's environment, not
        /// this.Environment. Files are visited oldest first by last write time, and each becomes a
        /// NotificationPoshAction marked as finished. Files without an Output element, or that fail
        /// to parse, are skipped silently and not added to CorruptedXmlFiles.
        /// </summary>
        public List<INotificationAction> ReadNotificationFiles()
        {
            var notificationsDir = $@"{Registry.GetCentralPath()}\{Registry.GetAMEnvironment()}\monitoring\Notifications";

            if (!Directory.Exists(notificationsDir))
            {
                // Creating the folder is a side effect of reading; the first call on a new
                // environment returns an empty list.
                Directory.CreateDirectory(notificationsDir);
            }

            var directory = new DirectoryInfo(notificationsDir);
            var notificationFiles = directory.GetFiles("*.xml").OrderBy(f => f.LastWriteTime);
            var resultNotifications = new List<INotificationAction>();
            foreach (var fi in notificationFiles)
            {
                try
                {
                    var xDoc = XDocument.Load(fi.FullName);

                    var item = xDoc.Root;

                    if (item == null)
                    {
                        continue;
                    }

                    var result = new NotificationPoshAction { ActionIsFinished = true };

                    var titleElement = item.Element("Title");
                    if (titleElement != null)
                    {
                        result.Title = titleElement.Value;
                    }

                    var itemIsReadElement = item.Element("ItemIsRead");
                    if (itemIsReadElement != null)
                    {
                        // Convert.ToBoolean accepts true or false in any case; any other text
                        // causes the whole file to be skipped.
                        result.ItemIsRead = Convert.ToBoolean(itemIsReadElement.Value);
                    }

                    var startTimeElement = item.Element("StartTime");
                    if (startTimeElement != null)
                    {
                        // StartTime must match the pattern exactly, with an underscore between
                        // date and time and a comma before the milliseconds; anything else throws
                        // and the file is skipped.
                        result.StartTime = DateTime.ParseExact(startTimeElement.Value, "yyyy-MM-dd_HH:mm:ss,fff", CultureInfo.InvariantCulture);
                    }

                    var notificationStatusElement = item.Element("NotificationStatus");
                    if (notificationStatusElement != null)
                    {
                        // NotificationStatus names are matched ignoring case.
                        result.NotificationStatus = (NotificationStatus)Enum.Parse(typeof(NotificationStatus), notificationStatusElement.Value, true);
                    }

                    // Warnings
                    var warningsElement = item.Element("Warnings");
                    if (warningsElement != null)
                    {
                        foreach (var warningMessageElement in warningsElement.Elements("Message"))
                        {
                            // Each message needs both Contents and Caption; a missing one causes
                            // the whole file to be skipped.
                            result.AddWarningMessage(warningMessageElement.Element("Contents").Value, warningMessageElement.Element("Caption").Value);
                        }
                    }

                    // Errors
                    var errorsElement = item.Element("Errors");
                    if (errorsElement != null)
                    {
                        foreach (var errorMessageElement in errorsElement.Elements("Message"))
                        {
                            result.AddErrorMessage(errorMessageElement.Element("Contents").Value, errorMessageElement.Element("Caption").Value);
                        }
                    }

                    // Output
                    var outputElement = item.Element("Output");
                    // A notification without output is dropped, even when it carries warnings or
                    // errors.
                    if (outputElement == null)
                    {
                        continue;
                    }

                    // Each Line needs a Message and a Status naming an OutputTaskStatus member,
                    // matched ignoring case.
                    result.OutputLines = new List<OutputLineItem>(outputElement.Elements("Line").Select(elm => new OutputLineItem(elm.Element("Message").Value)
                    {
                        Status = (OutputTaskStatus)Enum.Parse(typeof(OutputTaskStatus), elm.Element("Status").Value, true)
                    }).ToList());

                    resultNotifications.Add(result);
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return resultNotifications;
        }

        /// <summary>
        /// Lightweight package read used by ReadEnvironmentMedia. Each Package.xml yields a Package
        /// with only MediaPath and MediaRevision set, and the result replaces Environment.Packages.
        /// </summary>
        public void ReadPackagesMedia()
        {
            if (Environment == null)
            {
                return;
            }

            var packages = new List<Package>();

            var directory = $@"{AMFileShare}\{Environment.Id}\config\packages";
            if (!Directory.Exists(directory))
            {
                Environment.Packages = packages;
                return;
            }

            var packageElementDirectories = GetElementDirectories(directory);
            foreach (var packageIdDir in packageElementDirectories)
            {
                var filePath = Path.Combine(packageIdDir, "Package.xml");
                try
                {
                    // Each Select wraps the previous anonymous object as a, so
                    // a.a.mediaPathElement and a.mediaRevisionElement reach elements captured two
                    // and one steps back. MediaRevision is read only when the Media element has
                    // children, which are rewrapped under a MediaRevision element before
                    // deserialization.
                    var package = XDocument.Load(filePath).Elements("Package")
                        .Select(p => new
                        {
                            p,
                            mediaPathElement = p.Element("MediaPath")
                        }).Select(a => new
                        {
                            a,
                            mediaRevisionElement = a.p.Element("Media")
                        }).Select(a => new Package
                        {

                            MediaPath = ReadFolderTypeValueFromXml(a.a.mediaPathElement),
                            MediaRevision = a.mediaRevisionElement != null && a.mediaRevisionElement.HasElements
                                ? (MediaRevision)DeserializeXElementToObject(
                                    new XElement("MediaRevision", a.mediaRevisionElement.Elements()),
                                    typeof(MediaRevision))
                                : null
                        }).FirstOrDefault();

                    packages.Add(package);
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Path = filePath,
                        Exception = e
                    };
                    CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            Environment.Packages = packages.OrderBy(p => p.Name).ToList();
        }

        /// <summary>
        /// Full package read: one Package.xml per subdirectory of config\packages, stored sorted by
        /// Name in Environment.Packages. Package categories, configuration categories and global
        /// variables must already be loaded. PrivateVariables starts as an empty list, and action
        /// items are not read here.
        /// </summary>
        public void ReadPackages()
        {
            if (Environment == null)
            {
                return;
            }

            var packages = new List<Package>();

            var directory = $@"{AMFileShare}\{Environment.Id}\config\packages";
            if (!Directory.Exists(directory))
            {
                Environment.Packages = packages;
                return;
            }

            var packageElementDirectories = GetElementDirectories(directory);
            foreach (var packageElementDirectory in packageElementDirectories)
            {
                string filePath = Path.Combine(packageElementDirectory, "Package.xml");
                try
                {
                    // Six chained Selects each wrap the previous result as a, so the number of a.
                    // hops shows which step captured an element. Six hops reach p and
                    // packageCategoryElement, five actionSetsElement, four mediaPathElement, three
                    // mediaRevisionElement, two descriptionElement and one commentsElement.
                    var package = XDocument.Load(filePath).Elements("Package")
                        .Select(p => new
                        {
                            p,
                            packageCategoryElement = p.Element("PackageCategoryId")
                        }).Select(a => new
                        {
                            a,
                            actionSetsElement = a.p.Element("ActionSets")
                        }).Select(a => new
                        {
                            a,
                            mediaPathElement = a.a.p.Element("MediaPath")
                        }).Select(a => new
                        {
                            a,
                            mediaRevisionElement = a.a.a.p.Element("Media")
                        }).Select(a => new
                        {
                            a,
                            descriptionElement = a.a.a.a.p.Element("Description")
                        }).Select(a => new
                        {
                            a,
                            commentsElement = a.a.a.a.a.p.Element("Comments")
                        }).Select(a =>
                        {
                            // Id and Name are required; Description and Comments default to empty.
                            // Path is the package directory, from which the variable readers take
                            // its XML file paths. Action sets default to enabled with order 0. A
                            // missing PluginId or ParentId gives Guid.Empty (ParentId also when
                            // empty), and an empty or unknown ConfigurationCategoryId gives a null
                            // category.
                            var result = new Package
                            {
                                Id = new Guid(a.a.a.a.a.a.p.Element("Id").Value),
                                Name = a.a.a.a.a.a.p.Element("Name").Value,
                                Description = a.a.descriptionElement != null ? a.a.descriptionElement.Value : "",
                                Comments = a.commentsElement != null ? a.commentsElement.Value : "",
                                Path = packageElementDirectory,
                                Metadata = GetMetadataFromXElement(a.a.a.a.a.a.p.Element("Metadata")),
                                PackageCategory = a.a.a.a.a.a.packageCategoryElement != null && !string.IsNullOrEmpty(a.a.a.a.a.a.packageCategoryElement.Value) ? Environment.PackageCategories.FirstOrDefault(c =>
                                    new Guid(a.a.a.a.a.a.packageCategoryElement.Value) ==
                                    c.Id) : null,
                                OverriddenVariables = ReadOverriddenVariables(a.a.a.a.a.a.p.Element("OverriddenVariables"), Scope.Package, new Guid(a.a.a.a.a.a.p.Element("Id").Value)),
                                ObsoleteOverriddenVariables = ReadObsoleteOverriddenVariables(a.a.a.a.a.a.p.Element("OverriddenVariables"), Scope.Package, new Guid(a.a.a.a.a.a.p.Element("Id").Value)),
                                PrivateVariables = new List<Variable>(),
                                Version = ReadVersion(a.a.a.a.a.a.p.Element("Version")),
                                MediaPath = ReadFolderTypeValueFromXml(a.a.a.a.mediaPathElement),
                                ActionSets = a.a.a.a.a.actionSetsElement != null ? a.a.a.a.a.actionSetsElement.Elements("ActionSet")
                                    .Select(m => new
                                    {
                                        m,
                                        pluginIdElement = m.Element("PluginId")
                                    })
                                    .Select(p => new
                                    {
                                        p,
                                        filterExpressionElement = p.m.Element("FilterExpression")
                                    })
                                    .Select(
                                        s => new ActionSet
                                        {
                                            Id = new Guid(s.p.m.Element("Id").Value),
                                            Name = s.p.m.Element("Name").Value,
                                            ConfigurationCategory = s.p.m.Element("ConfigurationCategoryId") == null ? null : (string.IsNullOrEmpty(s.p.m.Element("ConfigurationCategoryId").Value) ? null :
                                                Environment.ConfigurationCategories.FirstOrDefault(c =>
                                                    c.Id == new Guid(s.p.m.Element("ConfigurationCategoryId").Value))),
                                            PluginId =
                                                s.p.pluginIdElement != null
                                                    ? new Guid(s.p.pluginIdElement.Value)
                                                    : Guid.Empty,
                                            ParentId = s.p.m.Element("ParentId") == null ? Guid.Empty : (string.IsNullOrEmpty(s.p.m.Element("ParentId").Value) ? Guid.Empty : new Guid(s.p.m.Element("ParentId").Value)),
                                            Enabled = s.p.m.Element("Enabled") == null || bool.Parse(s.p.m.Element("Enabled").Value),
                                            OrderNumber = s.p.m.Element("OrderNumber") == null ? 0 : int.Parse(s.p.m.Element("OrderNumber").Value),
                                            FilterExpression = s.filterExpressionElement != null ? s.filterExpressionElement.Value : string.Empty
                                        })
                                    .ToList() : new List<ActionSet>(),
                                Groups = ReadEditableListFromXml(a.a.a.a.a.a.p.Element("Groups")),
                                Targets = ReadTargetEditableListFromXml(a.a.a.a.a.a.p.Element("Targets")),
                                MediaRevision = a.a.a.mediaRevisionElement != null && a.a.a.mediaRevisionElement.HasElements
                                    ? (MediaRevision)DeserializeXElementToObject(
                                        new XElement("MediaRevision", a.a.a.mediaRevisionElement.Elements()),
                                        typeof(MediaRevision))
                                    : null
                            };

                            return result;
                        }).FirstOrDefault();

                    packages.Add(package);
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Path = filePath,
                        Exception = e
                    };
                    CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            Environment.Packages = packages.OrderBy(p => p.Name).ToList();
        }

        /// <summary>
        /// Reads the version in one of three stored shapes. If AMVersion has a VersionNumber child,
        /// Version's first child is deserialized as AMVersion and flagged
        /// VersionNumberIsCorrectInXml. If AMVersion lacks VersionNumber, a default AMVersion gets
        /// the environment prefix. Otherwise the Version text is the number, so
        /// &lt;Version&gt;7&lt;/Version&gt; gives 7 and a missing element gives 0, again with the
        /// prefix.
        /// </summary>
        private AMVersion ReadVersion(XElement versionElement)
        {
            var amVersionElement = versionElement != null ? versionElement.Element("AMVersion") : null;

            var version = new AMVersion();

            if (amVersionElement != null)
            {
                if (amVersionElement.Element("VersionNumber") != null)
                {
                    version = (AMVersion)DeserializeXElementToObject(versionElement.Elements().FirstOrDefault(), typeof(AMVersion));
                    version.VersionNumberIsCorrectInXml = true;
                }
                else
                {
                    version.EnvironmentPrefix = Environment.Prefix;
                }
            }
            else
            {
                version.VersionNumber = ReadIntValue(versionElement);
                version.EnvironmentPrefix = Environment.Prefix;
            }

            return version;
        }

        /// <summary>
        /// Deserializes the first child of the element as an EditableList&lt;string&gt;. A missing
        /// element gives an empty list, and so does an element without children, because
        /// DeserializeXElementToObject creates a fresh instance for null input.
        /// </summary>
        private EditableList<string> ReadEditableListFromXml(XElement editableListElement)
        {
            if (editableListElement != null)
            {
                var result = (EditableList<string>)DeserializeXElementToObject(editableListElement.Elements().FirstOrDefault(), typeof(EditableList<string>));
                if (result != null)
                {
                    return result;
                }
            }

            return new EditableList<string>();
        }

        /// <summary>
        /// Same as ReadEditableListFromXml, for a list of Target items.
        /// </summary>
        private EditableList<Target> ReadTargetEditableListFromXml(XElement editableListElement)
        {
            if (editableListElement != null)
            {
                var result = (EditableList<Target>)DeserializeXElementToObject(editableListElement.Elements().FirstOrDefault(), typeof(EditableList<Target>));
                if (result != null)
                {
                    return result;
                }
            }

            return new EditableList<Target>();
        }

        /// <summary>
        /// Reads a Folder from the element's first child. A missing element or a null result gives
        /// an empty Folder, so MediaPath is not null.
        /// </summary>
        private Folder ReadFolderTypeValueFromXml(XElement folderElement)
        {
            if (folderElement == null)
            {
                return new Folder();
            }

            var result = (Folder)this.DeserializeXElementToObject(folderElement.Elements().FirstOrDefault(), typeof(Folder));
            return result ?? new Folder();
        }

        /// <summary>
        /// Rebuilds Environment.PackageCategories and links each category to its parent among those
        /// loaded. A missing or empty ParentId means top level, and a parent id naming no loaded
        /// category leaves Parent null.
        /// </summary>
        public void ReadPackageCategories()
        {
            if (Environment == null)
            {
                return;
            }

            var packageCategories = new List<PackageCategory>();

            var directory = $@"{AMFileShare}\{Environment.Id}\config\packagecategories";
            if (Directory.Exists(directory))
            {
                var elementDirectories = GetElementXmlFiles(directory);
                foreach (var packageCategoryFilePath in elementDirectories)
                {
                    try
                    {
                        var packageCategory = XDocument.Load(packageCategoryFilePath).Elements("PackageCategory")
                            .Select(item => new
                            {
                                item,
                                parentIdElement = item.Element("ParentId")
                            })
                            .Select(a => new PackageCategory
                            {
                                Id = new Guid(a.item.Element("Id").Value),
                                Name = a.item.Element("Name").Value,
                                ParentId = a.parentIdElement != null && !string.IsNullOrEmpty(a.parentIdElement.Value) ? new Guid(a.parentIdElement.Value) : Guid.Empty
                            }).FirstOrDefault();

                        packageCategories.Add(packageCategory);
                    }
                    catch (Exception e)
                    {
                        var corruptedFile = new CorruptedXml()
                        {
                            Path = packageCategoryFilePath,
                            Exception = e
                        };
                        this.CorruptedXmlFiles.Add(corruptedFile);
                    }
                }

                foreach (var pc in packageCategories)
                {
                    if (pc.ParentId != Guid.Empty)
                    {
                        pc.Parent = packageCategories.FirstOrDefault(c => c.Id == pc.ParentId);
                    }
                }
            }

            Environment.PackageCategories = packageCategories;
        }

        /// <summary>
        /// Rebuilds Environment.Plugins from one Plugin.xml per subdirectory, with Path set to that
        /// directory. ConfigurationCategories must already be loaded, and PrivateVariables starts
        /// empty until ReadPrivateVariables runs.
        /// </summary>
        public void ReadPlugins()
        {
            if (Environment == null)
            {
                return;
            }

            var plugins = new List<Plugin>();

            var directory = $@"{AMFileShare}\{Environment.Id}\config\plugins";
            if (!Directory.Exists(directory))
            {
                Environment.Plugins = plugins;
                return;
            }

            var pluginElementDirectories = GetElementDirectories(directory);
            foreach (var pluginElementDirectory in pluginElementDirectories)
            {
                string filePath = Path.Combine(pluginElementDirectory, "Plugin.xml");
                try
                {
                    // Action set defaults: enabled when Enabled is missing, order 0, PluginId
                    // Guid.Empty when missing, ParentId Guid.Empty when missing or empty, and an
                    // empty FilterExpression.
                    var plugin = XDocument.Load(filePath).Elements("Plugin")
                        .Select(p => new
                        {
                            p,
                            actionSetsElement = p.Element("ActionSets")
                        })
                        .Select(a => new Plugin
                        {
                            Id = new Guid(a.p.Element("Id").Value),
                            Name = a.p.Element("Name").Value,
                            Path = pluginElementDirectory,
                            Metadata = GetMetadataFromXElement(a.p.Element("Metadata")),
                            PrivateVariables = new List<Variable>(),
                            ActionSets = a.actionSetsElement != null ? a.actionSetsElement.Elements("ActionSet")
                                .Select(f => new
                                {
                                    f,
                                    pluginIdElement = f.Element("PluginId")
                                })
                                .Select(p => new
                                {
                                    p,
                                    filterExpressionElement = p.f.Element("FilterExpression")
                                })
                                .Select(
                                    s =>
                                        new ActionSet
                                        {
                                            Id = new Guid(s.p.f.Element("Id").Value),
                                            Name = s.p.f.Element("Name").Value,
                                            ConfigurationCategory =
                                                s.p.f.Element("ConfigurationCategoryId") == null ? null : (string.IsNullOrEmpty(s.p.f.Element("ConfigurationCategoryId").Value) ? null :
                                                    Environment.ConfigurationCategories.FirstOrDefault(
                                                        c =>
                                                            c.Id ==
                                                            new Guid(s.p.f.Element("ConfigurationCategoryId").Value))),
                                            PluginId =
                                                s.p.pluginIdElement != null
                                                    ? new Guid(s.p.pluginIdElement.Value)
                                                    : Guid.Empty,
                                            ParentId = s.p.f.Element("ParentId") == null ? Guid.Empty : (string.IsNullOrEmpty(s.p.f.Element("ParentId").Value) ? Guid.Empty : new Guid(s.p.f.Element("ParentId").Value)),
                                            Enabled = s.p.f.Element("Enabled") == null || bool.Parse(s.p.f.Element("Enabled").Value),
                                            OrderNumber = s.p.f.Element("OrderNumber") == null ? 0 : int.Parse(s.p.f.Element("OrderNumber").Value),
                                            FilterExpression = s.filterExpressionElement != null ? s.filterExpressionElement.Value : string.Empty
                                        })
                                .ToList() : new List<ActionSet>()
                        }).FirstOrDefault();

                    plugins.Add(plugin);
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Path = filePath,
                        Exception = e
                    };
                    CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            Environment.Plugins = plugins;
        }

        /// <summary>
        /// Rebuilds Environment.UserTargetedLayers. Id, Name, AutoAddPrefix and SecurityGroup are
        /// required, and AutoAddPrefix must parse as a bool. Packages are resolved against
        /// Environment.Packages.
        /// </summary>
        public void ReadUserTargetedLayers()
        {
            if (Environment == null)
            {
                return;
            }

            var userTargetedLayers = new List<UserTargetedLayer>();

            var directory = $@"{AMFileShare}\{Environment.Id.ToString()}\config\usertargetedlayers";

            if (!Directory.Exists(directory))
            {
                Environment.UserTargetedLayers = userTargetedLayers;
                return;
            }

            var elementDirectories = GetElementXmlFiles(directory);
            foreach (var file in elementDirectories)
            {
                try
                {
                    var userTargetedLayer =
                        XDocument.Load(file).Descendants("UserTargetedLayer")
                            .Select(item => new
                            {
                                item,
                                packagesElement = item.Element("Packages")
                            })
                            .Select(a => new UserTargetedLayer()
                            {
                                Id = new Guid(a.item.Element("Id").Value),
                                Name = a.item.Element("Name").Value,
                                Metadata = GetMetadataFromXElement(a.item.Element("Metadata")),
                                AutoAddPrefix = bool.Parse(a.item.Element("AutoAddPrefix").Value),
                                SecurityGroup = a.item.Element("SecurityGroup").Value,
                                Packages = a.packagesElement != null ? GetUtlPackagesFromXelement(a.packagesElement) : new List<Package>()
                            })
                            .FirstOrDefault();

                    if (userTargetedLayer != null)
                    {
                        userTargetedLayers.Add(userTargetedLayer);
                    }
                }
                catch (Exception e)
                {
                    var corruptedFile = new CorruptedXml()
                    {
                        Exception = e,
                        Path = file
                    };
                    CorruptedXmlFiles.Add(corruptedFile);
                }
            }

            Environment.UserTargetedLayers = userTargetedLayers;
        }

        /// <summary>
        /// Keeps the first Package entry for each PackageId text, then resolves the ids against
        /// Environment.Packages. Ids matching no loaded package are dropped here, unlike in
        /// ReadLayers, where they stay as null entries.
        /// </summary>
        private List<Package> GetUtlPackagesFromXelement(XContainer element)
        {
            return element.Elements("Package").DistinctBy(p => p.Element("PackageId").Value)
                .Select(packElement => Environment.Packages.FirstOrDefault(p => p.Id == Guid.Parse(packElement.Element("PackageId").Value))).Where(pack => pack != null).ToList();
        }

        /// <summary>
        /// Builds Environment.Variables from each plugin's GlobalVariables.xml and then each
        /// package's, so plugin variables come first in the list. The override readers look up this
        /// list, so it must be filled before packages, collections and computers are read.
        /// </summary>
        public void ReadGlobalVariables()
        {
            if (Environment == null)
            {
                return;
            }

            var globalVariables = new List<Variable>();
            var allElementDirectories = new List<string>();
            string pluginElementsDirectory = $@"{AMFileShare}\{Environment.Id}\config\plugins";
            if (Directory.Exists(pluginElementsDirectory))
            {
                allElementDirectories.AddRange(this.GetElementDirectories(pluginElementsDirectory));
                foreach (var pluginDir in allElementDirectories)
                {
                    var pluginVariables = this.ReadComponentVariables(pluginDir, ComponentType.Plugin, VariableScope.Global);
                    globalVariables.AddRange(pluginVariables);
                }

                // The directory list is reused for packages, so it is cleared once the plugins are
                // done.
                allElementDirectories.Clear();
            }

            string packageElementDirectory = $@"{AMFileShare}\{Environment.Id}\config\packages";
            if (Directory.Exists(packageElementDirectory))
            {
                allElementDirectories.AddRange(this.GetElementDirectories(packageElementDirectory));
                foreach (var packageDir in allElementDirectories)
                {
                    var packageVariables = this.ReadComponentVariables(packageDir, ComponentType.Package, VariableScope.Global);
                    globalVariables.AddRange(packageVariables);
                }
            }

            Environment.Variables = globalVariables;
        }

        /// <summary>
        /// Loads PrivateVariables.xml for one package or plugin, replacing the empty list set when
        /// components were read. An unknown id, or no environment, is a no-op.
        /// </summary>
        public void ReadPrivateVariables(Guid componentId)
        {
            if (Environment == null)
            {
                return;
            }

            Component component = Environment.GetComponent(componentId);

            if (component == null)
            {
                return;
            }

            // Only the last segment of component.Path matters, because GetVariableXmlPath rebuilds
            // the full path from AMFileShare and the environment id.
            var privateVars = this.ReadComponentVariables(component.Path, component.ComponentType, VariableScope.Local);
            component.PrivateVariables = privateVars;
        }

        /// <summary>
        /// Parses the variables file of the given scope for one component, skipping entries without
        /// Id or ParentId. Override rules are read only for global scope. A parse error records the
        /// variables file and returns an empty list. An error while attaching filters records the
        /// component's VariableFilters.xml but still returns the parsed variables.
        /// </summary>
        protected List<Variable> ReadComponentVariables(string componentDirectory, ComponentType componentType, VariableScope variableScope)
        {
            string filePath = this.GetVariableXmlPath(componentDirectory, componentType, variableScope);
            if (!File.Exists(filePath))
            {
                return new List<Variable>();
            }

            try
            {
                var doc = XDocument.Load(filePath);
                if (doc.Root != null)
                {
                    // Seven Selects nest as in ReadPackages. In the Where clause, four hops reach
                    // idElement and three reach parentIdElement, and seven hops in the projection
                    // reach the Variable element itself.
                    var variables = doc.Root.Elements("Variable")
                                        .Select(item => new
                                        {
                                            item,
                                            nameElement = item.Element("Name")
                                        })
                                        .Select(a => new
                                        {
                                            a,
                                            friendlyNameElement = a.item.Element("FriendlyName")
                                        })
                                        .Select(a => new
                                        {
                                            a,
                                            descriptionElement = a.a.item.Element("Description")
                                        })
                                        .Select(a => new
                                        {
                                            a,
                                            idElement = a.a.a.item.Element("Id")
                                        })
                                        .Select(a => new
                                        {
                                            a,
                                            parentIdElement = a.a.a.a.item.Element("ParentId")
                                        })
                                        .Select(a => new
                                        {
                                            a,
                                            variableDisplayGroupElement = a.a.a.a.a.item.Element("VariableDisplayGroup")
                                        })
                                        .Select(a => new
                                        {
                                            a,
                                            displayOrderNumber = a.a.a.a.a.a.item.Element("DisplayOrderNumber")
                                        })
                                        .Where(a => a.a.a.a.idElement != null && a.a.a.parentIdElement != null)
                                        .Select(a =>
                                        {
                                            // DisplayOrderNumber takes the absolute value, so "-3"
                                            // becomes 3; non-numeric text throws and the whole
                                            // file is recorded as corrupted. Text fields default
                                            // to empty, and the value is read with the type named
                                            // by the Type element.
                                            var v = new Variable(new Guid(a.a.a.parentIdElement.Value))
                                            {
                                                Id = new Guid(a.a.a.a.idElement.Value),
                                                ConfigurationCategory = a.a.a.a.a.a.a.item.Element("ConfigurationCategoryId") == null ? null :
                                                    (string.IsNullOrEmpty(a.a.a.a.a.a.a.item.Element("ConfigurationCategoryId").Value) ? null :
                                                        Environment.ConfigurationCategories.FirstOrDefault(
                                                            c =>
                                                                c.Id ==
                                                                new Guid(a.a.a.a.a.a.a.item.Element("ConfigurationCategoryId").Value))),
                                                Name = a.a.a.a.a.a.a.item.Element("Name") != null ? a.a.a.a.a.a.a.item.Element("Name").Value : "",
                                                FriendlyName = a.a.a.a.a.a.a.item.Element("FriendlyName") != null ? a.a.a.a.a.a.a.item.Element("FriendlyName").Value : "",
                                                Description = a.a.a.a.a.descriptionElement != null ? a.a.a.a.a.descriptionElement.Value : "",
                                                VariableDisplayGroup = a.a.variableDisplayGroupElement != null ? a.a.variableDisplayGroupElement.Value : "",
                                                DisplayOrderNumber =
                                                    a.displayOrderNumber != null ? Math.Abs(Convert.ToInt32(a.displayOrderNumber.Value)) : 0,
                                                Type =TypeResolver.GetType(a.a.a.a.a.a.a.item.Element("Type").Value),
                                                VariableValue = this.GetVariableValue(a.a.a.a.a.a.a.item.Element("Value"), TypeResolver.GetType(a.a.a.a.a.a.a.item.Element("Type").Value)),
                                                VariableScope = variableScope,
                                                OverrideRules = variableScope == VariableScope.Global ? this.GetVariableOverrideRules(a.a.a.a.a.a.a.item.Element("OverrideRules")) : null
                                            };
                                            return v;
                                        }).ToList();

                    try
                    {
                        // For package variables, imported file and folder values get their package
                        // id from the variable's ParentId before filters are attached.
                        foreach (var variable in variables)
                        {
                            if (componentType == ComponentType.Package)
                            {
                                if (variable.Type == typeof(ImportedFile))
                                {
                                    ((ImportedFile)variable.Value).PackageGuid = variable.ParentId;
                                }

                                if (variable.Type == typeof(ImportedFolder))
                                {
                                    ((ImportedFolder)variable.Value).PackageGuid = variable.ParentId;
                                }
                            }

                            // Filters come from the component's VariableFilters.xml, which is read
                            // again for every variable.
                            variable.VariableFilters =
                                this.ReadVariableFilters(variable, componentDirectory, componentType);
                        }
                    }
                    catch (Exception e)
                    {
                        var corruptedFile = new CorruptedXml()
                        {
                            Path =
                                $@"{AMFileShare}\{Environment.Id}\config\{(componentType == ComponentType.Package ? $@"packages\{Path.GetFileName(componentDirectory)}\VariableFilters.xml" : $@"plugins\{Path.GetFileName(componentDirectory)}\VariableFilters.xml")}",
                            Exception = e
                        };
                        this.CorruptedXmlFiles.Add(corruptedFile);
                    }

                    return variables;
                }
            }
            catch (Exception e)
            {
                var corruptedFile = new CorruptedXml()
                {
                    Exception = e,
                    Path = filePath
                };
                CorruptedXmlFiles.Add(corruptedFile);
            }

            // Reached after a load or parse error has been recorded.
            return new List<Variable>();
        }

        /// <summary>
        /// Values whose type is in the data Types namespace are stored as a child element and
        /// deserialized. Any other type is the element's text passed through Convert.ChangeType, so
        /// "42" with Int32 gives 42 and "true" with Boolean gives true.
        /// </summary>
        protected object GetVariableValueObject(XElement valElement, Type type)
        {
            if (type.ToString().StartsWith("BraviDor.Data.Types."))
            {
                return this.DeserializeXElementToObject(valElement.Elements().FirstOrDefault(), type);
            }

            return Convert.ChangeType(valElement.Value, type);
        }

        /// <summary>
        /// Wraps the converted value. A missing element gives a VariableValue whose Value is null.
        /// An element containing LinkedVariable or ComplexLinkedVariable is returned before any
        /// value is assigned.
        /// </summary>
        protected VariableValue GetVariableValue(XElement valElement, Type type)
        {
            var variableValue = new VariableValue();

            if (valElement == null)
            {
                variableValue.Value = null;
                return variableValue;
            }

            if (valElement != null && (valElement.Element("LinkedVariable") != null || valElement.Element("ComplexLinkedVariable") != null))
            {
                return variableValue;
            }

            variableValue.Value = this.GetVariableValueObject(valElement, type);
            return variableValue;
        }

        /// <summary>
        /// Reads overrides whose variable exists in Environment.Variables, matched on both Id and
        /// ParentId. Name, type, category and display data are copied from that global variable,
        /// and the override value is read with its type. Entries whose variable is gone are left to
        /// ReadObsoleteOverriddenVariables.
        /// </summary>
        protected List<OverriddenVariable> ReadOverriddenVariables(XElement overriddenVariablesElement, Scope scope, Guid scopeElementId)
        {
            List<OverriddenVariable> overriddenVariables;
            if (overriddenVariablesElement == null)
            {
                overriddenVariables = new List<OverriddenVariable>();
            }
            else
            {
                // The let clause looks up the global variable once per entry, and the where clause
                // keeps only entries that found one.
                overriddenVariables = (from cv in overriddenVariablesElement.Elements("Variable")
                                       let variable =
                                           this.Environment.Variables.FirstOrDefault(
                                               v =>
                                                   v.Id == new Guid(cv.Element("Id").Value) &&
                                                   v.ParentId == new Guid(cv.Element("ParentId").Value))
                                       where variable != null
                                       select new OverriddenVariable()
                                       {
                                           // Each VariableFilter needs Id, VariableId, ParentId,
                                           // FilterExpression and an integer Priority. Its value
                                           // is read with the type of the matching global
                                           // variable, or as string when none matches.
                                           Id = new Guid(cv.Element("Id").Value),
                                           ParentId = new Guid(cv.Element("ParentId").Value),
                                           Name = variable.Name,
                                           FriendlyName = variable.FriendlyName,
                                           Description = variable.Description,
                                           VariableDisplayGroup = variable.VariableDisplayGroup,
                                           Type = variable.Type,
                                           ConfigurationCategory = variable.ConfigurationCategory,
                                           VariableValue = this.GetVariableValue(cv.Element("Value"), variable.Type),
                                           Scope = scope,
                                           DisplayOrderNumber = variable.DisplayOrderNumber,
                                           ScopeElementId = scopeElementId,
                                           VariableFilters = cv.Element("VariableFilters") == null ? new List<VariableFilter>() : cv.Element("VariableFilters").Elements("VariableFilter").Select(
                                           vf =>
                                               new VariableFilter
                                               {
                                                   Id = new Guid(vf.Element("Id").Value),
                                                   Variable = Environment.Variables.FirstOrDefault(v => new Guid(vf.Element("VariableId").Value) == v.Id && new Guid(vf.Element("ParentId").Value) == v.ParentId),
                                                   FilterExpression = vf.Element("FilterExpression").Value,
                                                   VariableValue =
                                                       GetVariableValue(vf.Element("Value"),
                                                           Environment.Variables.FirstOrDefault(v => new Guid(vf.Element("VariableId").Value) == v.Id && new Guid(vf.Element("ParentId").Value) == v.ParentId)?.Type ?? typeof(string)),
                                                   Priority =
                                                       int.Parse(vf.Element("Priority").Value)
                                               }).ToList()
                                       }).ToList();

                // The Variable set inside the query is replaced here, so each filter points at the
                // override that owns it rather than at the global variable.
                foreach (var overriddenVariable in overriddenVariables)
                {
                    overriddenVariable.VariableFilters.ForEach(vf => vf.Variable = overriddenVariable);
                }
            }

            return overriddenVariables;
        }

        /// <summary>
        /// Counterpart of ReadOverriddenVariables for entries whose Id and ParentId match no
        /// variable in Environment.Variables. Only ids, scope and filters are kept, because there
        /// is no variable to copy name or type from.
        /// </summary>
        protected List<OverriddenVariable> ReadObsoleteOverriddenVariables(XElement overriddenVariablesElement, Scope scope, Guid scopeElementId)
        {
            List<OverriddenVariable> overriddenVariables;
            if (overriddenVariablesElement == null)
            {
                overriddenVariables = new List<OverriddenVariable>();
            }
            else
            {
                overriddenVariables = (from cv in overriddenVariablesElement.Elements("Variable")
                                       let variable =
                                           this.Environment.Variables.FirstOrDefault(
                                               v =>
                                                   v.Id == new Guid(cv.Element("Id").Value) &&
                                                   v.ParentId == new Guid(cv.Element("ParentId").Value))
                                       where variable == null
                                       select new OverriddenVariable()
                                       {
                                           // When a filter's variable is not found, its value is
                                           // read as string.
                                           Id = new Guid(cv.Element("Id").Value),
                                           ParentId = new Guid(cv.Element("ParentId").Value),
                                           Scope = scope,
                                           ScopeElementId = scopeElementId,
                                           VariableFilters = cv.Element("VariableFilters") == null ? new List<VariableFilter>() : cv.Element("VariableFilters").Elements("VariableFilter").Select(
                                           vf =>
                                               new VariableFilter
                                               {
                                                   Id = new Guid(vf.Element("Id").Value),
                                                   Variable = Environment.Variables.FirstOrDefault(v => new Guid(vf.Element("VariableId").Value) == v.Id && new Guid(vf.Element("ParentId").Value) == v.ParentId),
                                                   FilterExpression = vf.Element("FilterExpression").Value,
                                                   VariableValue =
                                                       GetVariableValue(vf.Element("Value"),
                                                           Environment.Variables.FirstOrDefault(v => new Guid(vf.Element("VariableId").Value) == v.Id && new Guid(vf.Element("ParentId").Value) == v.ParentId)?.Type ?? typeof(string)),
                                                   Priority =
                                                       int.Parse(vf.Element("Priority").Value)
                                               }).ToList()
                                       }).ToList();

                foreach (var overriddenVariable in overriddenVariables)
                {
                    overriddenVariable.VariableFilters.ForEach(vf => vf.Variable = overriddenVariable);
                }
            }

            return overriddenVariables;
        }

        /// <summary>
        /// Each ScopeId holds the integer of a Scope member, so "2" casts to the member numbered 2.
        /// A missing or empty OverrideRules element gives an empty list.
        /// </summary>
        protected List<Scope> GetVariableOverrideRules(XElement overrideRulesElement)
        {
            var scopeIds = new List<Scope>();
            if (overrideRulesElement != null)
            {
                foreach (var scope in overrideRulesElement.Elements("ScopeId"))
                {
                    scopeIds.Add((Scope)int.Parse(scope.Value));
                }
            }

            return scopeIds;
        }


        /// <summary>
        /// For each variable whose value is a Folder or File, finds its package and, if that
        /// package has a MediaRevision, rewrites the path in place. With replaceRelativePaths, a
        /// relative path is made absolute under the revision directory; without it, the revision
        /// directory prefix is cut off. The same list is returned.
        /// </summary>
        protected IEnumerable<IVariable> ResolveFileFolderVariablePaths(List<IVariable> variables, bool replaceRelativePaths, Package package = null)
        {
            foreach (var var in variables.Where(v => v.Value is Folder || v.Value is Types.File))
            {
                // When no package is passed in, ParentId is matched against Environment.Packages,
                // so packages must already be loaded.
                var p = package ?? Environment.Packages.FirstOrDefault(p1 => p1.Id.Equals(var.ParentId));

                // Variables with no matching package, or whose package has no MediaRevision, keep
                // their paths unchanged.
                if (p != null && p.MediaRevision != null)
                {
                    var folderPath = var.Value as Folder;
                    if (folderPath != null)
                    {
                        if (replaceRelativePaths)
                        {
                            this.ReplaceRelativePathsForFolder(folderPath, p.MediaRevision);
                        }
                        else
                        {
                            var entryPath = this.GetPackageMediaRevisionPath(p.MediaRevision);
                            // The comparison ignores case, and removal counts the revision path's
                            // length from the start. With revision directory R, the path
                            // R\bin\setup.exe becomes bin\setup.exe once the leading backslash is
                            // trimmed.
                            if (!string.IsNullOrEmpty(folderPath.Path) && folderPath.Path.ToLower().Contains(entryPath.ToLower()))
                            {
                                folderPath.Path = folderPath.Path.Remove(0, entryPath.Count()).TrimStart('\\');
                            }
                        }
                    }

                    var filePath = var.Value as Types.File;
                    if (filePath != null)
                    {
                        if (replaceRelativePaths)
                        {
                            this.ReplaceRelativePathsForFile(filePath, p.MediaRevision);
                        }
                        else
                        {
                            var entryPath = this.GetPackageMediaRevisionPath(p.MediaRevision);
                            if (!string.IsNullOrEmpty(filePath.Path) && filePath.Path.ToLower().Contains(entryPath.ToLower()))
                            {
                                filePath.Path = filePath.Path.Remove(0, entryPath.Count()).TrimStart('\\');
                            }
                        }
                    }
                }
            }

            return variables;
        }

        /// <summary>
        /// Only non-empty paths that stay relative after expanding environment variables, and do
        /// not start with an unresolved %name%, are combined with the revision directory. The share
        /// root inside the result is then replaced by the expanded %am_files% value, or by that
        /// literal text when the variable is undefined. ArgumentException from invalid characters
        /// leaves the path as it was.
        /// </summary>
        private void ReplaceRelativePathsForFolder(Folder folderPath, MediaRevision packageMediaRevision)
        {
            try
            {
                if (!string.IsNullOrEmpty(folderPath.Path) && !Path.IsPathRooted((System.Environment.ExpandEnvironmentVariables(folderPath.Path))) && !System.Environment.ExpandEnvironmentVariables(folderPath.Path).StartsWith("%"))
                {
                    folderPath.Path = Path.Combine(this.GetPackageMediaRevisionPath(packageMediaRevision), folderPath.Path);
                    folderPath.Path = folderPath.Path.Replace(this.AMFileShare, System.Environment.ExpandEnvironmentVariables("%am_files%"));
                }
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// Same rules as ReplaceRelativePathsForFolder, applied to a File value.
        /// </summary>
        private void ReplaceRelativePathsForFile(Types.File filePath, MediaRevision packageMediaRevision)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath.Path) && !Path.IsPathRooted((System.Environment.ExpandEnvironmentVariables(filePath.Path))) && !System.Environment.ExpandEnvironmentVariables(filePath.Path).StartsWith("%"))
                {
                    filePath.Path = Path.Combine(this.GetPackageMediaRevisionPath(packageMediaRevision), filePath.Path);
                    filePath.Path = filePath.Path.Replace(this.AMFileShare, System.Environment.ExpandEnvironmentVariables("%am_files%"));
                }
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// Maps a component directory to its variables file using the directory's last segment; a
        /// plugin folder &lt;id&gt; with Global scope gives
        /// config\plugins\&lt;id&gt;\GlobalVariables.xml. Any other type and scope pair gives an
        /// empty string, which File.Exists rejects, so the caller returns no variables.
        /// </summary>
        protected string GetVariableXmlPath(string componentDirectory, ComponentType componentType, VariableScope variableScope)
        {
            string filePath = "";
            var componentDirectoryInfo = new FileInfo(componentDirectory);

            if (componentType == ComponentType.Package)
            {
                if (variableScope == VariableScope.Local)
                {
                    filePath = $@"{AMFileShare}\{Environment.Id}\config\packages\{componentDirectoryInfo.Name}\PrivateVariables.xml";
                }
                else if (variableScope == VariableScope.Global)
                {
                    filePath = $@"{AMFileShare}\{Environment.Id}\config\packages\{componentDirectoryInfo.Name}\GlobalVariables.xml";
                }
            }
            else if (componentType == ComponentType.Plugin)
            {
                if (variableScope == VariableScope.Local)
                {
                    filePath = $@"{AMFileShare}\{Environment.Id}\config\plugins\{componentDirectoryInfo.Name}\PrivateVariables.xml";
                }
                else if (variableScope == VariableScope.Global)
                {
                    filePath = $@"{AMFileShare}\{Environment.Id}\config\plugins\{componentDirectoryInfo.Name}\GlobalVariables.xml";
                }
            }

            return filePath;
        }

        /// <summary>
        /// Builds the VariableFilters.xml path from the component directory's last segment and
        /// reads the filters for one variable from it.
        /// </summary>
        protected List<VariableFilter> ReadVariableFilters(Variable variable, string variableFiltersDirectory, ComponentType componentType)
        {
            var variableFileInfo = new FileInfo(variableFiltersDirectory);
            string filePath = (componentType == ComponentType.Package ? $@"{AMFileShare}\{Environment.Id}\config\packages\{variableFileInfo.Name}\VariableFilters.xml" :
                              $@"{AMFileShare}\{Environment.Id}\config\plugins\{variableFileInfo.Name}\VariableFilters.xml");
            return this.ReadVariableFilters(variable, filePath);
        }

        /// <summary>
        /// Returns the filters in the file that target this variable: VariableId must match, and
        /// ParentId must match too when the filter has one. A filter without ParentId matches any
        /// variable with that Id. A missing file gives an empty list, while load and parse errors
        /// propagate to the caller. Values use the variable's type, and Priority must be an
        /// integer.
        /// </summary>
        protected List<VariableFilter> ReadVariableFilters(IVariable variable, string variableFiltersXmlPath)
        {
            if (!File.Exists(variableFiltersXmlPath))
            {
                return new List<VariableFilter>();
            }

            return XDocument.Load(variableFiltersXmlPath).Root.Elements("VariableFilter")
                .Select(item => new
                {
                    item,
                    parentIdElement = item.Element("ParentId")
                })
                .Where(
                    a =>
                        (a.parentIdElement != null && new Guid(a.item.Element("VariableId").Value) == variable.Id &&
                         new Guid(a.parentIdElement.Value) == variable.ParentId) ||
                        (a.parentIdElement == null && new Guid(a.item.Element("VariableId").Value) == variable.Id))
                .Select(a => new VariableFilter()
                {
                    Id = new Guid(a.item.Element("Id").Value),
                    Variable = variable,
                    FilterExpression = a.item.Element("FilterExpression").Value,
                    VariableValue = this.GetVariableValue(a.item.Element("Value"), variable.Type),
                    Priority = int.Parse(a.item.Element("Priority").Value)
                }).ToList();
        }
    }
}
