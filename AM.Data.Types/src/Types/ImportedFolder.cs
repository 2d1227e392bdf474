/*
 * An imported folder. Each new instance gets a random Id and an empty PackageGuid, while Clone
 * keeps the original Id, name and package Guid because the initializer overwrites the
 * constructor's Id.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class ImportedFolder : ImportedFileSystemObject
    {

        #region Constructors

        public ImportedFolder()
        {
            Id = Guid.NewGuid();
            PackageGuid = new Guid();
        }

        #endregion

        #region Overrides of ImportedFileSystemObject

        public override object Clone()
        {
            return new ImportedFolder
                       {
                           Id = new Guid(Id.ToString()),
                           Name = Name,
                           PackageGuid = PackageGuid
                       };
        }

        #endregion
    }
}
