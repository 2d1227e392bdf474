/*
 * Declares the Maintenance entity: a fixed Guid and name plus twenty-seven IWellKnownVariable
 * descriptors, all with zero-padded ids. They cover enabling maintenance, logon drain, scripts,
 * batching and random delays, the maintenance schedule, and a reporting mail with SMTP settings.
 * Values are assigned once in the constructor and read through get-only properties. Only
 * EnableMaintenanceVariable shares its id and key with Deployment and Imaging; the remaining ids
 * do not occur in the other entity classes here.
 */
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class Maintenance : WellKnownEntity
    {
        public override System.Guid Id { get; }

        public override string Name { get; }

        public IWellKnownVariable EnableReportingMailVariable { get; }

        public IWellKnownVariable EnableLogonDrainVariable { get; }

        public IWellKnownVariable EnableMaintenanceVariable { get; }

        public IWellKnownVariable PreshutdownScriptVariable { get; }

        public IWellKnownVariable ReportingScheduleVariable { get; }

        public IWellKnownVariable RunMaintenanceAfterFailureVariable { get; }

        public IWellKnownVariable LogonDrainTimeoutVariable { get; }

        public IWellKnownVariable MaintenanceModeVariable { get; }

        public IWellKnownVariable OnlineVerificationScriptVariable { get; }

        public IWellKnownVariable ReportingScheduleDaysVariable { get; }

        public IWellKnownVariable MaxBatchSizeVariable { get; }

        public IWellKnownVariable BatchIntervalVariable { get; }

        public IWellKnownVariable MaxRandomDelayVariable { get; }

        public IWellKnownVariable MessageToSendToUsersVariable { get; }

        public IWellKnownVariable ReportingScheduleTimeVariable { get; }

        public IWellKnownVariable ComputersToExcludeFromMaintenanceVariable { get; }

        public IWellKnownVariable ReportingMailToVariable { get; }

        public IWellKnownVariable ReportingMailFromVariable { get; }

        public IWellKnownVariable ReportingMailSubjectVariable { get; }

        public IWellKnownVariable ReportingMailSmtpVariable { get; }

        public IWellKnownVariable ReportingMailSmtpPortVariable { get; }

        public IWellKnownVariable ReportingMailSmtpCredentialsVariable { get; }

        public IWellKnownVariable ReportingMailSmtpUseSslVariable { get; }

        public IWellKnownVariable ScheduleVariable { get; }

        public IWellKnownVariable ScheduleDaysVariable { get; }

        public IWellKnownVariable ScheduleTimeVariable { get; }

        public IWellKnownVariable MaxRandomWaitTime { get; }


        /// <summary>
        /// Parameterless; each call re-parses every literal and allocates twenty-seven new Variable
        /// objects.
        /// </summary>
        public Maintenance()
        {
            // Guid.Parse throws FormatException for a malformed literal, so a typo in any id here
            // fails at construction rather than later.
            Id = System.Guid.Parse("3572102e-07be-4112-ac2c-a214179f420c");

            // This is the display string returned through the overridden base property.
            Name = "Maintenance";

            // The reporting-mail switch is declared and assigned first, although its related
            // settings come near the end of the constructor.
            EnableReportingMailVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000043"), "am_maint_reporting_enable", "Enable reporting mail");

            EnableLogonDrainVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000031"), "am_maint_drain_enable", "Enable logon drain");

            // Same id and key as Deployment.EnableDeploymentVariable and
            // Imaging.EnableAutomaticImageCreationVariable.
            EnableMaintenanceVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000001"), "am_col_plugin_enabled", "Enable maintenance");

            PreshutdownScriptVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000035"), "am_maint_pre_shutdown_script", "Pre-shutdown script");

            ReportingScheduleVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000040"), "am_maint_reporting_schedule", "Reporting schedule");

            // The key reads if_failed_enable while the property name says AfterFailure; look it up
            // by the key am_maint_if_failed_enable.
            RunMaintenanceAfterFailureVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000068"), "am_maint_if_failed_enable", "Run maintenance after failure");

            // Its description states the value is in minutes, as does MaxRandomDelayVariable's;
            // BatchIntervalVariable and MaxRandomWaitTime give no unit.
            LogonDrainTimeoutVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000032"), "am_maint_drain_time", "Logon drain time (minutes)");

            MaintenanceModeVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000033"), "am_maint_mode", "Maintenance mode");

            OnlineVerificationScriptVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000036"), "am_maint_verification_script", "Online verification script");

            ReportingScheduleDaysVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000041"), "am_maint_reporting_sch_days", "Reporting schedule days");

            // The two batch descriptors use keys without the am_maint_ prefix, unlike the rest of
            // this class.
            MaxBatchSizeVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000058"), "am_max_batch_size", "Max batch size");

            BatchIntervalVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000059"), "am_batch_interval", "Batch interval");
        
            MaxRandomDelayVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000037"), "am_maint_rnd_delay", "Max random delay (minutes)");

            MessageToSendToUsersVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000039"), "am_maint_msg", "Message to send to users");

            ReportingScheduleTimeVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000042"), "am_maint_reporting_sch_time", "Reporting schedule time");

            // Assignment order here does not follow declaration order; this does not matter,
            // because no assignment reads another property.
            ComputersToExcludeFromMaintenanceVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000034"), "am_maint_exclusions", "Computers to exclude from maintenance");

            ReportingMailToVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000044"), "am_maint_reporting_to", "Reporting mail to");

            ReportingMailFromVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000045"), "am_maint_reporting_from", "Reporting mail from");

            ReportingMailSubjectVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000046"), "am_maint_reporting_subject", "Reporting mail subject");

            ReportingMailSmtpVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000047"), "am_maint_reporting_smtp", "Reporting mail smtp");

            ReportingMailSmtpPortVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000050"), "am_maint_reporting_port", "Reporting mail smtp port");

            ReportingMailSmtpCredentialsVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000048"), "am_maint_reporting_cred", "Reporting mail smtp credentials");

            // This ends the SMTP group. It and ReportingMailTo, From, Subject, Smtp, Port and
            // Credentials all use am_maint_reporting_ keys.
            ReportingMailSmtpUseSslVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000049"), "am_maint_reporting_ssl", "Reporting mail smtp use ssl");
            
            // Schedule, ScheduleDays and ScheduleTime parallel ReportingSchedule,
            // ReportingScheduleDays and ReportingScheduleTime but are separate descriptors with
            // separate ids and keys.
            ScheduleVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000028"), "am_maint_schedule", "Schedule");

            ScheduleDaysVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000029"), "am_maint_sch_days", "Schedule days");

            ScheduleTimeVariable = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000030"), "am_maint_sch_time", "Schedule time");

            // Lacks the Variable suffix; it is distinct from MaxRandomDelayVariable by id, key and
            // description.
            MaxRandomWaitTime = new Variable(System.Guid.Parse("00000000-0000-0000-0000-000000000069"), "am_maint_max_wait_time", "Maximum random wait time");
        }
    }
}
