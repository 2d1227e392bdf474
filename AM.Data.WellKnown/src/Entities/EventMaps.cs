/*
 * Holds five event map entities, each built from a literal Guid and display name when the object
 * is constructed; WellKnown keeps one shared instance.
 */
using System;
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities
{
    public class EventMaps
    {
        /// <summary>
        /// These are get-only properties, so unlike Filters and ActionItemTemplates their entries
        /// cannot be replaced after the constructor assigns them.
        /// </summary>
        public IWellKnownEntity StatefulVdiEventMap { get; }
        public IWellKnownEntity XenAppSessionHostEventMap { get; }
        public IWellKnownEntity RdsSessionHostEventMap { get; }
        public IWellKnownEntity GoldenImageEventMap { get; }
        public IWellKnownEntity GenericServerEventMap { get; }

        public EventMaps()
        {
            StatefulVdiEventMap = new Entity(Guid.Parse("117c19d5-b6ab-4289-9f72-6450a89ca6f1"), "Stateful VDI");
            XenAppSessionHostEventMap = new Entity(Guid.Parse("ad72845c-e87f-451a-b0bb-9d4328f2b8b9"), "XenApp Session Host");
            RdsSessionHostEventMap = new Entity(Guid.Parse("bc9cce75-1518-4392-8e94-e7c28688ccdf"), "RDS Session Host");
            GoldenImageEventMap = new Entity(Guid.Parse("c040122b-8667-45ba-ab24-880c8f1d91c1"), "Golden Image");
            GenericServerEventMap = new Entity(Guid.Parse("d1a7f15f-6595-4365-b430-0e39bc1e358f"), "Generic Server");
        }
    }
}
