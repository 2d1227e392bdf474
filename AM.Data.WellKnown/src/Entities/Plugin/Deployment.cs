/*
 * Describes one fixed entity as a WellKnownEntity: a hard-coded Guid and display name plus a set
 * of IWellKnownVariable descriptors. Each descriptor is built from a constant Guid, an
 * am_-prefixed key and a readable description. All values are set once in the parameterless
 * constructor and exposed through get-only properties, so an instance never changes after
 * construction and callers only read from it.
 */
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class Deployment : WellKnownEntity
    {
        /// <summary>
        /// Overrides the base member; the value comes only from the constructor, since a get-only
        /// auto-property has no setter.
        /// </summary>
        public override System.Guid Id { get; }

        public override string Name { get; }

        public IWellKnownVariable AutoinstallWuVariable { get; }

        public IWellKnownVariable EnableDeploymentVariable { get; }

        public IWellKnownVariable ExecuteDeploymentActionsVariable { get; }

        public IWellKnownVariable ForceRebootAfterDeploymentVariable { get; }

        public IWellKnownVariable IsThisDynamicPackageVariable { get; }

        public IWellKnownVariable ManageWuServiceVariable { get; }

        public IWellKnownVariable IncludeRecommendedUpdatesVariable { get; }

        public IWellKnownVariable IncludeOtherUpdatesVariable { get; }

        public IWellKnownVariable EnableMicrosoftUpdateVariable { get; }

        public IWellKnownVariable ExcludedKbNumbersVariable { get; }

        public IWellKnownVariable WindowsUpdatesTiming { get; }


        public Deployment()
        {
            // Guid.Parse on a constant literal; a malformed literal would throw FormatException
            // here, on every construction.
            Id = System.Guid.Parse("2933a65d-1b32-4600-b288-325fa550f2f4");

            Name = "Deployment";

            AutoinstallWuVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-00000000001d"), "am_wua_enabled", "Autoinstall windows updates");

            // The same id and key appear for EnableAutomaticImageCreationVariable in Imaging and
            // EnableMaintenanceVariable in Maintenance, so changing either one here makes them
            // differ across those entities.
            EnableDeploymentVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000001"), "am_col_plugin_enabled", "Enable deployment");

            // Shares its id and key with ExecutePresealActionsVariable in Imaging.
            ExecuteDeploymentActionsVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000002"), "am_pkg_plugin_enabled", "Execute deployment actions");

            ForceRebootAfterDeploymentVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000008"), "am_col_forcereboot", "Force reboot after deployment");

            IsThisDynamicPackageVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000009"), "am_pkg_isdynamic", "Is this a dynamic package");

            ManageWuServiceVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000027"), "am_wua_manage_service", "Manage Windows updates service");

            IncludeRecommendedUpdatesVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-00000000001e"), "am_wua_recommended", "Include recommended updates");

            IncludeOtherUpdatesVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-00000000001f"), "am_wua_other", "Include other updates");

            EnableMicrosoftUpdateVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000065"), "am_wua_ms_update", "Enable Microsoft update");

            ExcludedKbNumbersVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000064"), "am_wua_kb_exclusions", "Excluded KB numbers");

            // Callers reach this descriptor as WindowsUpdatesTiming, without the Variable suffix
            // the other properties use.
            WindowsUpdatesTiming = new Variable(System.Guid.Parse("e90e90ac-0e42-41b8-9f75-bd1e94d847b1"), "am_wua_update_timing_option", "Determines when to run windows updates");
        }
    }
}
