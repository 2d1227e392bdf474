/*
 * Builds a fixed catalogue of action item templates, each pairing a hard-coded Guid with a display
 * name. The constructor creates one Entity per template and stores it in its own property. The
 * SCCM install slot is the exception: it holds a SccmInstall object made by that class's own
 * constructor. WellKnown keeps one static instance of this class, so everything read through
 * WellKnown.ActionItemTemplates is the same set of objects. An extra instance built with new holds
 * separate objects that carry the same Ids.
 */
using System;
using AM.Data.WellKnown.Entities.ActionItemTemplate;
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities
{
    /// <summary>
    /// The properties have public setters, so any code holding an instance can swap an entry after
    /// construction. Through the static WellKnown instance, such a swap is seen by every later
    /// reader.
    /// </summary>
    public class ActionItemTemplates
    {
        /// <summary>
        /// Each Guid.Parse runs every time this constructor runs. A malformed literal throws
        /// FormatException here, and when reached through the WellKnown static initializer it
        /// surfaces as a TypeInitializationException on first access. The assignments are
        /// independent of each other, so their order only decides which parse fails first.
        /// </summary>
        public ActionItemTemplates()
        {
            // Neither Entity nor WellKnownEntity overrides Equals, so two Entity objects with the
            // same Id compare unequal by reference. Compare the Id property when matching a stored
            // template against one of these entries.
            ApplyFolderPermissionsTemplate = new Entity(Guid.Parse("01c77012-e874-4a99-ac91-b405f76c0d82"), "Apply Folder Permissions");
            MspInstallTemplate = new Entity(Guid.Parse("1519ad73-fa27-4ccd-bcf9-a20936d1249b"), "MSP Install");
            // Direct and import variants, such as this one and Copy Folder (import), are separate
            // entries with distinct Guids and names that differ only in the suffix.
            CopyFolderDirectTemplate = new Entity(Guid.Parse("176fd7ac-0024-4d3d-8599-98af9ba28989"), "Copy Folder (direct)");
            EnableWindowsFeatureTemplate = new Entity(Guid.Parse("1f82da8e-492e-44e0-897f-b2d589f97d9d"), "Enable windows feature");
            CreateOdbcDsnTemplate = new Entity(Guid.Parse("200e2a35-158a-4199-9d89-97294951d44a"), "Create ODBC DSN");
            ServiceStartTemplate = new Entity(Guid.Parse("276fcb91-fa4b-42f1-abeb-8f69e5853c8d"), "Service start");
            NestSecurityGroupTemplate = new Entity(Guid.Parse("2a0af0f5-c697-49e7-9ab1-f291bb1c7b53"), "Nest Security Group");
            InstallTrueTypeFontTemplate = new Entity(Guid.Parse("345587d0-73ea-4a49-8ec0-f56fbc0692e9"), "Install True Type Font");
            MsuInstallTemplate = new Entity(Guid.Parse("36747ab6-d405-48da-99de-eead8a53aee2"), "MSU Install");
            CopyFileDirectTemplate = new Entity(Guid.Parse("3b2c1c1c-988a-4d72-bc23-7ede772c6dd2"), "Copy File (direct)");
            WaitForFileTemplate = new Entity(Guid.Parse("3e1ec2e4-ac9e-4074-9e3b-f5e83d4563b0"), "Wait for file");
            MapNetworkPrinterTemplate = new Entity(Guid.Parse("3e9997b5-e542-4ceb-8d2e-937e3dbd47ed"), "Map Network Printer");
            WaitForRemoteServiceTemplate = new Entity(Guid.Parse("4070c8ef-9dc8-4540-b05f-f972c552fbac"), "Wait for remote Service");
            // This is the only entry built here without a literal Guid and name; whatever identity
            // it carries comes from the SccmInstall constructor. The property keeps the concrete
            // SccmInstall type, so callers reach its own members without a cast.
            SccmInstallTemplate = new SccmInstall();
            ShareFolderTemplate = new Entity(Guid.Parse("4e4e0f9c-056a-40b8-86f0-93b452e26826"), "Share Folder");
            MapNetworkDriveTemplate = new Entity(Guid.Parse("512bd81d-96ab-4c3c-8e9a-3ffbc2ac6846"), "Map Network Drive");
            RegistryImportDirectTemplate = new Entity(Guid.Parse("6296c723-249e-41ad-8a3e-0f3a7321a3e8"), "Registry Import (direct)");
            MsiInstallTemplate = new Entity(Guid.Parse("6b14f7ce-7a55-4076-8ce2-c658b002ea78"), "MSI Install");
            CreateSecurityGroupTemplate = new Entity(Guid.Parse("6c15e425-c527-40a5-b6bc-abfd85457a07"), "Create Security Group");
            ExternalProcessTemplate = new Entity(Guid.Parse("716aff86-17b8-4120-a08f-d8527f1bb605"), "External process");
            CreateShortcutTemplate = new Entity(Guid.Parse("781d2b2e-da84-437e-8374-fa95bd629551"), "Create Shortcut");
            MsiUninstallPathTemplate = new Entity(Guid.Parse("84bac170-c475-4440-a4eb-a86e85943ebd"), "MSI Uninstall (Path)");
            CreateScheduledTaskTemplate = new Entity(Guid.Parse("89cb6f2d-c62b-42d3-99ff-7b40a39859b6"), "Create Scheduled Task");
            CopyFileImportTemplate = new Entity(Guid.Parse("8bbde9f4-0fdb-4946-a64a-2ea6aa64d320"), "Copy File (import)");
            SetEnvironmentVariableTemplate = new Entity(Guid.Parse("8cb3b4e5-c948-40ff-ad1a-77514e2c781f"), "Set environment variable");
            ApplyRegistryPermissionsTemplate = new Entity(Guid.Parse("95fc9a1e-6390-4c91-ab90-9081ed1ba506"), "Apply Registry Permissions");
            ServiceStopTemplate = new Entity(Guid.Parse("97d07d66-ca47-41b1-a170-32d956ba0ae3"), "Service stop");
            RegistryImportImportTemplate = new Entity(Guid.Parse("9ec45a24-0224-46bf-809c-923255b349f8"), "Registry Import (import)");
            RebootTemplate = new Entity(Guid.Parse("a588c918-cf1e-4ab2-9118-f407c3725ee2"), "Reboot");
            WaitForPortTemplate = new Entity(Guid.Parse("c21f8de5-4fba-4711-a4b7-1821d45a830f"), "Wait for port");
            RegistryAppendStringTemplate = new Entity(Guid.Parse("c2e76a17-58f1-4662-8524-21b6ccf5d3ba"), "Registry Append String");
            CopyFolderImportTemplate = new Entity(Guid.Parse("c40590c5-9465-4663-86ae-2caedd2f345b"), "Copy Folder (import)");
            CreateWeblinkShortcutTemplate = new Entity(Guid.Parse("c7b133a3-13d7-4ff8-bcb9-3e7b565447aa"), "Create Weblink Shortcut");
            RemoveFileFolderTemplate = new Entity(Guid.Parse("cb03bfc1-5bcb-4911-82de-d9d18490cd7b"), "Remove File/Folder");
            FileTypeAssociationTemplate = new Entity(Guid.Parse("cc68a360-3a6c-424c-9e47-11deec3bfcd7"), "FileType Association");
            MsiInstallTableTemplate = new Entity(Guid.Parse("d05821e2-a161-4787-a9dd-f1ca878d2c9d"), "MSI Install (Table)");
            CustomScriptDirectTemplate = new Entity(Guid.Parse("df452645-3e6e-4025-ab9e-f5c26b49592e"), "Custom Script (direct)");
            CreateFolderTemplate = new Entity(Guid.Parse("e25cce01-0ac1-4d06-86df-4ef2cce00d9c"), "Create Folder");
            ServiceConfigurationTemplate = new Entity(Guid.Parse("e9f94f02-5c00-4cfd-b692-f6e77549308e"), "Service config");
            CustomScriptImportTemplate = new Entity(Guid.Parse("ef79b18e-054e-4338-aed7-5bc1b85bb6d7"), "Custom Script (import)");
            ApplyFilePermissionsTemplate = new Entity(Guid.Parse("f9d853f6-8648-4142-8cdf-1c0c4396f1f5"), "Apply File Permissions");
            // The two rename entries come after the run above, which is in ascending Guid order;
            // where they sit affects nothing but construction order.
            RenameFolderTemplate = new Entity(Guid.Parse("030ee455-cc2a-42d0-a6bb-ad280bc3d8e6"), "Rename Folder");
            RenameFileTemplate = new Entity(Guid.Parse("74cb0bdb-ecd8-4243-b0ab-b28ff0ce7ca8"), "Rename File");
        }

        /// <summary>
        /// Apart from SccmInstallTemplate, these properties are typed as IWellKnownEntity, so
        /// readers see only the interface's members and need a cast to reach Entity. The
        /// declaration order differs from the constructor's assignment order, and the class exposes
        /// no enumeration, so neither order can be seen through its own members.
        /// </summary>
        public IWellKnownEntity EnableWindowsFeatureTemplate { get; set; }
        public IWellKnownEntity ServiceStartTemplate { get; set; }
        public IWellKnownEntity CreateOdbcDsnTemplate { get; set; }
        public IWellKnownEntity NestSecurityGroupTemplate { get; set; }
        public IWellKnownEntity InstallTrueTypeFontTemplate { get; set; }
        public IWellKnownEntity MsuInstallTemplate { get; set; }
        public IWellKnownEntity CopyFileDirectTemplate { get; set; }
        public IWellKnownEntity WaitForFileTemplate { get; set; }
        public IWellKnownEntity MapNetworkPrinterTemplate { get; set; }
        public IWellKnownEntity WaitForRemoteServiceTemplate { get; set; }
        public SccmInstall SccmInstallTemplate { get; set; }
        public IWellKnownEntity ShareFolderTemplate { get; set; }
        public IWellKnownEntity MapNetworkDriveTemplate { get; set; }
        public IWellKnownEntity RegistryImportDirectTemplate { get; set; }
        public IWellKnownEntity CreateSecurityGroupTemplate { get; set; }
        public IWellKnownEntity MsiInstallTemplate { get; set; }
        public IWellKnownEntity ExternalProcessTemplate { get; set; }
        public IWellKnownEntity CreateShortcutTemplate { get; set; }
        public IWellKnownEntity MsiUninstallPathTemplate { get; set; }
        public IWellKnownEntity CreateScheduledTaskTemplate { get; set; }
        public IWellKnownEntity CopyFileImportTemplate { get; set; }
        public IWellKnownEntity SetEnvironmentVariableTemplate { get; set; }
        public IWellKnownEntity RegistryImportImportTemplate { get; set; }
        public IWellKnownEntity WaitForPortTemplate { get; set; }
        public IWellKnownEntity RebootTemplate { get; set; }
        public IWellKnownEntity ApplyRegistryPermissionsTemplate { get; set; }
        public IWellKnownEntity ServiceStopTemplate { get; set; }
        public IWellKnownEntity RegistryAppendStringTemplate { get; set; }
        public IWellKnownEntity RemoveFileFolderTemplate { get; set; }
        public IWellKnownEntity FileTypeAssociationTemplate { get; set; }
        public IWellKnownEntity MsiInstallTableTemplate { get; set; }
        public IWellKnownEntity CreateWeblinkShortcutTemplate { get; set; }
        public IWellKnownEntity CopyFolderImportTemplate { get; set; }
        public IWellKnownEntity CreateFolderTemplate { get; set; }
        public IWellKnownEntity CustomScriptDirectTemplate { get; set; }
        public IWellKnownEntity CopyFolderDirectTemplate { get; set; }
        public IWellKnownEntity ServiceConfigurationTemplate { get; set; }
        public IWellKnownEntity CustomScriptImportTemplate { get; set; }
        public IWellKnownEntity ApplyFilePermissionsTemplate { get; set; }
        public IWellKnownEntity MspInstallTemplate { get; set; }
        public IWellKnownEntity ApplyFolderPermissionsTemplate { get; set; }
        public IWellKnownEntity RenameFolderTemplate { get; set; }
        public IWellKnownEntity RenameFileTemplate { get; set; }
    }
}
