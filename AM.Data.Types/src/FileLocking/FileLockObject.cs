/*
 * Builds lock-file paths for an object, named from its id and the locking user, which is
 * Environment.UserName read once at construction.
 */
using System;
using BraviDor.Data.Types;

namespace BraviDor.Data.FileLocking
{
    public class FileLockObject
    {
        /// <summary>
        /// With Path "locks", an id and user "u1" this gives "locks\&lt;id&gt;+u1.lock", and the
        /// pattern "&lt;id&gt;+*.lock" matches this object's lock files from any user; a null Path
        /// formats as empty.
        /// </summary>
        private const string FileLockPathTemplate = "{0}\\{1}+{2}.lock";
        private const string LockFilePatternTemplate = "{0}+*.lock";

        public Guid Id { get; private set; }

        public string Name { get; private set; }
        public string Path { get; set; }
        public string Type { get; set; }

        public string LockingUser { get; private set; }

        public FileLockObject(IAMObject obj)
        {
            Id = obj.Id;
            Name = obj.Name;
            LockingUser = Environment.UserName;
        }

        public string GetFileLockPath()
        {
            return string.Format(FileLockPathTemplate, Path, Id, LockingUser);
        }

        public string GetFileLockPathPattern()
        {
            return string.Format(LockFilePatternTemplate, Id);
        }

        public string GetDummyFileLockPath(string userName)
        {
            return string.Format(FileLockPathTemplate, Path, Id, userName);
        }
    }
}
