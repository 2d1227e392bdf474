/*
 * Describes one package category by id, name, parent id and an already-exists flag.
 */
using System;

namespace BraviDor.Data.Types.Import
{
    public struct PackageCategoryInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid ParentId { get; set; }

        public bool AlreadyExists { get; set; }

        /// <summary>
        /// Returns a new default-valued instance on every read.
        /// </summary>
        public static PackageCategoryInfo Empty
        {
            get { return new PackageCategoryInfo(); }
        }
    }
}
