/*
 * Declares the General Settings entity: a fixed Guid and name plus thirteen IWellKnownVariable
 * descriptors. Three of them are for package paths and grouping, and the other ten use keys ending
 * in _check. The constructor is the only place values are assigned and each property is get-only.
 * Each construction creates fresh Variable instances, so two GeneralSettings objects are built
 * from the same arguments but do not share references.
 */
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class GeneralSettings : WellKnownEntity
    {
        public override System.Guid Id { get; }

        public override string Name { get; }

        public IWellKnownVariable SoftwareMediaPathVariable { get; }

        public IWellKnownVariable SoftwareInstallLocationVariable { get; }

        public IWellKnownVariable PrimaryGroupVariable { get; }

        public IWellKnownVariable CBSRebootPendingVariable { get; }

        public IWellKnownVariable CBSRebootProgressVariable { get; }

        public IWellKnownVariable CBSPackagesPendingVariable { get; }

        public IWellKnownVariable WURebootRequiredVariable { get; }

        public IWellKnownVariable WUPostRebootReportingVariable { get; }

        public IWellKnownVariable WUServicesVariable { get; }

        public IWellKnownVariable ServerManagerRebootVariable { get; }

        public IWellKnownVariable VolatileUpdateVariable { get; }

        public IWellKnownVariable ComputerRenameVariable { get; }

        public IWellKnownVariable SCCMRebootVariable { get; }

        public GeneralSettings()
        {
            // Each entity class in this namespace parses a different id literal.
            Id = System.Guid.Parse("0008cfe0-532e-462f-99ba-4b5b16cf1754");

            Name = "General Settings";

            // The first three descriptors use zero-padded ids and am_pkg_ keys, the same scheme as
            // most of Deployment and Maintenance; none of these three ids appears in the other
            // entity classes here.
            SoftwareMediaPathVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000003"), "am_pkg_media", "Software media path");

            SoftwareInstallLocationVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000004"), "am_pkg_installdir", "Software install location");

            PrimaryGroupVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000017"), "am_pkg_pgroup", "Primary group");

            // From here on each descriptor gets a random-looking Guid and an am_..._check key, in
            // contrast to the padded ids above.
            CBSRebootPendingVariable = new Variable(System.Guid.Parse("3c8b18d4-3214-48ed-b293-e684447ce81b"), "am_cbs_reboot_pending_check", "Windows CBS reboot pending");

            CBSRebootProgressVariable = new Variable(System.Guid.Parse("fde76c42-9844-40d3-8009-a92a425baaee"), "am_cbs_reboot_progress_check", "Windows CBS reboot in progress");

            CBSPackagesPendingVariable = new Variable(System.Guid.Parse("8587ed2e-68bd-4f28-a835-9cea147de8ae"), "am_cbs_packages_pending_check", "Windows CBS pending packages");

            WURebootRequiredVariable = new Variable(System.Guid.Parse("0713ee41-1058-4e23-8388-8323a49227ac"), "am_wu_reboot_required_check", "Windows Update reboot required");

            WUPostRebootReportingVariable = new Variable(System.Guid.Parse("71053832-510e-46bf-a3ee-33e1ce983587"), "am_wu_post_reboot_reporting_check", "Windows Update post reboot reporting");

            WUServicesVariable = new Variable(System.Guid.Parse("18f9dc12-fc60-44fe-8c7c-4cd178162b3d"), "am_wu_services_check", "Windows Update pending services");

            ServerManagerRebootVariable = new Variable(System.Guid.Parse("34c695ad-3134-4bb8-98c2-841131ce404b"), "am_server_manager_reboot_check", "Windows Server Manager reboot attempts");

            VolatileUpdateVariable = new Variable(System.Guid.Parse("8f13e4c4-aee9-4263-bba5-b9633108e30c"), "am_volatile_update_check", "Volatile Updates");

            ComputerRenameVariable = new Variable(System.Guid.Parse("e802818e-c74c-424e-9360-020c5eb00150"), "am_computer_rename_check", "Pending computer rename");

            // This is the last assignment. Adding a descriptor means declaring a get-only property
            // above and assigning it in this constructor, because a get-only auto-property can be
            // set nowhere else except its initializer.
            SCCMRebootVariable = new Variable(System.Guid.Parse("a103699d-5170-4a45-9f32-c85e02def311"), "am_sccm_reboot_check", "Pending SCCM reboot");
        }
    }
}
