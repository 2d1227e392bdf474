/*
 * A file imported into a package; it adds a file dialog extension filter to the shared imported
 * object fields.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class ImportedFile : ImportedFileSystemObject
    {
        #region Constructors

        public ImportedFile()
        {
            // Each new instance gets a random Id; new Guid() leaves PackageGuid as Guid.Empty.
            Id = Guid.NewGuid();
            PackageGuid = new Guid();
            ExtensionFilter = "All files (*.*)|*.*";
        }

        #endregion

        #region Properties

        public string ExtensionFilter { get; set; }

        #endregion

        #region Overrides of ImportedFileSystemObject

        public override object Clone()
        {
            // The initializer runs after the constructor, so the fresh random Id is replaced and
            // the clone keeps the original's Id.
            return new ImportedFile
                       {
                           Id = new Guid(Id.ToString()),
                           Name = Name,
                           ExtensionFilter = ExtensionFilter,
                           PackageGuid = PackageGuid
                       };
        }

        #endregion
    }
}
