/*
 * An abstract base that implements IWellKnownEntity; each subclass supplies its own Id and Name.
 */
using System;

namespace AM.Data.WellKnown.Interfaces
{
    public abstract class WellKnownEntity : IWellKnownEntity
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
    }
}
