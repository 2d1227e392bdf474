/*
 * A minimal WellKnownEntity whose Id and Name are fixed at construction and never change
 * afterward.
 */
using System;
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities
{
    public class Entity : WellKnownEntity
    {
        public override Guid Id { get; }
        public override string Name { get; }

        public Entity(Guid id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
