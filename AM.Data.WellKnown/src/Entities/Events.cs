/*
 * Defines the nine event entities as get-only properties filled once by the constructor, each an
 * Entity with a literal Guid and name; WellKnown exposes one shared instance.
 */
using System;
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities
{
    public class Events
    {
        /// <summary>
        /// These are typed as the abstract WellKnownEntity class rather than the interface used
        /// elsewhere. Entity derives from it, so the assignments below compile without casts.
        /// </summary>
        public WellKnownEntity LogoffEvent { get; }
        public WellKnownEntity LogonEvent { get; }
        public WellKnownEntity LogonAsyncEvent { get; }
        public WellKnownEntity PrepSealEvent { get; }
        public WellKnownEntity RebootEvent { get; }
        public WellKnownEntity StartupEvent { get; }
        public WellKnownEntity SystemMaintenanceEvent { get; }
        public WellKnownEntity SystemScheduledEvent { get; }
        public WellKnownEntity UserTriggeredEvent { get; }

        public Events()
        {
            // Guid.Parse throws FormatException on a malformed literal, so a bad value here makes
            // construction of the whole Events object fail.
            LogoffEvent = new Entity(Guid.Parse("4e5d6498-55ab-4c34-aa93-050c683d1ad9"), "Logoff");
            LogonEvent = new Entity(Guid.Parse("b890c586-3807-43be-8baf-e014f61134cf"), "Logon");
            LogonAsyncEvent = new Entity(Guid.Parse("2df440c0-1a42-4b22-8a5d-fa60914042a9"), "LogonAsync");
            PrepSealEvent = new Entity(Guid.Parse("91675c5f-1b42-4cbf-baf8-5b96897791a0"), "PrepSeal");
            RebootEvent = new Entity(Guid.Parse("cd228caf-0c13-42dc-99c3-f85272ac26d0"), "Reboot");
            StartupEvent = new Entity(Guid.Parse("26dfdcb0-59d1-47aa-8f02-7d0c16bfc244"), "Startup");
            SystemMaintenanceEvent = new Entity(Guid.Parse("941a4707-b221-4397-893b-bfd5df8c899e"), "SystemMaintenance");
            SystemScheduledEvent = new Entity(Guid.Parse("3ae5067b-188e-4d7a-bf88-94e73cc60d93"), "SystemScheduled");
            UserTriggeredEvent = new Entity(Guid.Parse("4a11c95a-b762-416e-b9d1-ea0bf2b8d623"), "UserTriggered");
        }
    }
}
