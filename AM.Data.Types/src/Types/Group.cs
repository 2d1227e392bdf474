/*
 * Describes a directory group by name, prefix, suffix, scope and description, with cloning, a text
 * form that leaves out the description, and default handling.
 */
using System;
using BraviDor.Plugins.ActiveDirectory;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class Group : ICloneable, IDefaultable
    {
        public string Name { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public GroupScope GroupScope { get; set; }

        public string Description { get; set; }

        #region Implementation of ICloneable

        public object Clone()
        {
            return new Group { Name = Name, Prefix = Prefix, Suffix = Suffix, Description = Description, GroupScope = GroupScope };
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Name: {0}, Prefix: {1}, Suffix: {2}, Group scope: {3}.", Name, Prefix, Suffix,
                                 GroupScope);
        }

        #region IDefaultable Members

        public void DefaultValue()
        {
            // Description is neither reset here nor checked by IsDefault, so a group that has only
            // a description still counts as default.
            Name = string.Empty;
            Prefix = string.Empty;
            Suffix = string.Empty;
            // Local is the default scope, which IsDefault also expects.
            GroupScope = GroupScope.Local;
        }

        public bool IsDefault()
        {
            return Name == String.Empty && Prefix == String.Empty && Suffix == String.Empty && GroupScope == GroupScope.Local;
        }

        #endregion
    }
}
