/*
 * Defines the catalogue of filter entities, each an Entity pairing a literal Guid with a short
 * name such as OSVersion or RegValExist. The constructor builds all twenty-eight entries and
 * assigns them to settable properties typed as IWellKnownEntity. WellKnown holds one static
 * instance, so a filter fetched from there is the same object for every caller until some code
 * reassigns the property.
 */
using System;
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities
{
    /// <summary>
    /// Names are stored exactly as given, with casing such as UILang, SPVersion and OU that differs
    /// from the property names. Any lookup by Name must use the stored string, not the property
    /// name.
    /// </summary>
    public class Filters
    {
        /// <summary>
        /// Public setters let any holder replace a filter after construction; the constructor's
        /// values are only the initial state.
        /// </summary>
        public IWellKnownEntity UsernameFilter { get; set; }
        public IWellKnownEntity CollectionFilter { get; set; }
        public IWellKnownEntity SpVersionFilter { get; set; }
        public IWellKnownEntity ClientHostNameFilter { get; set; }
        public IWellKnownEntity IpAddressFilter { get; set; }
        public IWellKnownEntity OddEvenFilter { get; set; }
        public IWellKnownEntity DayOfWeekFilter { get; set; }
        public IWellKnownEntity FileExistFilter { get; set; }
        public IWellKnownEntity RegValueFilter { get; set; }
        public IWellKnownEntity UiLangFilter { get; set; }
        public IWellKnownEntity EnvironmentIdFilter { get; set; }
        public IWellKnownEntity OsVersionFilter { get; set; }
        public IWellKnownEntity HostnameFilter { get; set; }
        public IWellKnownEntity OsArchFilter { get; set; }
        public IWellKnownEntity EnvironmentNameFilter { get; set; }
        public IWellKnownEntity EnvVarFilter { get; set; }
        public IWellKnownEntity ServiceStartModeFilter { get; set; }
        public IWellKnownEntity CollectionTypeFilter { get; set; }
        public IWellKnownEntity EnvironmentTypeFilter { get; set; }
        public IWellKnownEntity EventFilter { get; set; }
        public IWellKnownEntity ServiceStatusFilter { get; set; }
        public IWellKnownEntity RegKeyExistFilter { get; set; }
        public IWellKnownEntity OsLangFilter { get; set; }
        public IWellKnownEntity OuFilter { get; set; }
        public IWellKnownEntity RegValExistFilter { get; set; }
        public IWellKnownEntity OsNameFilter { get; set; }
        public IWellKnownEntity MemberOfFilter { get; set; }
        public IWellKnownEntity ComputerDomainFilter { get; set; }

        /// <summary>
        /// The assignments run in ascending Guid order rather than property order. Each is
        /// independent, so reordering them changes nothing except which malformed Guid, if any,
        /// would throw FormatException first.
        /// </summary>
        public Filters()
        {
            // Each call creates a new Entity, and neither Entity nor its base overrides Equals.
            // Two Filters instances therefore yield unequal objects for the same filter, so match
            // on Id instead.
            MemberOfFilter = new Entity(Guid.Parse("06b8fec0-d365-4680-9e86-607adf4cf03a"), "MemberOf");
            EnvironmentIdFilter = new Entity(Guid.Parse("0764500e-41df-4806-8a37-8579c926fc9b"), "EnvironmentId");
            UiLangFilter = new Entity(Guid.Parse("0bde1978-6821-4a6e-b146-79de937d542f"), "UILang");
            RegValueFilter = new Entity(Guid.Parse("16338b6c-33f9-4867-82f7-069c9978dfb7"), "RegValue");
            FileExistFilter = new Entity(Guid.Parse("2a39498d-5ff9-426a-9fbd-0c43d5643992"), "FileExist");
            DayOfWeekFilter = new Entity(Guid.Parse("394f4739-5a25-4a34-90f7-b733d3314dda"), "DayOfWeek");
            OddEvenFilter = new Entity(Guid.Parse("3e784971-2e71-4a7f-9a6a-0920080b7d2e"), "OddEven");
            IpAddressFilter = new Entity(Guid.Parse("43d9f445-722a-4cc0-bc43-5c3cbf51cf4e"), "IpAddress");
            ClientHostNameFilter = new Entity(Guid.Parse("47c8cf7a-e526-45f5-a25c-29c79fa454dc"), "ClientHostName");
            SpVersionFilter = new Entity(Guid.Parse("5135ea07-7c18-4505-8891-33d1cd1fc246"), "SPVersion");
            CollectionFilter = new Entity(Guid.Parse("57cd8b09-c82a-4727-8183-82c420a4cd3e"), "Collection");
            UsernameFilter = new Entity(Guid.Parse("6b1cae35-eda3-4929-94d8-8ba2a0d5ef4e"), "Username");
            OsVersionFilter = new Entity(Guid.Parse("7710c583-ad32-4cde-83cc-8cd87aad5154"), "OSVersion");
            HostnameFilter = new Entity(Guid.Parse("7cec1e7c-0441-45f8-86e4-1324c3119b9a"), "Hostname");
            OsArchFilter = new Entity(Guid.Parse("86f35408-c8a8-410d-8abc-4cda6bd6bc20"), "OSArch");
            EnvironmentNameFilter = new Entity(Guid.Parse("881c6462-ef1b-4648-a960-eddb2ce4eae2"), "EnvironmentName");
            ServiceStartModeFilter = new Entity(Guid.Parse("990e9eef-dff3-47b5-bf1b-43f3622616ed"), "ServiceStartMode");
            EnvVarFilter = new Entity(Guid.Parse("c010cb53-5ed2-4dd1-a3f9-d77a0a62d382"), "EnvVar");
            CollectionTypeFilter = new Entity(Guid.Parse("c5f06400-9366-47d6-9a21-e932ffd750c8"), "CollectionType");
            EnvironmentTypeFilter = new Entity(Guid.Parse("c6df7423-158f-4e4c-a044-96cbd6b559cf"), "EnvironmentType");
            ServiceStatusFilter = new Entity(Guid.Parse("d52132e1-457a-42b2-89ea-593c874ad7a3"), "ServiceStatus");
            // EventFilter shares the word Event with the Events class but is a separate entity
            // with its own Guid; it is not one of the Events entries.
            EventFilter = new Entity(Guid.Parse("dd2a7311-2e52-441a-a32e-de69fd45f6d3"), "Event");
            RegKeyExistFilter = new Entity(Guid.Parse("e462fb76-c4a8-4628-8f05-94e5d56fe27a"), "RegKeyExist");
            OsLangFilter = new Entity(Guid.Parse("eb0e4fb3-5f05-4afc-93f7-9a0ca08fdc11"), "OSLang");
            OsNameFilter = new Entity(Guid.Parse("ec39cb15-d084-4725-a96f-d43087a7d599"), "OSName");
            OuFilter = new Entity(Guid.Parse("eeca9f7d-31cd-4024-8804-958f3bbea39a"), "OU");
            RegValExistFilter = new Entity(Guid.Parse("f4d9f919-9bfe-47c9-b845-dada08b3fec0"), "RegValExist");
            // This is the last entry. Adding a filter needs both a property above and an
            // assignment here, or the new property stays null.
            ComputerDomainFilter = new Entity(Guid.Parse("f9462cd0-bb26-4d24-8079-5bc522bbd917"), "ComputerDomain");
        }
    }
}
