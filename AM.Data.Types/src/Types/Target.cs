/*
 * Describes a shortcut: name, icon, start menu location, id, and a target file and working folder.
 * Clone copies the nested File and Folder, and the default handling resets their paths in place.
 */
using System;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class Target : ICloneable, IDefaultable
    {
        #region Properties

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        public File TargetFile { get; set; }

        public Folder Workdir { get; set; }

        public string StartMenuLocation { get; set; }

        #endregion

        #region Implementation of ICloneable

        public object Clone()
        {
            // TargetFile and Workdir must be set, since both are cloned; the clone keeps the same
            // Id.
            return new Target
                       {
                           Name = Name,
                           Icon = Icon,
                           StartMenuLocation = StartMenuLocation,
                           Id = new Guid(Id.ToString()),
                           TargetFile = (File)TargetFile.Clone(),
                           Workdir = (Folder)Workdir.Clone()
                       };
        }

        #endregion

        public override string ToString()
        {
            // The nested ToString adds a period, for example "Target file: C:\app.exe., Workdir:
            // C:\work..".
            return string.Format("Name: {0}, Icon: {1}, Target file: {2}, Workdir: {3}.", Name, Icon,
                                 TargetFile.ToString(),
                                 Workdir.ToString());
        }

        #region IDefaultable Members

        public void DefaultValue()
        {
            Name = String.Empty;

            Icon = String.Empty;

            // Only the nested paths are cleared; their Id and ExtensionFilter stay, and Id on this
            // object is not reset either.
            TargetFile.Path = String.Empty;

            Workdir.Path = String.Empty;

            StartMenuLocation = String.Empty;
        }

        public bool IsDefault()
        {
            return Name == String.Empty && Icon == String.Empty && TargetFile.Path == String.Empty &&
                   Workdir.Path == String.Empty && StartMenuLocation == String.Empty;
        }

        #endregion
    }
}
