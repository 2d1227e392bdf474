/*
 * Links a collection to a package during import, together with a display name and a flag saying
 * whether the link already exists.
 */
using System;

namespace BraviDor.Data.Types.Import
{
    public struct CollectionPackageInfo
    {
        public CollectionPackageInfo(Guid collectionId, Guid packageId)
            : this()
        {
            this.CollectionId = collectionId;
            this.PackageId = packageId;
        }

        public bool AlreadyExists { get; set; }

        public string Name { get; set; }

        public Guid CollectionId { get; set; }

        public Guid PackageId { get; set; }

        /// <summary>
        /// Maps the pair's Id to CollectionId and its ParentId to PackageId, so the pair must carry
        /// the collection as its own item and the package as its parent.
        /// </summary>
        public static CollectionPackageInfo FromIdNamePair(IdNamePair idNamePair)
        {
            return new CollectionPackageInfo
            {
                CollectionId = idNamePair.Id,
                AlreadyExists = idNamePair.AlreadyExists,
                Name = idNamePair.Name,
                PackageId = idNamePair.ParentId
            };
        }
    }
}
