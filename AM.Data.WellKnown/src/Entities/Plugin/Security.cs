/*
 * Describes the Security plugin as a fixed entity: a constant Guid and display name, plus ten
 * get-only variable descriptors built once in the constructor. Each descriptor pairs a Guid, an
 * am_-prefixed name string and a readable label, and none can be replaced after construction. The
 * enable and execute pair reuses the same Guids and names as the other plugin classes, so only the
 * owning entity tells them apart.
 */
using AM.Data.WellKnown.Interfaces;
using System;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class Security : WellKnownEntity
    {
        /// <summary>
        /// Overrides the base members with get-only auto-properties, so their values can only be
        /// assigned in the constructor below.
        /// </summary>
        public override Guid Id { get; }
        public override string Name { get; }
        /// <summary>
        /// Not to be confused with the plural AutoCreatePrimaryGroupsVariable on the next line: the
        /// two differ in Guid, in prefix (am_pkg_ versus am_col_) and in label.
        /// </summary>
        public IWellKnownVariable AutoCreatePrimaryGroupVariable { get; }
        public IWellKnownVariable AutoCreatePrimaryGroupsVariable { get; }
        public IWellKnownVariable EnableSecurityVariable { get; }
        public IWellKnownVariable ExecuteSecurityActionsVariable { get; }
        public IWellKnownVariable SecurityGroupsOuPathVariable { get; }
        public IWellKnownVariable AutoSecureInstallFolderVariable { get; }
        public IWellKnownVariable GroupScopeVariable { get; }
        public IWellKnownVariable GroupsDescriptionVariable { get; }
        public IWellKnownVariable GroupsPrefixVariable { get; }
        public IWellKnownVariable GroupsSuffixVariable { get; }

        public Security() : base()
        {
            // Guid.Parse runs on each construction, but the literal is constant, so every instance
            // gets an equal Id.
            Id = Guid.Parse("896667bf-44d2-4d4d-aeb3-4ece60dfe264");
            Name = "Security";
            AutoCreatePrimaryGroupVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000001b"),
                "am_pkg_createpgroup",
                "Autocreate primary group"
            );
            AutoCreatePrimaryGroupsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000001a"),
                "am_col_createpgroups",
                "Autocreate primary groups"
            );
            // Same Guid and name as the enable variables of Shortcuts, SystemConfiguration and
            // UserEnvironment; only the label is specific to Security.
            EnableSecurityVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000001"),
                "am_col_plugin_enabled",
                "Enable security"
            );
            ExecuteSecurityActionsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000002"),
                "am_pkg_plugin_enabled",
                "Execute security actions"
            );
            SecurityGroupsOuPathVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000013"),
                "am_col_gou",
                "Security groups OU path"
            );
            AutoSecureInstallFolderVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000011"),
                "am_pkg_autosecure",
                "Autosecure install folder"
            );
            GroupScopeVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000019"),
                "am_col_gscope",
                "Group scope"
            );
            GroupsDescriptionVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000024"),
                "am_col_gdescription",
                "Groups description"
            );
            GroupsPrefixVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000014"),
                "am_col_gprefix",
                "Groups prefix"
            );
            GroupsSuffixVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000018"),
                "am_col_gsuffix",
                "Groups suffix"
            );
        }
    }
}
