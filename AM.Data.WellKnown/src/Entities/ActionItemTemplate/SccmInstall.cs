/*
 * Describes a fixed action item template and its two fields, each given a hard-coded GUID and
 * display name, so every instance reports the same identifiers.
 */
using AM.Data.WellKnown.Interfaces;
using System;

namespace AM.Data.WellKnown.Entities.ActionItemTemplate
{
    public class SccmInstall : IWellKnownEntity
    {
        public Guid Id { get; }
        public string Name { get; }
        public IWellKnownEntity SccmPackageIdField { get; }
        public IWellKnownEntity SccmProgramNameField { get; }

        public SccmInstall()
        {
            Id = Guid.Parse("48958e21-b842-4f9f-a7ba-799243c238cf");
            Name = "SCCM Install";
            // Each instance builds its own field objects, but their GUIDs are constant, so the Ids
            // match across instances.
            SccmPackageIdField = new Entity(
                Guid.Parse("4f0ecc97-ed4b-42bb-8582-4950fde8af2a"),
                "SCCM Package ID"
            );
            SccmProgramNameField = new Entity(
                Guid.Parse("a2a07451-0039-4cc4-a447-0fdac05b56af"),
                "SCCM Program Name"
            );
        }
    }
}
