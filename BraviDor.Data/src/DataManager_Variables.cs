/*
 * Keeps the variables of an environment in step between the in-memory model and its XML files: it
 * serializes variables and their overrides, edits and deletes variables, validates them, and adds
 * or removes overrides on packages, collections and computers. Most public entry points call
 * CheckLicense first and then work on the shared Environment object. Variable definitions are
 * saved by rewriting the component's variable XML file in place. Override changes are made to the
 * owning package, collection or computer list and then saved through EditPackage, EditCollection
 * or EditComputer. Deleting a global variable, or narrowing its override rules, also removes the
 * overrides that depended on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BraviDor.Data.Exceptions;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;

namespace BraviDor.Data
{
    public partial class DataManager : DataReader
    {
        #region Private Methods

        /// <summary>
        /// Builds the OverriddenVariables element for a package, collection or computer. A null
        /// list yields an empty element rather than null, so the caller can always add the result.
        /// Each variable gets its own VariableFilters child, even when it has no filters, so the
        /// output shape does not depend on the data.
        /// </summary>
        private XElement GetOverriddenVariablesAsXElement(
                List<OverriddenVariable> overriddenVariables)
        {
            XElement variables = new XElement("OverriddenVariables");

            if (overriddenVariables != null)
            {
                foreach (OverriddenVariable variable in overriddenVariables)
                {
                    // The value is written through GetVariableValueAsXElement using the override's
                    // Type, so the stored text matches how the base variable's value is encoded.
                    XElement e = new XElement("Variable",
                        new XElement("Id", variable.Id),
                        new XElement("ParentId", variable.ParentId),
                        GetVariableValueAsXElement(variable.Value, variable.Type));

                    XElement filters = new XElement("VariableFilters");

                    if (variable.VariableFilters != null)
                    {
                        foreach (VariableFilter filter in variable.VariableFilters)
                        {
                            // The filter records the id and parent id of the variable it belongs
                            // to, and its value is encoded with that variable's Type rather than a
                            // type of its own.
                            filters.Add(new XElement("VariableFilter",
                                new XElement("Id", filter.Id),
                                new XElement("VariableId", filter.Variable.Id),
                                new XElement("ParentId", filter.Variable.ParentId),
                                new XElement("FilterExpression", filter.FilterExpression),
                                GetVariableValueAsXElement(filter.Value, filter.Variable.Type),
                                new XElement("Priority", filter.Priority)));
                        }
                    }

                    e.Add(filters);
                    variables.Add(e);
                }
            }

            return variables;
        }

        /// <summary>
        /// Serializes a full variable definition as one Variable element, which EditVariable swaps
        /// into the component's XML file. A missing configuration category is written as an empty
        /// ConfigurationCategoryId rather than leaving the element out.
        /// </summary>
        private XElement GetVariableAsXElement(Variable variable)
        {
            XElement element = new XElement("Variable",
                new XElement("Id", variable.Id),
                new XElement("ParentId", variable.ParentId),
                new XElement("ConfigurationCategoryId", (variable.ConfigurationCategory != null ? variable.ConfigurationCategory.Id.ToString() : "")),
                new XElement("Name", variable.Name),
                new XElement("FriendlyName", variable.FriendlyName),
                new XElement("Description", variable.Description),
                new XElement("VariableDisplayGroup", variable.VariableDisplayGroup),
                new XElement("Type", variable.Type.ToString()),
                new XElement("DisplayOrderNumber", variable.DisplayOrderNumber),
                GetVariableValueAsXElement(variable.Value, variable.Type));

            // Only global variables carry OverrideRules. Each allowed Scope is stored as its
            // integer value, one ScopeId element per scope, and a null rule list produces an empty
            // OverrideRules element.
            if (variable.VariableScope == VariableScope.Global)
            {
                XElement overrideRules = new XElement("OverrideRules");

                if (variable.OverrideRules != null)
                {
                    foreach (Scope scope in variable.OverrideRules)
                    {
                        overrideRules.Add(new XElement("ScopeId", (int)scope));
                    }
                }

                element.Add(overrideRules);
            }

            return element;
        }

        #endregion


        #region Public Methods (Variable Manipulation)


        /// <summary>
        /// Edits a variable found by id and parent id. Validation runs with isNew false, so the
        /// variable's own existing entry is not counted as a duplicate of itself.
        /// </summary>
        public void EditVariable(Guid variableId, Guid parentId)
        {
            CheckLicense();

            Variable var = Environment.GetVariable(variableId, parentId);
            ValidateVariable(var, false);

            Component component = Environment.GetComponent(parentId);

            string path = GetVariableXmlPath(component, var);

            EditVariable(var, path);
        }


        /// <summary>
        /// Dispatches on the runtime type of the variable. A plain Variable rewrites its component
        /// file, an OverriddenVariable is stored as an override on its scope element, and an
        /// ActionItemVariable is written to the action item's own XML file. Any other
        /// implementation is ignored without error.
        /// </summary>
        public void EditVariable(IVariable ivariable)
        {
            CheckLicense();
            
            if (ivariable is Variable)
            {
                Variable variable = (Variable)ivariable;
                Component parent = Environment.GetComponent(variable.ParentId);
                
                ValidateVariable(variable, false);

                string path = GetVariableXmlPath(parent, variable);

                EditVariable(variable, path);

                return;
            }

            if (ivariable is OverriddenVariable)
            {
                SetVariableOverride((OverriddenVariable)ivariable);

                return;
            }

            if (ivariable is ActionItemVariable)
            {
                // editing an action item variable
                ActionItemVariable variable = (ActionItemVariable)ivariable;
                Component parent = Environment.GetComponent(variable.ParentId);
                
                // The action item file path is built from the file share root, the environment id,
                // the parent component id and the action item id, so these ids must match the
                // folder layout on the share.
                string actionItemVarPath = string.Format(
                        "{0}\\{1}\\config\\packages\\{2}\\AI\\{3}\\ActionItem.xml",
                        AMFileShare,
                        Environment.Id,
                        parent.Id,
                        variable.ActionItemId);

                EditActionItemVariable(variable, actionItemVarPath);
            }
        }

        /// <summary>
        /// Replaces one Variable element in the component's XML file with a fresh serialization of
        /// the variable, then saves the file. The old element is matched on both Id and ParentId,
        /// because the same id may be used under different parents.
        /// </summary>
        private void EditVariable(Variable variable, string componentVariableXmlPath)
        {
            XDocument xComponent = XDocument.Load(componentVariableXmlPath);

            XElement xVariable = xComponent.Root.Elements("Variable").Where(item =>
                new Guid(item.Element("Id").Value) == variable.Id &&
                new Guid(item.Element("ParentId").Value) == variable.ParentId).FirstOrDefault();

            // The old override rules must be read before the element is replaced, because they are
            // needed afterwards to find the scopes the variable no longer allows.
            List<Scope> previousScopes = GetVariableOverrideRules(xVariable.Element("OverrideRules"));

            // Adding the new element after the old one and then removing the old one keeps the
            // variable at the same position in the file.
            xVariable.AddAfterSelf(GetVariableAsXElement(variable));
            xVariable.Remove();

            xComponent.Save(componentVariableXmlPath);

            if (variable.IsGlobal)
            {
                // Remove obsolete overridden variables
                foreach (Scope scope in previousScopes)
                {
                    // A scope that was allowed before but is missing from the new rules, or every
                    // old scope when the rules are now null, has its existing overrides for this
                    // variable removed. For example, old rules {Computer, Package} and new rules
                    // {Package} remove only the computer overrides.
                    if (variable.OverrideRules == null || !variable.OverrideRules.Contains(scope))
                    {
                        DeleteOverriddenVariables(variable, scope);
                    }
                }
            }
        }


        /// <summary>
        /// Deletes a variable from its component's XML file and then from memory. Both the variable
        /// and its parent component must exist, and so must the data file, or an exception is
        /// thrown before anything changes. The file is saved first, then the overrides of a global
        /// variable and the variable's filters are cleaned up, and finally the in-memory entry is
        /// removed from whichever collection holds it.
        /// </summary>
        public void DeleteVariable(System.Guid variableId, System.Guid parentId)
        {
            CheckLicense();

            Variable variable = Environment.GetVariable(variableId, parentId);

            if (variable == null)
            {
                throw new Exception(String.Format("Variable object with specified ID ({0}) and Parent ID ({1}) does not exist.",
                    variableId, parentId));
            }

            Component component = Environment.GetComponent(parentId);

            if (component == null)
            {
                throw new Exception(String.Format("Component object with specified ID ({0}) does not exist.", parentId));
            }

            string componentVariablePath = GetVariableXmlPath(component, variable);

            if (!File.Exists(componentVariablePath))
            {
                throw new Exception("Can't find variable's data file.");
            }

            XDocument xComponent = XDocument.Load(componentVariablePath);

            XElement xVariable = xComponent.Root.Elements("Variable")
                .Where(item => new Guid(item.Element("Id").Value) == variableId && new Guid(item.Element("ParentId").Value) == parentId)
                .FirstOrDefault();

            xVariable.Remove();

            xComponent.Save(componentVariablePath);

            if (variable.IsGlobal)
            {
                DeleteOverriddenVariables(variable);
            }
            
            DeleteVariableFilters(component.Id, variable);

            if (variable.IsGlobal)
            {
                // Global variables are held in Environment.Variables and private ones in the
                // component's PrivateVariables, so the in-memory removal has to target the
                // collection that matches the kind of variable.
                Environment.Variables.Remove(variable);
            }
            else
            {
                component.PrivateVariables.Remove(variable);
            }
        }


        /// <summary>
        /// Dispatches a delete on the runtime type of the variable. Plain variables go through the
        /// id-based delete and overrides go through DeleteVariableOverride. Action item variables
        /// are rejected with an exception, and any other type is ignored.
        /// </summary>
        public void DeleteVariable(IVariable ivariable)
        {
            CheckLicense();

            // deleting a global variable
            if (ivariable is Variable)
            {
                Variable variable = (Variable)ivariable;
                DeleteVariable(variable.Id, variable.ParentId);

                return;
            }

            // deleting an overridden variable
            if (ivariable is OverriddenVariable)
            {
                OverriddenVariable overriddenVariable = (OverriddenVariable)ivariable;
                DeleteVariableOverride(overriddenVariable);

                return;
            }

            // deleting an action item variable
            if (ivariable is ActionItemVariable)
            {
                throw new Exception("Do not use this method for action item variables.");
            }
        }


        /// <summary>
        /// Goes through all variables in Environment.Variables that belong to the specified package
        /// and removes them from the Environment object. This doesn't delete the variables
        /// from the physical XML files, it only gets rid of their unused entries in memory.
        /// This method should be called after all global variables within the specified package
        /// have been transfered into components within the same package.
        /// </summary>
        /// <param name="packageId">An identifier of a package to remove variables from.</param>
        private void RemoveGlobalVariables(Guid packageId)
        {
            // The matches are copied into a list first, because removing items from
            // Environment.Variables while enumerating it directly would break the enumeration.
            var variablesToRemove = Environment.Variables.Where(v => v.ParentId == packageId).ToList();

            foreach (var v in variablesToRemove)
            {
                Environment.Variables.Remove(v);
            }
        }


        /// <summary>
        /// Deletes all variable overrides for specified variable
        /// </summary>
        /// <param name="variable">Variable</param>
        public void DeleteOverriddenVariables(Variable variable)
        {
            // Covers each scope that can hold overrides; every call saves only the elements it
            // actually changed.
            DeleteOverriddenVariables(variable, Scope.Computer);
            DeleteOverriddenVariables(variable, Scope.Collection);
            DeleteOverriddenVariables(variable, Scope.Package);
        }

        /// <summary>
        /// Deletes all variable overrides for specified variable and scope
        /// </summary>
        /// <param name="variable">Variable</param>
        /// <param name="scope">Scope</param>
        private void DeleteOverriddenVariables(Variable variable, Scope scope)
        {
            // For every element of the given scope, removes the first override whose Id and
            // ParentId match the variable, and saves only the elements that were changed. A scope
            // that is not listed in the switch does nothing.
            switch (scope)
            {
                case Scope.Computer:
                    foreach (Computer computer in Environment.Computers)
                    {
                        OverriddenVariable overriddenVariable = computer.OverriddenVariables.FirstOrDefault(v => v.Id == variable.Id && v.ParentId == variable.ParentId);

                        if (overriddenVariable != null)
                        {
                            computer.OverriddenVariables.Remove(overriddenVariable);
                            EditComputer(computer.Id);
                        }
                    }
                    break;
                case Scope.Collection:
                    foreach (Collection collection in Environment.Collections)
                    {
                        OverriddenVariable overriddenVariable = collection.OverriddenVariables.FirstOrDefault(v => v.Id == variable.Id && v.ParentId == variable.ParentId);

                        if (overriddenVariable != null)
                        {
                            collection.OverriddenVariables.Remove(overriddenVariable);
                            EditCollection(collection.Id);
                        }
                    }
                    break;
                case Scope.Package:
                    foreach (Package package in Environment.Packages)
                    {
                        OverriddenVariable overriddenVariable = package.OverriddenVariables.FirstOrDefault(v => v.Id == variable.Id && v.ParentId == variable.ParentId);

                        if (overriddenVariable != null)
                        {
                            package.OverriddenVariables.Remove(overriddenVariable);
                            EditPackage(package.Id);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// This method deletes variable overrides of the variables whose parent is the specified component
        /// from every computer, collection and package
        /// </summary>
        /// <param name="componentId">Variable parent Id</param>
        private void DeleteOverriddenVariables(Guid componentId)
        {
            // Unlike the per-variable version, this removes every override whose ParentId is the
            // component, whatever its variable id. RemoveAll returns the number removed, so an
            // element is saved only when at least one override was dropped.
            foreach (Computer computer in Environment.Computers)
            {
                if (computer.OverriddenVariables.RemoveAll(v => v.ParentId == componentId) > 0)
                {
                    EditComputer(computer.Id);
                }
            }

            foreach (Collection collection in Environment.Collections)
            {
                if (collection.OverriddenVariables.RemoveAll(v => v.ParentId == componentId) > 0)
                {
                    EditCollection(collection.Id);
                }
            }

            foreach (Package package in Environment.Packages)
            {
                if (package.OverriddenVariables.RemoveAll(v => v.ParentId == componentId) > 0)
                {
                    EditPackage(package.Id);
                }
            }
        }

        /// <summary>
        /// Checks if variable in list defined by id and parentId when isNew == false contains only one instance (itself) 
        /// or when isNew == true whether list does not contain any item with defined id and parentid
        /// </summary>
        /// <param name="obj"> variable - IVariable</param>
        /// <param name="list"> IEnumerable of IVariable</param>
        /// <param name="isNew">isNew</param>
        /// <returns>true/false</returns>
        private bool CheckIfIdAlreadyExists(IVariable obj, IEnumerable<IVariable> list, bool isNew)
        {
            // When editing, the variable itself is expected to be in the list once, so only a
            // count above one means a real duplicate. For example, a list holding the edited
            // variable once gives a count of 1, which returns false. For a new variable, any match
            // at all is a duplicate.
            if (!isNew)
            {
                return list.Count(item => item.Id == obj.Id && item.ParentId == obj.ParentId) > 1;
            }

            return list.Any(item => item.Id == obj.Id && item.ParentId == obj.ParentId);
        }

        private bool CheckIfIdAlreadyExists(
            Variable variable,
            Component component,
            bool isNew)
        {
            // An id and parent id pair must be unique across both the component's private
            // variables and the environment's global variables.
            return CheckIfIdAlreadyExists(variable, component.PrivateVariables, isNew) ||
                CheckIfIdAlreadyExists(variable, Environment.Variables, isNew);
        }


        /// <summary>
        /// Validates a variable before it is saved and throws on the first rule it breaks. The
        /// parent must be an existing component, and the id and parent id pair must be unique. The
        /// name must be present, contain no spaces and be unique within the component, and the
        /// friendly name must be present and unique among the private variables. A type must be
        /// given and must match the value's runtime type.
        /// </summary>
        public void ValidateVariable(Variable variable, bool isNew)
        {
            if (variable == null)
            {
                throw new Exception("Variable cannot be null.");
            }

            // The parent is looked up as a component, so every check that follows is scoped to
            // that component and to the global variables whose ParentId points at it.
            Component component = Environment.GetComponent(variable.ParentId);

            if (component == null)
            {
                throw new Exception(String.Format(
                    "Parent ID is invalid. Cannot find any component with ID: {0}.", variable.ParentId));
            }

            if (CheckIfIdAlreadyExists(variable, component, isNew))
            {
                throw new ObjectAlreadyExistsException("Variable with the specified ID and parent ID already exists.");
            }

            // Variable name checks

            if (String.IsNullOrEmpty(variable.Name))
            {
                throw new NoNullOrEmptyValueAllowed("Variable name is not specified.");
            }

            if (variable.Name.Contains(" "))
            {
                throw new Exception("Variable name cannot contain spaces.");
            }

            // Names are compared with OrdinalIgnoreCase, so "Port" and "PORT" count as the same
            // name. Global variables only count when they belong to the same parent.
            var privateVarsWithTheSameName = component.PrivateVariables.Where(v => variable.Name.Equals(v.Name, StringComparison.OrdinalIgnoreCase));
            var globalVarsWithTheSameName = Environment.Variables.Where(v => v.ParentId == variable.ParentId && variable.Name.Equals(v.Name, StringComparison.OrdinalIgnoreCase));

            // the variable name must be unique within the component
            if (isNew ?
                privateVarsWithTheSameName.Any() || globalVarsWithTheSameName.Any() :
                privateVarsWithTheSameName.Count() > 1 || globalVarsWithTheSameName.Count() > 1)
            {
                throw new ObjectAlreadyExistsException("The " + component.GetType().Name + " \"" + component.Name + "\" already contains variable with the name \"" + variable.Name + "\".");
            }

            // Variable friendly name checks

            if (String.IsNullOrEmpty(variable.FriendlyName))
            {
                throw new NoNullOrEmptyValueAllowed("Variable friendly name is not specified.");
            }

            // Friendly names are checked only against the component's private variables and not
            // against the global ones.
            var privateVarsWithTheSameFriendlyName = component.PrivateVariables.Where(v => variable.FriendlyName.Equals(v.FriendlyName, StringComparison.OrdinalIgnoreCase));

            if (isNew ?
                privateVarsWithTheSameFriendlyName.Any() :
                privateVarsWithTheSameFriendlyName.Count() > 1)
            {
                throw new ObjectAlreadyExistsException("The " + component.GetType().Name + " \"" + component.Name + "\" already contains variable with the friendly name \"" + variable.FriendlyName + "\".");
            }

            // Type checks

            if ((variable.Type == null))
            {
                throw new NoNullOrEmptyValueAllowed("Variable type is not specified.");
            }

            // The declared Type must be exactly the runtime type of the value. For example, a
            // variable declared as Int32 that holds an Int64 value is rejected, even though the
            // number would fit.
            if ((variable.Value != null) && (variable.Value.GetType() != variable.Type))
            {
                throw new Exception("The specified variable type \"" + variable.Type.FullName + "\" does not match the actual value type \"" + variable.Value.GetType().FullName + "\".");
            }

            // tries to convert the value to the variable type, throws an exception if it fails

            if ((variable.Value == null))
            {
                try
                {
                    Convert.ChangeType((variable.Value), variable.Type);
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format(
                        "Cannot convert variable value to the type {0}: {1}",
                        variable.Type,
                        System.Environment.NewLine + ex.Message));
                }
            }
        }

        #endregion

        #region Public Methods (Variable Overriding)

        /// <summary>
        /// Validates the override, stamps it with the given scope and element id, and then upserts
        /// it into that element's override list before saving the element. An unsupported scope
        /// throws. An element id that matches nothing leaves the data unchanged without an error,
        /// but the override object still carries the new scope values.
        /// </summary>
        public void SetVariableOverride(OverriddenVariable overriddenVariable, Scope scope, Guid scopeElementId)
        {
            CheckLicense();

            ValidateVariableOverride(overriddenVariable, scope, scopeElementId);

            // Scope and ScopeElementId are set only after validation passes, so a rejected
            // override keeps its previous values.
            overriddenVariable.Scope = scope;
            overriddenVariable.ScopeElementId = scopeElementId;

            switch (scope)
            {
                case Scope.Package:
                    Package package = Environment.Packages.FirstOrDefault(p => p.Id == scopeElementId);
                    if (package != null)
                    {
                        SetOverriddenVariable(overriddenVariable, package.OverriddenVariables);
                        EditPackage(package.Id);
                    }
                    break;
                case Scope.Computer:
                    Computer computer = Environment.Computers.FirstOrDefault(c => c.Id == scopeElementId);
                    if (computer != null)
                    {
                        SetOverriddenVariable(overriddenVariable, computer.OverriddenVariables);
                        EditComputer(computer.Id);
                    }
                    break;
                case Scope.Collection:
                    Collection collection = Environment.Collections.FirstOrDefault(c => c.Id == scopeElementId);
                    if (collection != null)
                    {
                        SetOverriddenVariable(overriddenVariable, collection.OverriddenVariables);
                        EditCollection(collection.Id);
                    }
                    break;
                default:
                    throw new Exception("Variable override on this type of element is not supported.");
            }
        }

        /// <summary>
        /// Same as the three-argument overload, but it uses the scope and element id already stored
        /// on the override. An unsupported scope is ignored here instead of throwing.
        /// </summary>
        public void SetVariableOverride(OverriddenVariable overriddenVariable)
        {
            CheckLicense();

            ValidateVariableOverride(overriddenVariable, overriddenVariable.Scope, overriddenVariable.ScopeElementId);

            switch (overriddenVariable.Scope)
            {
                case Scope.Package:
                    Package package = Environment.Packages.FirstOrDefault(p => p.Id == overriddenVariable.ScopeElementId);
                    if (package != null)
                    {
                        SetOverriddenVariable(overriddenVariable, package.OverriddenVariables);
                        EditPackage(package.Id);
                    }
                    break;
                case Scope.Computer:
                    Computer computer = Environment.Computers.FirstOrDefault(c => c.Id == overriddenVariable.ScopeElementId);
                    if (computer != null)
                    {
                        SetOverriddenVariable(overriddenVariable, computer.OverriddenVariables);
                        EditComputer(computer.Id);
                    }
                    break;
                case Scope.Collection:
                    Collection collection = Environment.Collections.FirstOrDefault(c => c.Id == overriddenVariable.ScopeElementId);
                    if (collection != null)
                    {
                        SetOverriddenVariable(overriddenVariable, collection.OverriddenVariables);
                        EditCollection(collection.Id);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds variable to overriden variables list of defined component
        /// </summary>
        /// <param name="element"> Package, Collection, Computer</param>
        /// <param name="variable">variable that must be global </param>
        /// <param name="value">new value</param>
        public void SetVariableOverride(object element, Variable variable, object value)
        {
            CheckLicense();

            List<VariableFilter> varFilters = new List<VariableFilter>();

            Scope scope;

            if (element is Package)
            {
                scope = Scope.Package;
            }
            else if (element is Collection)
            {
                scope = Scope.Collection;
            }
            else if (element is Computer)
            {
                scope = Scope.Computer;
            }
            else
            {
                throw new Exception("Variable override on this type of element is not supported.");
            }

            if (variable.VariableFilters.Count > 0)
            {
                varFilters.AddRange(variable.VariableFilters.Select(varFilter => new VariableFilter(varFilter.Variable, varFilter.FilterExpression, varFilter.Value, varFilter.Priority)).ToList());
            }

            OverriddenVariable overriddenVariable = new OverriddenVariable(variable, value, varFilters);
            overriddenVariable.Scope = scope;

            // No default case is needed because the if-chain above has already rejected every
            // other element type.
            switch (scope)
            {
                case Scope.Package:
                    overriddenVariable.ScopeElementId = ((Package)element).Id;
                    break;
                case Scope.Collection:
                    overriddenVariable.ScopeElementId = ((Collection)element).Id;
                    break;
                case Scope.Computer:
                    overriddenVariable.ScopeElementId = ((Computer)element).Id;
                    break;
            }

            SetVariableOverride(overriddenVariable);
        }

        /// <summary>
        /// Upserts the override into the list, using Id and ParentId as the key. When an entry
        /// already exists, only its Value and its VariableFilters list reference are replaced, so
        /// the other fields of the existing entry stay as they were.
        /// </summary>
        private void SetOverriddenVariable(
            OverriddenVariable overriddenVariable,
            List<OverriddenVariable> overriddenVariables)
        {
            OverriddenVariable variable = overriddenVariables.FirstOrDefault(v => v.Id == overriddenVariable.Id && v.ParentId == overriddenVariable.ParentId);

            if (variable == null)
            {
                overriddenVariables.Add(overriddenVariable);
            }
            else
            {
                variable.Value = overriddenVariable.Value;
                variable.VariableFilters = overriddenVariable.VariableFilters;
            }
        }

        /// <summary>
        /// Removes at most one entry, the first one matching the id and parent id. When nothing
        /// matches, the list is left unchanged.
        /// </summary>
        private void DeleteOverriddenVariable(Guid variableId, Guid parentId, List<OverriddenVariable> overriddenVariables)
        {
            OverriddenVariable variable = overriddenVariables.FirstOrDefault(v => v.Id == variableId && v.ParentId == parentId);

            if (variable != null)
            {
                overriddenVariables.Remove(variable);
            }
        }

        /// <summary>
        /// Deletes variable overrides
        /// </summary>
        /// <param name="overriddenVariable">overriden variable</param>
        public void DeleteVariableOverride(OverriddenVariable overriddenVariable)
        {
            // Removes the override from the element named by its own Scope and ScopeElementId. The
            // element is saved even when the list did not contain the override. A missing element
            // or an unsupported scope does nothing.
            CheckLicense();

            switch (overriddenVariable.Scope)
            {
                case Scope.Package:
                    Package package = Environment.Packages.FirstOrDefault(p => p.Id == overriddenVariable.ScopeElementId);
                    if (package != null)
                    {
                        DeleteOverriddenVariable(overriddenVariable.Id, overriddenVariable.ParentId, package.OverriddenVariables);
                        EditPackage(package.Id);
                    }
                    break;
                case Scope.Computer:
                    Computer computer = Environment.Computers.FirstOrDefault(c => c.Id == overriddenVariable.ScopeElementId);
                    if (computer != null)
                    {
                        DeleteOverriddenVariable(overriddenVariable.Id, overriddenVariable.ParentId, computer.OverriddenVariables);
                        EditComputer(computer.Id);
                    }
                    break;
                case Scope.Collection:
                    Collection collection = Environment.Collections.FirstOrDefault(c => c.Id == overriddenVariable.ScopeElementId);
                    if (collection != null)
                    {
                        DeleteOverriddenVariable(overriddenVariable.Id, overriddenVariable.ParentId, collection.OverriddenVariables);
                        EditCollection(collection.Id);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Works like DeleteVariableOverride but acts on the element's ObsoleteOverriddenVariables
        /// list instead of its active overrides.
        /// </summary>
        public void DeleteObsoleteOverride(OverriddenVariable overriddenVariable)
        {
            CheckLicense();

            switch (overriddenVariable.Scope)
            {
                case Scope.Package:
                    Package package = Environment.Packages.FirstOrDefault(p => p.Id == overriddenVariable.ScopeElementId);
                    if (package != null)
                    {
                        DeleteOverriddenVariable(overriddenVariable.Id, overriddenVariable.ParentId, package.ObsoleteOverriddenVariables);
                        EditPackage(package.Id);
                    }
                    break;
                case Scope.Computer:
                    Computer computer = Environment.Computers.FirstOrDefault(c => c.Id == overriddenVariable.ScopeElementId);
                    if (computer != null)
                    {
                        DeleteOverriddenVariable(overriddenVariable.Id, overriddenVariable.ParentId, computer.ObsoleteOverriddenVariables);
                        EditComputer(computer.Id);
                    }
                    break;
                case Scope.Collection:
                    Collection collection = Environment.Collections.FirstOrDefault(c => c.Id == overriddenVariable.ScopeElementId);
                    if (collection != null)
                    {
                        DeleteOverriddenVariable(overriddenVariable.Id, overriddenVariable.ParentId, collection.ObsoleteOverriddenVariables);
                        EditCollection(collection.Id);
                    }
                    break;
                default:
                    break;
            }
        }

        public void DeleteObsoleteOverrides()
        {
            CheckLicense();

            // Each element's obsolete list is copied with ToArray before it is yielded, because
            // DeleteObsoleteOverride removes items from that same list while the loop is still
            // running. Lists that are null or empty are filtered out first.
            foreach (OverriddenVariable variable in Environment.Collections.FindAll(collection =>
                    collection.ObsoleteOverriddenVariables != null &&
                    collection.ObsoleteOverriddenVariables.Count > 0).SelectMany(collection =>
                    collection.ObsoleteOverriddenVariables.ToArray()))
            {
                DeleteObsoleteOverride(variable);
            }

            foreach (OverriddenVariable variable in Environment.Computers.FindAll(computer =>
                    computer.ObsoleteOverriddenVariables != null &&
                    computer.ObsoleteOverriddenVariables.Count > 0).SelectMany(computer =>
                    computer.ObsoleteOverriddenVariables.ToArray()))
            {
                DeleteObsoleteOverride(variable);
            }

            foreach (OverriddenVariable variable in Environment.Packages.FindAll(package =>
                    package.ObsoleteOverriddenVariables != null &&
                    package.ObsoleteOverriddenVariables.Count > 0).SelectMany(computer =>
                    computer.ObsoleteOverriddenVariables.ToArray()))
            {
                DeleteObsoleteOverride(variable);
            }
        }

        /// <summary>
        /// Deletes variable overrides
        /// </summary>
        /// <param name="variableId">Variable Id</param>
        /// <param name="parentId">Variable's parent Id</param>
        /// <param name="scope">Scope of override variable</param>
        /// <param name="scopeElementId">Scope element Id (packageId/collectionId/computerId)</param>
        public void DeleteVariableOverride(Guid variableId, Guid parentId, Scope scope, Guid scopeElementId)
        {
            // This id-based variant needs no override object. It finds the element by scope and
            // id, removes the matching override and saves the element, and does nothing when the
            // element is missing or the scope is not handled.
            CheckLicense();

            switch (scope)
            {
                case Scope.Package:
                    Package package = Environment.Packages.FirstOrDefault(p => p.Id == scopeElementId);
                    if (package != null)
                    {
                        DeleteOverriddenVariable(variableId, parentId, package.OverriddenVariables);
                        EditPackage(package.Id);
                    }
                    break;
                case Scope.Computer:
                    Computer computer = Environment.Computers.FirstOrDefault(c => c.Id == scopeElementId);
                    if (computer != null)
                    {
                        DeleteOverriddenVariable(variableId, parentId, computer.OverriddenVariables);
                        EditComputer(computer.Id);
                    }
                    break;
                case Scope.Collection:
                    Collection collection = Environment.Collections.FirstOrDefault(c => c.Id == scopeElementId);
                    if (collection != null)
                    {
                        DeleteOverriddenVariable(variableId, parentId, collection.OverriddenVariables);
                        EditCollection(collection.Id);
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
