/*
 * What packages and plugins share: an id, a folder, variables and action sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraviDor.Data.Types
{
    public enum ComponentType
    {
        Plugin,
        Package
    }

    public abstract class Component : IAMObject, IMetadataContainer
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Metadata Metadata { get; set; } = new Metadata();
        public string Path { get; set; }
        public abstract ComponentType ComponentType { get; }
        public List<Variable> PrivateVariables { get; set; } = new List<Variable>();
        public List<ActionSet> ActionSets { get; set; } = new List<ActionSet>();

        /// <summary>
        /// Set when an action item's variables were found by name, without an Id element.
        /// </summary>
        public bool ContainsOldFormatActionItems { get; set; }

        public ActionSet GetActionSet(Guid actionSetId) => ActionSets.FirstOrDefault(a => a.Id == actionSetId);

        public ActionItem GetActionItem(Guid actionSetId, Guid actionItemId) => GetActionSet(actionSetId)?.ActionItems.FirstOrDefault(i => i.Id == actionItemId);
    }

    public class Plugin : Component
    {
        public override ComponentType ComponentType => ComponentType.Plugin;
    }

    public class Package : Component, IAMVersionObject
    {
        public override ComponentType ComponentType => ComponentType.Package;
        public string Description { get; set; }
        public string Comments { get; set; }
        public PackageCategory PackageCategory { get; set; }
        public List<OverriddenVariable> OverriddenVariables { get; set; } = new List<OverriddenVariable>();
        public List<OverriddenVariable> ObsoleteOverriddenVariables { get; set; } = new List<OverriddenVariable>();
        public AMVersion Version { get; set; } = new AMVersion();
        public Folder MediaPath { get; set; } = new Folder();
        public EditableList<string> Groups { get; set; } = new EditableList<string>();
        public EditableList<Target> Targets { get; set; } = new EditableList<Target>();
        public MediaRevision MediaRevision { get; set; }
    }

    public class PackageCategory : IAMObject
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public PackageCategory Parent { get; set; }
    }
}
