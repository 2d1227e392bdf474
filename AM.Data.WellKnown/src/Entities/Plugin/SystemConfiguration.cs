/*
 * Describes the System Configuration plugin: a constant Guid, the name System Configuration, and
 * twelve get-only variable descriptors set once in the constructor. Each descriptor is built from
 * a Guid, an am_-prefixed name and a label; the am_col_ names cover collection OU, renaming,
 * auto-add and scheduling settings, and the am_pkg_ names carry the execute labels. As in the
 * other plugin classes, the enable and execute descriptors reuse shared Guids and names.
 */
using AM.Data.WellKnown.Interfaces;
using System;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class SystemConfiguration : WellKnownEntity
    {
        public override Guid Id { get; }
        public override string Name { get; }
        public IWellKnownVariable AutoCreateCollectionOuVariable { get; }
        public IWellKnownVariable AutoaddUnknownComputersVariable { get; }
        public IWellKnownVariable EnableSystemConfigurationVariable { get; }
        public IWellKnownVariable ExecuteSystemConfigurationActionsVariable { get; }
        public IWellKnownVariable AutoMoveComputersToOuVariable { get; }
        public IWellKnownVariable AutorenameComputersVariable { get; }
        public IWellKnownVariable EnableBackgroundConfigurationVariable { get; }
        public IWellKnownVariable ExecuteActionsWhileUsersOnlineVariable { get; }
        public IWellKnownVariable CollectionOuPathVariable { get; }
        /// <summary>
        /// The three background-configuration descriptors are independent of each other: two use
        /// am_col_ names (enableschedule, scheduletimer) and one uses an am_pkg_ name (scheduled),
        /// each with its own Guid.
        /// </summary>
        public IWellKnownVariable ConfigurationScheduleIntervalVariable { get; }
        public IWellKnownVariable CustomRenameScriptVariable { get; }
        public IWellKnownVariable ExecuteActionsDuringBackgroundConfigVariable { get; }

        public SystemConfiguration() : base()
        {
            Id = Guid.Parse("6952e8c1-459a-4ed3-b4ec-2506575e2069");
            Name = "System Configuration";
            // Assignments follow declaration order, not Guid order; every property is set exactly
            // once here, since get-only auto-properties cannot be set after the constructor
            // returns.
            AutoCreateCollectionOuVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000000c"),
                "am_col_createou",
                "Auto create collection OU"
            );
            AutoaddUnknownComputersVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000022"),
                "am_col_autoadd",
                "Autoadd unknown computers"
            );
            // Same Guid and name as the enable variables of the other plugins; the label is the
            // only per-plugin part.
            EnableSystemConfigurationVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000001"),
                "am_col_plugin_enabled",
                "Enable system configuration"
            );
            ExecuteSystemConfigurationActionsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000002"),
                "am_pkg_plugin_enabled",
                "Execute system configuration actions"
            );
            AutoMoveComputersToOuVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000000e"),
                "am_col_movecomputers",
                "Auto move computers to OU"
            );
            AutorenameComputersVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000020"),
                "am_col_autorename",
                "Autorename computers"
            );
            EnableBackgroundConfigurationVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000000f"),
                "am_col_enableschedule",
                "Enable background configuration"
            );
            ExecuteActionsWhileUsersOnlineVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000000a"),
                "am_pkg_dynconf",
                "Execute actions while users online"
            );
            // Sits with AutoCreateCollectionOuVariable and AutoMoveComputersToOuVariable, whose
            // am_col_createou and am_col_movecomputers names and Guids neighbour this one's
            // am_col_ou.
            CollectionOuPathVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000000d"),
                "am_col_ou",
                "Collection OU path"
            );
            ConfigurationScheduleIntervalVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000010"),
                "am_col_scheduletimer",
                "Configuration schedule interval"
            );
            // Named am_col_renamescript, next to AutorenameComputersVariable (am_col_autorename);
            // the two are distinct descriptors.
            CustomRenameScriptVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000021"),
                "am_col_renamescript",
                "Custom rename script"
            );
            ExecuteActionsDuringBackgroundConfigVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000000b"),
                "am_pkg_scheduled",
                "Execute actions during background config"
            );
        }
    }
}
