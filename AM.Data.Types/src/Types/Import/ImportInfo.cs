/*
 * Summarizes an import: its collections, layers, packages and collection-package links, plus flags
 * computed from the package list on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraviDor.Data.Types.Import
{
    public struct ImportInfo
    {
        public ImportInfo(List<IdNamePair> collection, List<IdNamePair> layers, List<PackageInfo> packages,
            List<CollectionPackageInfo> collectionPackages)
            : this()
        {
            this.Collections = collection;
            this.Layers = layers;
            this.Packages = packages;
            this.CollectionPackages = collectionPackages;
        }

        public List<IdNamePair> Collections { get; set; }

        public List<IdNamePair> Layers { get; set; }

        public List<PackageInfo> Packages { get; set; }

        /// <summary>
        /// True when at least one package reports MediaAndRevisionExists; Packages must be set,
        /// since Any throws on a null list, as in a default-constructed struct.
        /// </summary>
        public bool MediaAndRevisionExists
        {
            get
            {
                return this.Packages.Any() && this.Packages.Any(pack => pack.MediaAndRevisionExists);
            }
        }

        public bool ContainsMedia
        {
            get
            {
                return this.Packages.Any()
                       && this.Packages.Any(pack => pack.MediaId != Guid.Empty);
            }
        }

        public List<CollectionPackageInfo> CollectionPackages { get; set; }
    }
}
