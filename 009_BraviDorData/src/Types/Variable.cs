/*
 * Variables: global and private ones of a component, their overrides on a collection, computer or
 * package, the variables of action items, and filters that give a variable another value.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Types
{
    public interface IVariable
    {
        Guid Id { get; }
        Guid ParentId { get; }
        Type Type { get; }
        object Value { get; }
    }

    public class VariableValue
    {
        public object Value { get; set; }
    }

    public class Variable : IVariable
    {
        public Variable(Guid parentId)
        {
            ParentId = parentId;
        }

        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string Description { get; set; }
        public string VariableDisplayGroup { get; set; }
        public int DisplayOrderNumber { get; set; }
        public Type Type { get; set; }
        public ConfigurationCategory ConfigurationCategory { get; set; }
        public VariableValue VariableValue { get; set; } = new VariableValue();
        public object Value => VariableValue?.Value;
        public VariableScope VariableScope { get; set; }
        public List<Scope> OverrideRules { get; set; }
        public List<VariableFilter> VariableFilters { get; set; } = new List<VariableFilter>();
    }

    public class OverriddenVariable : IVariable
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public Guid ScopeElementId { get; set; }
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string Description { get; set; }
        public string VariableDisplayGroup { get; set; }
        public Type Type { get; set; }
        public ConfigurationCategory ConfigurationCategory { get; set; }
        public VariableValue VariableValue { get; set; } = new VariableValue();
        public object Value => VariableValue?.Value;
        public Scope Scope { get; set; }
        public int DisplayOrderNumber { get; set; }
        public List<VariableFilter> VariableFilters { get; set; } = new List<VariableFilter>();
    }

    public class ActionItemVariable : IVariable
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public Guid ActionItemId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Type Type { get; set; }
        public bool IsRequired { get; set; }
        public VariableValue VariableValue { get; set; }

        public object Value
        {
            get => VariableValue?.Value;
            set => (VariableValue ?? (VariableValue = new VariableValue())).Value = value;
        }
    }

    public class VariableFilter
    {
        public Guid Id { get; set; }
        public IVariable Variable { get; set; }
        public string FilterExpression { get; set; }
        public VariableValue VariableValue { get; set; }
        public int Priority { get; set; }
    }
}
