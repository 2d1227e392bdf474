/*
 * Describes one imported item by name and id, with the id of its parent and whether the item
 * already exists.
 */
using System;

namespace BraviDor.Data.Types.Import
{
    public struct IdNamePair
    {
        public IdNamePair(string name, Guid id, bool alreadyExists, Guid parentGuid)
            : this()
        {
            this.Name = name;
            this.Id = id;
            this.AlreadyExists = alreadyExists;
            this.ParentId = parentGuid;
        }

        public string Name { get; set; }

        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public bool AlreadyExists { get; set; }
    }
}
