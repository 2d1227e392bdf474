/*
 * Describes a folder by path and Guid id and is cloned with the same id. An empty Path marks the
 * default; DefaultValue sets it, but a new instance, with its null Path, does not have it.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class Folder : ICloneable, IDefaultable
    {
        public string Path { get; set; }

        public Guid Id { get; set; }

        #region Implementation of ICloneable

        public object Clone()
        {
            return new Folder { Path = Path, Id = new Guid(Id.ToString()) };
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
            return Path == String.Empty;
        }

        #endregion
    }
}
