/*
 * Describes a file by path, file dialog extension filter and Guid id. The filter starts as all
 * files, and an empty Path marks the default.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class File : ICloneable, IDefaultable
    {
        #region Construtors
        
        public File()
        {
            ExtensionFilter = "All files (*.*)|*.*";
        }

        #endregion

        #region Properties

        public string Path { get; set; }
        public string ExtensionFilter { get; set; }
        public Guid Id { get; set; }

        #endregion

        #region Implementation of ICloneable

        public object Clone()
        {
            // Rebuilding the Guid from its text yields an equal id, so the clone keeps the
            // original's Id.
            return new File { Path = Path, ExtensionFilter = ExtensionFilter, Id = new Guid(Id.ToString()) };
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}.", Path);
        }

        #region IDefaultable Members

        public void DefaultValue()
        {
            Path = string.Empty;
        }

        public bool IsDefault()
        {
            // A fresh instance has a null Path and is not default until DefaultValue runs.
            return Path == String.Empty;
        }

        #endregion
    }
}
