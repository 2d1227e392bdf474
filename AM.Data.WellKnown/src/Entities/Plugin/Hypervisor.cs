/*
 * Declares the Hypervisor entity: a fixed Guid and name plus twenty-four IWellKnownVariable
 * descriptors covering connection details, VM creation options, AD settings and update settings.
 * Every descriptor has a non-padded Guid, and all keys but two start with am_col_hyperv_.
 * Properties are get-only and filled once in the constructor. The assignment order there differs
 * from the declaration order, which is harmless because each assignment is independent.
 */
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class Hypervisor : WellKnownEntity
    {
        public override System.Guid Id { get; }

        public override string Name { get; }

        public IWellKnownVariable ServerUrlVariable { get; }

        /// <summary>
        /// Declared second but assigned last in the constructor; it is still set before the
        /// constructor returns, so callers never see it null.
        /// </summary>
        public IWellKnownVariable ServerAcceptAllCertificatesVariable { get; }

        public IWellKnownVariable CredentialsVariable { get; }

        public IWellKnownVariable HostNameVariable { get; }

        public IWellKnownVariable NetworkNameVariable { get; }

        public IWellKnownVariable CreateVmFromOptionVariable { get; }

        public IWellKnownVariable VirtualDiskNameVariable { get; }

        public IWellKnownVariable GuestOperatingSystemNameVariable { get; }

        public IWellKnownVariable GuestOperatingSystemFirmwareVariable { get; }

        public IWellKnownVariable EfiSecureBootVariable { get; }

        public IWellKnownVariable TemplateNameVariable { get; }

        public IWellKnownVariable StorageNameVariable { get; }

        public IWellKnownVariable VmCpuConfigurationVariable { get; }

        public IWellKnownVariable VmMemoryConfigurationVariable { get; }

        public IWellKnownVariable LocalAdminCredentialsVariable { get; }

        public IWellKnownVariable VmNameVariable { get; }

        /// <summary>
        /// Its key, am_col_image_path, drops the hyperv segment the neighbouring keys carry.
        /// </summary>
        public IWellKnownVariable ImageLocation { get; }

        public IWellKnownVariable AdCredentialsConfigVariable { get; }

        public IWellKnownVariable AdDomainConfigVariable { get; }

        public IWellKnownVariable EnableWindowsUpdatesVariable { get; }

        /// <summary>
        /// Distinct from Deployment.IncludeRecommendedUpdatesVariable: the property name is the
        /// same but the id and key differ, so the two are separate descriptors.
        /// </summary>
        public IWellKnownVariable IncludeRecommendedUpdatesVariable { get; }

        public IWellKnownVariable IncludeMicrosoftUpdatesVariable { get; }

        /// <summary>
        /// Likewise distinct from Deployment.IncludeOtherUpdatesVariable by id and key.
        /// </summary>
        public IWellKnownVariable IncludeOtherUpdatesVariable { get; }

        /// <summary>
        /// Its key, am_hyperv_max_sim_deployments, lacks the col segment that the other keys here
        /// have.
        /// </summary>
        public IWellKnownVariable MaxSimultaneousDeployments { get; }

        /// <summary>
        /// Parameterless, so the type is created with new Hypervisor(); every call repeats all
        /// Guid.Parse calls and allocates new Variable objects.
        /// </summary>
        public Hypervisor()
        {
            Id = System.Guid.Parse("72a221b0-c897-47a5-af46-5e6e063b552e");

            Name = "Hypervisor";

            // Each Variable gets its own Guid here; none of the zero-padded ids shared by
            // Deployment, Imaging and Maintenance is used in this class.
            ServerUrlVariable = new Variable(System.Guid.Parse("20fd1bd9-06de-4f60-96c4-a0e376b009cc"), "am_col_hyperv_url", "Url");

            // CredentialsVariable, LocalAdminCredentialsVariable and AdCredentialsConfigVariable
            // are three separate descriptors with separate ids and keys.
            CredentialsVariable = new Variable(System.Guid.Parse("e0df5659-fcfd-4fa3-bcea-6056849d4412"), "am_col_hyperv_cred", "Credentials");

            HostNameVariable = new Variable(System.Guid.Parse("0858fb8d-1990-4dc0-a11a-28a4b00d0f62"), "am_col_hyperv_host", "Host Name");

            NetworkNameVariable = new Variable(System.Guid.Parse("d0de3afa-e4c7-411b-be19-899db6ad62d2"), "am_col_hyperv_netw_name", "Network Name");

            CreateVmFromOptionVariable = new Variable(System.Guid.Parse("9add8911-1180-4879-b7e4-d4cdf079c660"), "am_col_hyperv_create_vm_from_option", "Create VM from");

            VirtualDiskNameVariable = new Variable(System.Guid.Parse("2109f7e8-d840-4aeb-afff-b47b8392e069"), "am_col_hyperv_virtual_disk_name", "Virtual Disk Name");

            GuestOperatingSystemNameVariable = new Variable(System.Guid.Parse("4e7e3965-f785-4810-acff-8d3adfcbc410"), "am_col_hyperv_guest_os_name", "Guest OS Name");

            GuestOperatingSystemFirmwareVariable = new Variable(System.Guid.Parse("98dfbfd9-faf7-4230-8891-ecfcca10e5b4"), "am_col_hyperv_vm_firmware", "Guest OS Firmware");

            EfiSecureBootVariable = new Variable(System.Guid.Parse("3a7215fd-5f2f-4c53-9997-cbaa517430ad"), "am_col_hyperv_efi_secure_boot_enabled", "Enable EFI Secure Boot");

            TemplateNameVariable = new Variable(System.Guid.Parse("0134a5a2-a82d-4ee5-acba-7226b55a40f1"), "am_col_hyperv_templ_name", "Template Name");

            StorageNameVariable = new Variable(System.Guid.Parse("2537934f-58c6-4a19-aea8-150aaaf5a978"), "am_col_hyperv_stor_name", "Storage Name");

            VmCpuConfigurationVariable = new Variable(System.Guid.Parse("7c7498ff-5b3d-4ae3-9399-8edafca7dd86"), "am_col_hyperv_vm_cpu_cfg", "VM CPU configuration");

            VmMemoryConfigurationVariable = new Variable(System.Guid.Parse("91c352a7-2951-4113-aab2-9d287d241a56"), "am_col_hyperv_vm_mem_cfg", "VM memory configuration");

            LocalAdminCredentialsVariable = new Variable(System.Guid.Parse("d05b2936-0929-4055-a705-2edb652ac536"), "am_col_hyperv_local_admin_cred", "Local admin credentials");

            VmNameVariable = new Variable(System.Guid.Parse("bb69be1d-dd0a-4507-b96c-fb44e3ed65fd"), "am_col_hyperv_vm_name", "VM Name");

            ImageLocation = new Variable(System.Guid.Parse("0d658fce-c0c0-4bdc-a19d-b1f81bdfd6aa"), "am_col_image_path", "Image location");

            AdCredentialsConfigVariable = new Variable(System.Guid.Parse("c5005635-eb33-49c9-bd0e-e17c94d6847f"), "am_col_hyperv_ad_credentials", "AD Config Credentials");

            // The literal mixes upper and lower case; Guid.Parse ignores case, so it yields the
            // same Guid as the all-lowercase form 40e2d860-6ea8-4524-92ee-903ffd9cc9a1.
            AdDomainConfigVariable = new Variable(System.Guid.Parse("40E2d860-6ea8-4524-92ee-903ffd9cc9a1"), "am_col_hyperv_ad_domain", "AD Config Domain FQDN");

            EnableWindowsUpdatesVariable = new Variable(System.Guid.Parse("e65ced5b-4d56-4882-83d3-e24348d34867"), "am_col_hyperv_win_update_enable", "Enable windows updates");

            IncludeRecommendedUpdatesVariable = new Variable(System.Guid.Parse("c63f122a-e428-42b9-b7c3-d0848d631af6"), "am_col_hyperv_win_update_recommended", "Include recommended updates");

            IncludeMicrosoftUpdatesVariable = new Variable(System.Guid.Parse("f9d5b3b4-72ce-4199-9fd0-440323f5eed4"), "am_col_hyperv_win_update_microsoft", "Include Microsoft updates");

            IncludeOtherUpdatesVariable = new Variable(System.Guid.Parse("46a684ec-4fa3-4d80-bef9-4eecbe96ffbb"), "am_col_hyperv_win_update_other", "Include other updates");

            // Assigned out of declaration order; any position in this constructor works, since no
            // assignment reads another property.
            ServerAcceptAllCertificatesVariable = new Variable(System.Guid.Parse("77a0dc46-b271-4faa-9d86-720dcba76895"), "am_col_hyperv_certificates", "Accept all certificates");

            // Last assignment; a get-only property added to this class and left unassigned here
            // would stay null.
            MaxSimultaneousDeployments = new Variable(System.Guid.Parse("50415cdc-86f2-4782-a904-0fdf488e3028"), "am_hyperv_max_sim_deployments", "Max simultaneous deployments");
        }
    }
}
