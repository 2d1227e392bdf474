/*
 * Describes an imported package: its id-name pair, category, global-variable flag, file list and
 * media reference.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Types.Import
{
    public struct PackageInfo
    {
        /// <summary>
        /// Only this constructor creates FileList; a default-constructed struct leaves it null, and
        /// the media fields keep their defaults here.
        /// </summary>
        public PackageInfo(IdNamePair package, bool hasGlobalVars)
            : this()
        {
            this.Package = package;
            this.HasGlobalVariables = hasGlobalVars;
            this.FileList = new List<string>();
        }

        public PackageCategoryInfo PackageCategoryInfo { get; set; }

        public IdNamePair Package { get; set; }

        public bool HasGlobalVariables { get; set; }

        public List<string> FileList { get; set; }

        public Guid MediaId { get; set; }

        public int MediaRevisionId { get; set; }

        public bool MediaAndRevisionExists { get; set; }
    }
}
