/*
 * Groups the package and category descriptions of an import; both lists are null until set.
 */
using System.Collections.Generic;

namespace BraviDor.Data.Types.Import
{
    public struct ImportedPackagesAndCategories
    {
        public List<PackageInfo> PackageInfos { get; set; }

        public List<PackageCategoryInfo> Categories { get; set; }
    }
}
