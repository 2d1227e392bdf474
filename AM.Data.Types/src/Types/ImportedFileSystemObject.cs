/*
 * Base for imported files and folders. It holds an id, a name and a package Guid, gives a
 * Name-only text form, and declares an abstract Clone that each subclass must supply.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public abstract class ImportedFileSystemObject : IAMObject, ICloneable, IDefaultable
    {
        #region Implementation of ICloneable

        public abstract object Clone();

        #endregion

        #region Properties

        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid PackageGuid { get; set; }

        #endregion

        #region Implementation of IDefaultable

        /// <summary>
        /// Does nothing, and IsDefault always returns false, so these objects never count as
        /// default.
        /// </summary>
        public void DefaultValue()
        {
        }

        public bool IsDefault()
        {
            return false;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}", Name);
        }
    }
}
