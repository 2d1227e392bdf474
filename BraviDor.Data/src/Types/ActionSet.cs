/*
 * Action sets of a component, their action items, and the templates those items are made from.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Types
{
    public class ActionSet
    {
        public Guid Id { get; set; }
        public Guid PluginId { get; set; }
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public string FilterExpression { get; set; }
        public ConfigurationCategory ConfigurationCategory { get; set; }
        public bool Enabled { get; set; }
        public int OrderNumber { get; set; }
        public List<ActionItem> ActionItems { get; set; } = new List<ActionItem>();
    }

    public class ActionItem
    {
        public Guid Id { get; set; }
        public Guid ActionSetId { get; set; }
        public ActionItemTemplate ActionItemTemplate { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int OrderNumber { get; set; }
        public bool Enabled { get; set; }
        public List<ActionItemVariable> Variables { get; set; } = new List<ActionItemVariable>();
    }

    public class ActionItemTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string InvocationFunctionName { get; set; }
        public string TemplatePath { get; set; }
        public string ScriptPath { get; set; }
        public List<Guid> UsablePlugins { get; set; } = new List<Guid>();
        public List<ActionItemVariable> Fields { get; set; } = new List<ActionItemVariable>();
        public bool IsValid { get; set; }

        /// <summary>
        /// The item's own copy of a template field, holding a copy of the field's default value.
        /// </summary>
        public ActionItemVariable CreateVariableInstance(Guid componentId, ActionItem item, ActionItemVariable field)
        {
            var defaultValue = field.Value;
            return new ActionItemVariable
            {
                Id = field.Id,
                Name = field.Name,
                Type = field.Type,
                Description = field.Description,
                IsRequired = field.IsRequired,
                ParentId = componentId,
                ActionItemId = item.Id,
                Value = defaultValue is ICloneable cloneable ? cloneable.Clone() : defaultValue
            };
        }
    }
}
