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
        List<VariableFilter> VariableFilters { get; set; }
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

        public bool IsGlobal => VariableScope == VariableScope.Global;

        public void ChangeGlobality(bool isGlobal)
        {
            VariableScope = isGlobal ? VariableScope.Global : VariableScope.Local;
        }
    }

    public class OverriddenVariable : IVariable
    {
        public OverriddenVariable()
        {
        }

        /// <summary>
        /// An override of a global variable: its identity and type, another value and filters.
        /// </summary>
        public OverriddenVariable(Variable variable, object value, List<VariableFilter> filters)
        {
            Id = variable.Id;
            ParentId = variable.ParentId;
            Name = variable.Name;
            FriendlyName = variable.FriendlyName;
            Description = variable.Description;
            VariableDisplayGroup = variable.VariableDisplayGroup;
            Type = variable.Type;
            ConfigurationCategory = variable.ConfigurationCategory;
            DisplayOrderNumber = variable.DisplayOrderNumber;
            Value = value;
            VariableFilters = filters;
        }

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

        public object Value
        {
            get => VariableValue?.Value;
            set => (VariableValue ?? (VariableValue = new VariableValue())).Value = value;
        }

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
        public List<VariableFilter> VariableFilters { get; set; } = new List<VariableFilter>();

        public object Value
        {
            get => VariableValue?.Value;
            set => (VariableValue ?? (VariableValue = new VariableValue())).Value = value;
        }
    }

    public class VariableFilter
    {
        public VariableFilter()
        {
        }

        public VariableFilter(IVariable variable, string filterExpression, object value, int priority)
        {
            Id = Guid.NewGuid();
            Variable = variable;
            FilterExpression = filterExpression;
            VariableValue = new VariableValue { Value = value };
            Priority = priority;
        }

        public Guid Id { get; set; }
        public IVariable Variable { get; set; }
        public string FilterExpression { get; set; }
        public VariableValue VariableValue { get; set; }
        public int Priority { get; set; }
        public object Value => VariableValue?.Value;
    }
}
