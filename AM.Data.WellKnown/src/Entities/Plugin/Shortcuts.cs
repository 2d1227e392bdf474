/*
 * Describes the Shortcuts plugin: a constant Guid and name plus eighteen get-only variable
 * descriptors, each created in the constructor from a Guid, an am_-prefixed name and a label. The
 * names fall into groups by prefix: am_col_ and am_pkg_ for the switches shared with other
 * plugins, am_rds_ for RDS RemoteApp settings, am_xa_ for XenApp settings and am_view_ for View
 * publishing. Nothing is computed; the class only bundles these constants under one entity.
 */
using AM.Data.WellKnown.Interfaces;
using System;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class Shortcuts : WellKnownEntity
    {
        public override Guid Id { get; }
        public override string Name { get; }
        /// <summary>
        /// Shares its Guid and name with the enable variables of the other plugin classes; the
        /// label here is what marks it as the shortcut switch.
        /// </summary>
        public IWellKnownVariable EnableShortcutsVariable { get; }
        public IWellKnownVariable EnablePublishingToStartMenuVariable { get; }
        public IWellKnownVariable EnablePublishingToDesktopVariable { get; }
        public IWellKnownVariable ExecuteShortcutsActionsVariable { get; }
        public IWellKnownVariable ManagementConsoleFolderVariable { get; }
        public IWellKnownVariable EnableRdsRemoteAppPublishingVariable { get; }
        public IWellKnownVariable ForceUpdateRemoteAppVariable { get; }
        public IWellKnownVariable ReceiverWebAccessFolderVariable { get; }
        public IWellKnownVariable EnableXenAppXenDesktopPublishingVariable { get; }
        /// <summary>
        /// RDS variant; PublishXenAppFiletypeAssociationsVariable further down is a separate
        /// descriptor with its own Guid and an am_xa_ name.
        /// </summary>
        public IWellKnownVariable PublishRdsFiletypeAssociationsVariable { get; }
        public IWellKnownVariable EnableViewApplicationPublishingVariable { get; }
        public IWellKnownVariable PublishInRdsWebAccessVariable { get; }
        /// <summary>
        /// Despite the generic property name, the variable it holds is named
        /// am_rds_publish_cmd_args, in the RDS group.
        /// </summary>
        public IWellKnownVariable CommandLineArgumentsVariable { get; }
        public IWellKnownVariable AddToClientDesktopVariable { get; }
        public IWellKnownVariable AddToClientStartMenuVariable { get; }
        public IWellKnownVariable CpuPriorityVariable { get; }
        public IWellKnownVariable PublishXenAppFiletypeAssociationsVariable { get; }
        public IWellKnownVariable WaitForPrinterCreationVariable { get; }

        public Shortcuts() : base()
        {
            // The plugin Id is parsed from a constant literal, so all instances compare equal on
            // Id even though each builds its own variable objects.
            Id = Guid.Parse("a28d9155-af9a-4f2a-81f1-c85fef611a21");
            Name = "Shortcuts";
            EnableShortcutsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000001"),
                "am_col_plugin_enabled",
                "Enable shortcuts"
            );
            EnablePublishingToStartMenuVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000002b"),
                "am_col_enable_startmenu_publish",
                "Enable publishing to startmenu"
            );
            EnablePublishingToDesktopVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-00000000002a"),
                "am_col_enable_desktop_publish",
                "Enable publishing to desktop"
            );
            ExecuteShortcutsActionsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000002"),
                "am_pkg_plugin_enabled",
                "Execute shortcut actions"
            );
            ManagementConsoleFolderVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000053"),
                "am_xa_folderpath",
                "Management console folder"
            );
            // The RDS settings below (force update, filetype associations, WebAccess, command line
            // arguments) carry the am_rds_ prefix and are interleaved with the am_xa_ ones rather
            // than grouped together.
            EnableRdsRemoteAppPublishingVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000060"),
                "am_rds_publish",
                "Enable RDS RemoteApp publishing"
            );
            ForceUpdateRemoteAppVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000023"),
                "am_rds_autofix",
                "Force update RemoteApp"
            );
            ReceiverWebAccessFolderVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000052"),
                "am_xa_clientfolder",
                "Receiver/webaccess folder"
            );
            // Grouped by prefix with ManagementConsoleFolder, ReceiverWebAccessFolder,
            // AddToClientDesktop, AddToClientStartMenu, CpuPriority,
            // PublishXenAppFiletypeAssociations and WaitForPrinterCreation, which all use am_xa_
            // names.
            EnableXenAppXenDesktopPublishingVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000061"),
                "am_xa_publishing",
                "Enable XenApp/XenDesktop publishing"
            );
            PublishRdsFiletypeAssociationsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000025"),
                "am_rds_publishFTE",
                "Publish Filetype associations"
            );
            EnableViewApplicationPublishingVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000067"),
                "am_view_publish",
                "Enable View application publishing"
            );
            PublishInRdsWebAccessVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000026"),
                "am_rds_showWA",
                "Publish in RDS WebAccess"
            );
            CommandLineArgumentsVariable = new Variable(
                Guid.Parse("1fda54bf-c932-4091-b7bf-cd3067d9b57f"),
                "am_rds_publish_cmd_args",
                "Command line arguments"
            );
            AddToClientDesktopVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000057"),
                "am_xa_addtodesktop",
                "Add to client desktop"
            );
            AddToClientStartMenuVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000056"),
                "am_xa_addtostartmenu",
                "Add to client start menu"
            );
            CpuPriorityVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000054"),
                "am_xa_cpu_prio",
                "CPU priority"
            );
            // Its label differs from the RDS filetype label only by letter case and a trailing
            // space, so match these two by Guid or name rather than by label.
            PublishXenAppFiletypeAssociationsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000058"),
                "am_xa_publishFTE",
                "Publish FileType associations "
            );
            WaitForPrinterCreationVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000051"),
                "am_xa_waitforprinter",
                "Wait for printer creation"
            );
        }
    }
}
