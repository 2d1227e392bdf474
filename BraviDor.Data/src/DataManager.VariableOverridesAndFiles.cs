/*
 * Validates variable overrides and variable filters, persists the filters to a per-component
 * VariableFilters.xml under the file share, and repairs the naming of imported files in the
 * environment's config\files folder. The filter methods keep two copies in step: the XML on disk
 * and each variable's in-memory VariableFilters list, and filters on overridden variables live
 * only in memory. CheckFilesStructure first zips the affected files as a backup, then lets
 * MoveFilesForPackage move the files that packages reference into each package's Files folder. It
 * then renames the files still left in place and finally deletes the backup zip.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using BraviDor.Data.Exceptions;
using Ionic.Zip;

using EnvironmentUser = BraviDor.Data.EnvironmentUser;

namespace BraviDor.Data
{
    /// <summary>
    /// Defines all AM-related CRUD operations
    /// </summary>
    public partial class DataManager : DataReader
    {
        #region Variable Overrides

        /// <summary>
        /// The method validates if the variable can be overridden on the specified scope
        /// </summary>
        /// <param name="overriddenVariable">The overridden variable.</param>
        /// <param name="scope">The scope of the variable, e.g. if scopeElementId corrensponds to the element of Package type, the scope must be "Package"</param>
        /// <param name="scopeElementId">The override element ID</param>
        public void ValidateVariableOverride(OverriddenVariable overriddenVariable, Scope scope, Guid scopeElementId)
        {
            // The scope element is resolved before the variable is checked, so a bad scope ID is
            // reported even when overriddenVariable is null.
            if (scopeElementId == Guid.Empty)
                throw new NoNullOrEmptyValueAllowed("Scope element ID is not specified.");

            IAMObject element;
            // Only Package, Computer and Collection scopes can be resolved; any other scope value
            // is rejected.
            switch (scope)
            {
                case Scope.Package:
                    element = Environment.Packages.FirstOrDefault(p => p.Id == scopeElementId);
                    break;

                case Scope.Computer:
                    element = Environment.Computers.FirstOrDefault(c => c.Id == scopeElementId);
                    break;

                case Scope.Collection:
                    element = Environment.Collections.FirstOrDefault(c => c.Id == scopeElementId);
                    break;

                default:
                    throw new Exception(string.Format("Variable overrides on the {0} type elements are not supported.", scope));
            }
            if (element == null)
                throw new Exception(string.Format("The {0} object with ID \"{1}\" not found", scope, scopeElementId));

            if (overriddenVariable == null)
                throw new NoNullAllowedException("Overridden variable cannot be null.");
            if (overriddenVariable.Id == Guid.Empty || overriddenVariable.ParentId == Guid.Empty)
                throw new NoNullOrEmptyValueAllowed("Overridden variable's ID and/or Parent ID is not specified.");

            // The override is looked up against the global variable with the same ID and parent,
            // which must exist, be global and list this scope in its OverrideRules.
            var variable = Environment.GetGlobalVariable(overriddenVariable.Id, overriddenVariable.ParentId);
            if (variable == null)
                throw new Exception("Cannot find the parent of the overridden variable.");
            if (variable.IsGlobal == false)
                throw new Exception("The parent variable is private and cannot be overridden.");
            if (variable.OverrideRules.Contains(scope) == false)
                throw new Exception("Variable cannot be overridden on the specified scope.");

            // The runtime type must equal Type exactly, so a boxed Int32 value 5 with Type Int64
            // is rejected even though it would convert.
            if ((overriddenVariable.Value != null) && (overriddenVariable.Value.GetType() != overriddenVariable.Type))
            {
                throw new Exception(string.Format("The specified overridden variable type \"{0}\" does not match the original value type \"{1}\".",
                                            overriddenVariable.Type.FullName,
                                            overriddenVariable.Value.GetType().FullName));
            }

            // For a null value, Convert.ChangeType(null, Type) throws for value types, so null is
            // accepted only when Type can hold null.
            if (overriddenVariable.Value == null)
            {
                try
                {
                    Convert.ChangeType(overriddenVariable.Value, overriddenVariable.Type);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Cannot convert overridden variable value to the type {0}: {1}",
                                                overriddenVariable.Type.FullName, System.Environment.NewLine + e.Message));
                }
            }
        }

        #endregion

        #region Entities Globality Overriding

        public void ChangeVariableGlobality(Guid variableId, Guid parentId, bool isGlobal)
        {
            // The variable is fetched before DeleteVariable so its filters and data survive the
            // delete and re-add.
            CheckLicense();
            var variable = Environment.GetVariable(variableId, parentId);
            DeleteVariable(variableId, parentId);

            variable.ChangeGlobality(isGlobal);
            AddVariable(variable);
            // The old filter list is kept and the property cleared so that each AddVariableFilter
            // call, which appends to the variable's list, rebuilds it without duplicates.
            var filterList = variable.VariableFilters;
            variable.VariableFilters = new List<VariableFilter>();
            foreach (VariableFilter variableFilter in filterList)
            {
                AddVariableFilter(parentId, variableFilter);
            }
            
        }

        public void AddVariableFilter(Guid componentId, VariableFilter variableFilter)
        {
            CheckLicense();
            // Filters on overridden variables skip validation and the XML file and are only added
            // to the in-memory list.
            if (!(variableFilter.Variable is OverriddenVariable))
            {
                var component = Environment.GetComponent(componentId);
                if (component == null)
                    throw new NoNullAllowedException(NullFilterOrComponentExceptionMessage);
                ValidateVariableFilter(variableFilter);

                // Packages keep their filters under config\packages\<componentId> and every other
                // component type under config\plugins\<componentId>.
                var filePath = string.Format(component.ComponentType == ComponentType.Package ? @"{0}\{1}\config\packages\{2}\VariableFilters.xml" : @"{0}\{1}\config\plugins\{2}\VariableFilters.xml",
                                      AMFileShare, Environment.Id, component.Id);
                var xDocument = GetNewOrExistingDocument(filePath, "VariableFilters");


                // The new filter is appended at the end of the root, after any filters already in
                // the file.
                if (xDocument.Root != null)
                    xDocument.Root.Add(GetVariableFilterAsXElement(variableFilter));
                xDocument.Save(filePath);
            }
            variableFilter.Variable.VariableFilters.Add(variableFilter);
        }

        public void EditVariableFilter(Guid componentId, VariableFilter variableFilter)
        {
            CheckLicense();
            var component = Environment.GetComponent(componentId);
            // Overridden-variable filters are not stored in XML, so there is nothing to edit; the
            // component is looked up first but not checked in that case.
            if (variableFilter.Variable is OverriddenVariable) return;
            if (component == null) throw new NoNullAllowedException(NullFilterOrComponentExceptionMessage);
            ValidateVariableFilter(variableFilter);

            var filePath = string.Format(component.ComponentType == ComponentType.Package ? @"{0}\{1}\config\packages\{2}\VariableFilters.xml" : @"{0}\{1}\config\plugins\{2}\VariableFilters.xml",
                                      AMFileShare, Environment.Id, component.Id);
            // XDocument.Load throws if the file does not exist, so editing assumes
            // AddVariableFilter already created it.
            var xDocument = XDocument.Load(filePath);
            var elementToEdit =
                xDocument.Root.Elements("VariableFilter")
                         .Where(item => new Guid(item.Element("Id").Value) == variableFilter.Id)
                         .FirstOrDefault();
            if (elementToEdit != null)
            {
                // Inserting the new element after the old one before removing it keeps the filter
                // at its original position in the file.
                elementToEdit.AddAfterSelf(GetVariableFilterAsXElement(variableFilter));
                elementToEdit.Remove();
            }
            // If no element has a matching Id, the file is saved unchanged.
            xDocument.Save(filePath);
        }

        public void DeleteVariableFilter(Guid componentId, VariableFilter variableFilter)
        {
            CheckLicense();
            if (!(variableFilter.Variable is OverriddenVariable))
            {
                var component = Environment.GetComponent(componentId);
                if (component == null) throw new NoNullAllowedException(NullFilterOrComponentExceptionMessage);
                var filePath = string.Format(component.ComponentType == ComponentType.Package ? @"{0}\{1}\config\packages\{2}\VariableFilters.xml" : @"{0}\{1}\config\plugins\{2}\VariableFilters.xml",
                                      AMFileShare, Environment.Id, component.Id);
                var xDocument = XDocument.Load(filePath);
                var elementToEdit =
                    xDocument.Root.Elements("VariableFilter")
                             .Where(item => new Guid(item.Element("Id").Value) == variableFilter.Id)
                             .FirstOrDefault();
                if (elementToEdit != null)
                {
                    elementToEdit.Remove();
                }
                xDocument.Save(filePath);
            }

            // The in-memory removal runs for both stored and overridden-variable filters.
            variableFilter.Variable.VariableFilters.Remove(variableFilter);

        }
        public void DeleteVariableFilters(Guid componentId, Variable variable)
        {
            CheckLicense();
            var component = Environment.GetComponent(componentId);
            
            if (variable == null || component == null) throw new NoNullAllowedException(NullFilterOrComponentExceptionMessage);
            var filePath = string.Format(component.ComponentType == ComponentType.Package ? @"{0}\{1}\config\packages\{2}\VariableFilters.xml" : @"{0}\{1}\config\plugins\{2}\VariableFilters.xml",
                                      AMFileShare, Environment.Id, component.Id);
            // A component with no filter file has nothing to delete, so the call does nothing.
            if (File.Exists(filePath))
            {
                var xDocument = XDocument.Load(filePath);
                // ToList collects the matches first so that removing elements does not disturb the
                // Elements enumeration; a filter matches only when both VariableId and ParentId
                // equal the variable's.
                var elementsToEdit =
                    xDocument.Root.Elements("VariableFilter")
                             .Where(item => new Guid(item.Element("VariableId").Value) == variable.Id && new Guid(item.Element("ParentId").Value) == variable.ParentId)
                             .ToList();
                foreach (var xElement in elementsToEdit)
                {
                    xElement.Remove();
                }
                xDocument.Save(filePath);
            }
            
        }
        public bool ValidateVariableFilterExpression(VariableFilter varFilter)
        {
            // Returns true only for a non-empty expression; unlike ValidateVariableFilter it
            // checks nothing else.
            return !string.IsNullOrEmpty(varFilter.FilterExpression);
        }
        public void ValidateVariableFilter(VariableFilter variableFilter)
        {
            if (variableFilter == null)
                throw new NoNullAllowedException("Variable Filter cannot be null");

            // The null checks on the filter and on Variable come before any use of Variable.Type,
            // which the later type checks need.
            if (string.IsNullOrEmpty(variableFilter.FilterExpression))
                throw new NoNullOrEmptyValueAllowed("Variable filter expression cannot be empty.");
            if (variableFilter.Variable == null)
                throw new NoNullOrEmptyValueAllowed("Variable filter doesn't belong to any variable.");
            // As in ValidateVariableOverride, the value's runtime type must equal the variable's
            // Type exactly.
            if (variableFilter.Value != null && variableFilter.Value.GetType() != variableFilter.Variable.Type)
            {
                throw new Exception(string.Format("The specified filtered variable value type \"{0}\" does not match the original value type \"{1}\".",
                                            variableFilter.Value.GetType().FullName, variableFilter.Variable.Type.FullName));
            }

            
            // A null value passes only if Convert.ChangeType accepts null for the variable's Type,
            // which it does not for value types.
            if (variableFilter.Value == null)
            {
                try
                {
                    Convert.ChangeType(variableFilter.Value, variableFilter.Variable.Type);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Cannot convert filtered variable value to the type {0}: {1}",
                                                variableFilter.Variable.Type.FullName, System.Environment.NewLine + e.Message));
                }
                
            }
        }

        private XElement GetVariableFilterAsXElement(VariableFilter variableFilter)
        {
            // The child element names written here are the ones EditVariableFilter and
            // DeleteVariableFilters read back: Id, VariableId and ParentId.
            return new XElement("VariableFilter",
                            new XElement("Id", variableFilter.Id),
                            new XElement("VariableId", variableFilter.Variable.Id),
                            new XElement("ParentId", variableFilter.Variable.ParentId),
                            new XElement("FilterExpression", variableFilter.FilterExpression),
                            GetVariableValueAsXElement(variableFilter.Value, variableFilter.Variable.Type),
                            new XElement("Priority", variableFilter.Priority)
                           );
        }
        #endregion

        public void CheckFilesStructure()
        {
            var backupfolder = String.Format(@"{0}\{1}\config\files", AMFileShare, Environment.Id);
            try
            {
                // A file is selected when its text after the last dot parses as a GUID, when its
                // text before the first dot parses as a GUID, or when it is a zip other than the
                // backup zip; Distinct removes paths matched by more than one test.
                var list =
                    Directory.GetFiles(backupfolder)
                        .Select(filePath => new {filePath,  fileName= Path.GetFileName(filePath)})
                        .Select(a => new {a, split = a.fileName.Split('.')[0]})
                        .Select(a => new {a, extension = a.a.fileName.Substring(a.a.fileName.LastIndexOf('.')+1)})
                        .Where(a => Guid.TryParse(a.extension, out var tryparse) ||
                                    !(!a.a.a.filePath.EndsWith("zip") || a.a.a.fileName.Equals("backup_incorrectnaming_files.zip")) ||
                                    Guid.TryParse(a.a.split, out tryparse))
                        .Select(a => a.a.a.filePath).Distinct().ToList();

                // With nothing to fix, no backup zip is created.
                if (!list.Any()) return;
                // All selected files are zipped before anything is moved or renamed, so the
                // originals can be restored if a later step throws.
                using (var zip = new ZipFile())
                {
                    zip.AddFiles(list, "");
                    zip.Save(backupfolder + "\\backup_incorrectnaming_files.zip");
                }
                // MoveFilesForPackage removes from list each path it moves or finds locked, so the
                // loop below handles only the files no package referenced.
                MoveFilesForPackage(list);
                if (list.Any())
                {
                    // Zips are skipped here; only MoveFilesForPackage moves them.
                    foreach (var path in list.Where(fPath => !fPath.EndsWith(".zip")))
                    {
                        var fileName = Path.GetFileName(path);
                        var code = fileName.Split('.')[0];
                        var extension = fileName.Substring(fileName.LastIndexOf('.')+1);
                        // For example, "report.txt.<guid>" becomes "report.<guid>.txt".
                        if (fileName.Split('.').Count() >= 3 && Guid.TryParse(extension, out var tryparse))
                        {
                            // "report.txt.<guid>" has three segments and a GUID extension, and
                            // becomes "report.<guid>.txt" in the same folder.
                            var correctedPath = Path.GetDirectoryName(path) + "\\"+CorrectFileName(Path.GetFileName(path));
                            // A locked file is left unrenamed and the loop goes on with the next
                            // file.
                            if (IsFileLocked(new FileInfo(path)))
                            {
                                continue;
                            }
                            // Any existing file with the corrected name is deleted first, because
                            // File.Move fails when the destination exists.
                            if (File.Exists(correctedPath))
                            {
                                File.Delete(correctedPath);
                            }

                            File.Move(path, correctedPath);
                        }
                        else if (Guid.TryParse(code, out var test2) && fileName.Split('.').Count() == 2)
                        {
                            var correctedPath = Path.GetDirectoryName(path) + "\\" + CorrectFileName(Path.GetFileName(path));
                            if (IsFileLocked(new FileInfo(path)))
                            {
                                continue;
                            }

                            if (File.Exists(correctedPath))
                            {
                                File.Delete(correctedPath);
                            }
                                

                            File.Move(path, correctedPath);
                        }
                    }
                }
                // The backup zip is deleted only when every step succeeded.
                File.Delete(backupfolder + "\\backup_incorrectnaming_files.zip");
            }
            catch (Exception e)
            {
                // If the backup zip still exists, the error message tells where it is so the files
                // can be recovered.
                if (File.Exists(backupfolder + "\\backup_incorrectnaming_files.zip"))
                    throw new Exception(e.Message + " .File structure update failed, backup file prepared in " + backupfolder + "\\backup_incorrectnaming_files.zip");
                throw new Exception(e.Message + " File structure update failed");
            }
        }

        /// <summary>
        /// Moves each selected file that some package references into that package's Files folder,
        /// renaming it the same way as CheckFilesStructure, and removes each handled path from
        /// filePathsToCheck.
        /// </summary>
        private void MoveFilesForPackage(List<string> filePathsToCheck)
        {
            foreach (var package in Environment.Packages)
            {
                // Private variables and action items are read before their variables are collected
                // below.
                ReadPrivateVariables(package.Id);
                ReadActionItems(package.Id);
                // Paths come from the package's overridden and private variables, the environment
                // variables whose ParentId is the package, and every action item's variables;
                // empty paths mean no imported file or folder.
                var fileNames = package.OverriddenVariables
                                .Select(GetImportedFileOrFolderPath)
                                .Where(importedFilePath => importedFilePath != string.Empty)
                                .ToList();
                fileNames.AddRange(
                    package.PrivateVariables
                            .Select(GetImportedFileOrFolderPath)
                            .Where(importedFilePath => importedFilePath != string.Empty));
                fileNames.AddRange(
                    Environment.Variables.Where(v => v.ParentId == package.Id)
                            .Select(GetImportedFileOrFolderPath)
                            .Where(importedFilePath => importedFilePath != string.Empty));

                foreach (var actionItem in package.ActionSets.SelectMany(set => set.ActionItems))
                {
                    fileNames.AddRange(
                        actionItem.Variables
                                .Select(GetImportedFileOrFolderPath)
                                .Where(importedFilePath => importedFilePath != string.Empty));
                }

                if (fileNames.Any())
                {
                    var path = string.Format(@"{0}\{1}\config\packages\{2}\Files", AMFileShare,
                        Environment.Id, package.Id);
                    // The Files folder is created only for packages that reference at least one
                    // file.
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    // Only paths still in filePathsToCheck are handled, so a file already moved
                    // for an earlier package is not moved again.
                    foreach (var file in fileNames.Where(filePathsToCheck.Contains))
                    {
                        // A locked file is dropped from the list, so CheckFilesStructure will not
                        // rename it either.
                        if (IsFileLocked(new FileInfo(file)))
                        {
                            filePathsToCheck.Remove(file);
                            continue;
                        }
                        // A zip keeps its name when it is moved.
                        if (file.EndsWith(".zip"))
                        {
                            string destinationPath = path + "\\" + Path.GetFileName(file);
                            if (File.Exists(destinationPath))
                            {
                                File.Delete(destinationPath);
                            }

                            File.Move(file, destinationPath);
                        }
                        else
                        {
                            Guid test;
                            var fileName = Path.GetFileName(file);
                            var code = fileName.Split('.')[0];
                            var extension = fileName.Substring(fileName.LastIndexOf('.') + 1);
                            var newPath = "";
                            if (fileName.Split('.').Count() >= 3 && Guid.TryParse(extension, out test))
                            {
                                newPath = path + "\\" + CorrectFileName(Path.GetFileName(file));
                            }
                            else if (Guid.TryParse(code, out test) && fileName.Split('.').Count() == 2)
                            {
                                newPath = path + "\\" + CorrectFileName(Path.GetFileName(file));
                            }
                            else if (Guid.TryParse(extension, out test) && fileName.Split('.').Count() == 2)
                            {
                                newPath = path + "\\" + Path.GetFileName(file);
                            }

                            if (File.Exists(newPath))
                            {
                                File.Delete(newPath);
                            }

                            File.Move(file, newPath);
                        }

                        filePathsToCheck.Remove(file);
                    }
                    // Once every selected file has been handled, the remaining packages are not
                    // read.
                    if(filePathsToCheck.Count == 0) return;
                }
            }
            
        }

        /// <summary>
        /// Swaps the last two dot-separated segments and keeps the others in order: "a.b.c" gives
        /// "a.c.b" and "x.y" gives "y.x". Callers in this class pass only names with two or more
        /// segments; empty or null input returns "".
        /// </summary>
        public static string CorrectFileName(string oldName)
        {
            if (oldName == null || oldName == string.Empty)
            {
                return "";
            }
            var name = oldName;
            var array = name.Split('.');
            var builder = new StringBuilder();
            for (var i = 0; i < array.Count()-2; i++)
            {
                builder.Append(array[i]).Append(".");
            }

            builder.Append(array[array.Count() - 1]).Append(".").Append(array[array.Count() - 2]);
            return builder.ToString();
        }
        /// <summary>
        /// Builds "&lt;Name&gt;.&lt;Id&gt;" under config\files in Environment.Path, or returns ""
        /// when the file, its Id or its Name is missing.
        /// </summary>
        public string GetImportedFilePathOld(ImportedFile file)
        {
            if (file != null && file.Id != Guid.Empty && !String.IsNullOrEmpty(file.Name))
                return Path.Combine(Environment.Path, Path.Combine(@"config\files", file.Name + "."+ file.Id.ToString()));
            return string.Empty;
        }

        /// <summary>
        /// Same as GetImportedFilePathOld, but the folder is stored as
        /// "&lt;Name&gt;.&lt;Id&gt;.zip".
        /// </summary>
        public string GetImportedFolderPathOld(ImportedFolder folder)
        {
            if (folder != null && folder.Id != Guid.Empty && !String.IsNullOrEmpty(folder.Name))
                return Path.Combine(Environment.Path, Path.Combine(@"config\files", folder.Name + "." + folder.Id.ToString() + ".zip"));

            return string.Empty;
        }

        /// <summary>
        /// Tries to open the file for read and write with no sharing; any IOException, including a
        /// missing file, counts as locked, while other exceptions reach the caller.
        /// </summary>
        protected static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return false;
        }
    }
}
