/*
 * Declares the Imaging entity: a fixed Guid and name plus seventeen IWellKnownVariable descriptors
 * for sealing a template machine, capturing and finalizing an image, and scheduling image builds.
 * It mixes two id schemes. Eight descriptors use zero-padded ids; two of these also appear with
 * the same keys in Deployment, and one also appears in Maintenance. The rest have their own Guids.
 * All values are set once in the constructor and exposed through get-only properties.
 */
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class Imaging : WellKnownEntity
    {
        public override System.Guid Id { get; }

        public override string Name { get; }

        public IWellKnownVariable EnableAutomaticImageCreationVariable { get; }

        public IWellKnownVariable ExecutePresealActionsVariable { get; }

        public IWellKnownVariable TemplateComputerNetbiosNameVariable { get; }

        public IWellKnownVariable SealCommandVariable { get; }

        public IWellKnownVariable SealCommandParametersVariable { get; }

        public IWellKnownVariable WaitForSealCommandVariable { get; }

        public IWellKnownVariable SealCommandExpectedReturnCodesVariable { get; }

        public IWellKnownVariable ShutdownMachineVariable { get; }

        public IWellKnownVariable CreateSnapshotAfterSealCommandVariable { get; }

        public IWellKnownVariable RemoveAmAfterFirstBootVariable { get; }

        public IWellKnownVariable ImageCaptureAction { get; }

        public IWellKnownVariable ImageFinalizationAction { get; }

        public IWellKnownVariable EnableScheduledImageBuildVariable { get; }

        public IWellKnownVariable ImageBuildStartTimeVariable { get; }

        public IWellKnownVariable ImageBuildRegularityVariable { get; }

        public IWellKnownVariable ImageBuildRecurrenceVariable { get; }

        public IWellKnownVariable ImageBuildWeekDaysVariable { get; }

        public Imaging()
        {
            Id = System.Guid.Parse("3efa9468-86b6-46a5-88e1-9c905a1226aa");

            Name = "Imaging";

            // Same id and key as Deployment.EnableDeploymentVariable and
            // Maintenance.EnableMaintenanceVariable; only the description text differs, so the
            // three properties describe one key under different labels.
            EnableAutomaticImageCreationVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000001"), "am_col_plugin_enabled", "Enable automatic image creation");

            // Same id and key as Deployment.ExecuteDeploymentActionsVariable, with a different
            // description.
            ExecutePresealActionsVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000002"), "am_pkg_plugin_enabled", "Execute pre-seal actions");

            TemplateComputerNetbiosNameVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000006"), "am_col_template", "Template computer NETBIOS name");

            SealCommandVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000007"), "am_col_sealcmd", "Seal command");

            SealCommandParametersVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-00000000001c"), "am_col_sealargs", "Seal command parameters");

            // Assigned before WaitForSealCommandVariable although declared after it; the order has
            // no effect because the assignments are independent.
            ShutdownMachineVariable = new Variable(System.Guid.Parse("5f8d3df9-b5ab-4e4d-8449-d4fb507592a2"), "am_col_imaging_shutdown", "Shutdown VM after sealing");

            WaitForSealCommandVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000061"), "am_col_waitforsealcmd", "Wait for seal command");

            SealCommandExpectedReturnCodesVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000062"), "am_col_sealcmdreturn", "Seal command expected return codes");

            CreateSnapshotAfterSealCommandVariable = new Variable(System.Guid.Parse("5533bc05-4b2a-4cf7-a301-fb4b7fe850a5"), "am_col_imaging_createsnapshot", "Create snapshot after seal command");
            
            // Declared after the snapshot setting but given a zero-padded id, like the first
            // descriptors in this constructor.
            RemoveAmAfterFirstBootVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000005"), "am_col_removeam", "Remove AM after first boot");
            
            // Neither this nor the next property carries the Variable suffix; callers reach them
            // by these exact names.
            ImageCaptureAction = new Variable(System.Guid.Parse("986a1d56-034f-4428-b2dd-4a554a16a6c7"), "am_col_img_capture_action", "Image capture action");
                        
            ImageFinalizationAction = new Variable(System.Guid.Parse("4434144d-e3ae-4eb7-8199-7964f6504e53"), "am_col_img_finalization", "Image finalization action");

            // The five scheduling descriptors from here on use am_col_scheduled_ or am_col_img_
            // keys and their own Guids.
            EnableScheduledImageBuildVariable = new Variable(System.Guid.Parse("2f77b9c7-d1c5-4469-b171-da4fbdbc329c"), "am_col_scheduled_img_build_enabled", "Enable scheduled image build");

            ImageBuildStartTimeVariable = new Variable(System.Guid.Parse("c23982a5-3b96-46e6-ba77-d50257ffa267"), "am_col_img_build_start_time", "Build start time");

            ImageBuildRegularityVariable = new Variable(System.Guid.Parse("006e4d6d-8dfd-474d-88ed-a2a6630f6d91"), "am_col_img_build_regularity", "Build regularity");

            ImageBuildRecurrenceVariable = new Variable(System.Guid.Parse("0dcb3e45-5935-464b-99d6-1390eecc5c35"), "am_col_img_build_recurrence", "Build recurrence");

            // Last assignment; each of the seventeen properties is set by the time the constructor
            // returns.
            ImageBuildWeekDaysVariable = new Variable(System.Guid.Parse("0e718dce-ccc8-468b-905a-93cb4b8a67a6"), "am_col_img_build_week_days", "Week days");
        }
    }
}
