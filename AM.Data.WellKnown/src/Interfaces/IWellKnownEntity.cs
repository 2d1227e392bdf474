/*
 * Minimal identity contract: a Guid Id and a string Name, both read-only.
 */
using System;

namespace AM.Data.WellKnown.Interfaces
{
    public interface IWellKnownEntity
    {
        Guid Id { get; }
        string Name { get; }
    }
}
