/*
 * Holds a Guid, a key Name and a display FriendlyName, all set once by the constructor and never
 * changed afterward.
 */
using System;
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities
{
    public class Variable : IWellKnownVariable
    {
        public Guid Id { get; }
        public string Name { get; }
        public string FriendlyName { get; }

        public Variable(Guid id, string name, string friendlyName)
        {
            Id = id;
            Name = name;
            FriendlyName = friendlyName;
        }
    }
}
