using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;

namespace BraviDor.Data.FileLocking
{
    /// <summary>
    /// Lock state lives only in marker files on the share, one per object and user, so every
    /// instance of this class sees the same locks. A lock is treated as active for one hour from
    /// the file's creation time.
    /// </summary>
    public class AMFileLockingAuthority
    {
        #region Fields

        private readonly DataManager _dm;

        private readonly string _currentUser;

        private readonly List<string> _lockableDirectoriesList = new List<string>();

        private readonly TimeSpan _timeOutDuration = TimeSpan.FromHours(1);

        #endregion

        #region Constructors

        public AMFileLockingAuthority(DataManager dm)
        {
            _dm = dm;
            _currentUser = System.Environment.UserName;

            // Without an environment the directory list stays empty, so RemoveLocks then deletes
            // nothing.
            if (dm.Environment == null) return;

            // Initialize list of possible locks
            string amFileShare = dm.AMFileShare;
            Guid envId = dm.Environment.Id;

            // These directories must match the paths built in DoCreateFileLockObject, or
            // RemoveLocks will miss lock files written there.
            _lockableDirectoriesList.Add(string.Format("{0}\\{1}\\config\\layers", amFileShare, envId));
            _lockableDirectoriesList.Add(string.Format("{0}\\{1}\\config\\collections", amFileShare, envId));
            _lockableDirectoriesList.Add(string.Format("{0}\\{1}\\config\\packages", amFileShare, envId));
        }

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Request a lock to edit the enlisted IAMObject. This method only works if a valid (== saved) object is specified. If another user
        /// holds a lock that has not yet expired, a message describing that foreign lock is returned.
        /// </summary>
        /// <param name="lockable">IAMObject (== who is savable).</param>
        /// <returns>FileLockMessage</returns>
        public FileLockMessage RequestLock(IAMObject lockable)
        {
            #region Creating path for new lock, if needed

            FileLockObject lockObject = DoCreateFileLockObject(lockable);
            string lockPath = lockObject.GetFileLockPath();

            // Locks are found by matching the object's Id anywhere in the file name, whichever
            // user wrote them. If several match, only the one created most recently is looked at.
            var matchingLockFile = Directory.GetFiles(lockObject.Path, "*.lock")
                .Where(f => f.Contains(lockObject.Id.ToString()))
                .OrderByDescending(File.GetCreationTime)
                .FirstOrDefault();

            #endregion

            #region Lock file exists

            if (!string.IsNullOrEmpty(matchingLockFile) && File.Exists(matchingLockFile))
            {
                string lockingUser = GetLockingUserFromPath(matchingLockFile);
                
                //Same user locked yet? Assume data is from last time and delete old lock.
                if (lockingUser.Equals(_currentUser))
                {
                    File.Delete(matchingLockFile);
                    File.WriteAllBytes(lockPath, new byte[0]);
                    return FileLockMessage.OwnLock(_timeOutDuration, _currentUser, FileLockMessageEnumeration.TimeOutTill);
                }

                //Report the foreign lock because it is too young
                var lockAge = DateTime.Now - File.GetCreationTime(matchingLockFile);
                // Compare returns 1 only when the timeout is strictly longer than the age. For
                // example, a lock 40 minutes old reports 20 minutes left, while one exactly an
                // hour old counts as expired.
                if (TimeSpan.Compare(_timeOutDuration, lockAge) == 1)
                {
                    return FileLockMessage.ForeignLock(_timeOutDuration - lockAge, lockingUser, FileLockMessageEnumeration.LockedByOtherUser);
                }

                //Lock expired
                File.Delete(matchingLockFile);
            }

            // Reached when no lock exists or a foreign lock has expired and was deleted.
            File.WriteAllBytes(lockPath, new byte[0]);
            return FileLockMessage.OwnLock(_timeOutDuration, _currentUser, FileLockMessageEnumeration.TimeOutTill);

            #endregion
        }

        /// <summary>
        /// Indicates whether lockable object is locked by any user.
        /// </summary>
        /// <param name="lockableObjectId">Id of object to check.</param>
        /// <returns>Bool wether it's locked or not.</returns>
        public bool IsLocked(Guid lockableObjectId)
        {
            var lockable = this.GetLockableObject(lockableObjectId);
            var isLocked = false;
            if (lockable != null)
            {
                FileLockObject lockObject = DoCreateFileLockObject(lockable);
                string lockPathPattern = lockObject.GetFileLockPathPattern();
                // This counts any matching file, however old, so an expired lock still reads as
                // locked here.
                isLocked = Directory.GetFiles(lockObject.Path, lockPathPattern).Any();
            }

            return isLocked;
        }

        /// <summary>
        /// Request a lock to edit the object with the specified Id. This method only works if the object has already been saved once in the current environment. WinPF internal.
        /// If another user holds a lock that has not yet expired, a message describing that foreign lock is returned.
        /// </summary>
        /// <param name="lockableObjectId">Id of the object.</param>
        /// <returns>FileLockMessage</returns>
        /// <exception cref="InvalidOperationException">Thrown if the object could not have been found or is not a child of the current environment.</exception>
        public FileLockMessage RequestLock(Guid lockableObjectId)
        {
            var lockable = this.GetLockableObject(lockableObjectId);
            if (lockable == null)
                throw new InvalidOperationException("Objects not saved in the environment cannot be locked.");

            return this.RequestLock(lockable);
        }

        /// <summary>
        /// Tries to lock the object. Throws an exception if something goes wrong. If it throws, do not save the file.
        /// </summary>
        /// <param name="lockableObjectId">Id of the object.</param>
        public void TryLockConditions(Guid lockableObjectId)
        {
            var lockable = this.GetLockableObject(lockableObjectId);
            if (lockable != null)
                this.TryLockConditions(lockable);
        }

        /// <summary>
        /// Removes a lock for a certain lockable object. WinPF internal
        /// </summary>
        /// <param name="lockableObjectId">Id of the lockable object. Fails silently if the lockable object could not have been found or does not exist officially.</param>
        public void RemoveLock(Guid lockableObjectId)
        {
            var lockable = this.GetLockableObject(lockableObjectId);
            if (lockable != null)
                this.RemoveLock(lockable);
        }

        /// <summary>
        /// Tries to lock the object. Throws an exception if something goes wrong. If it throws, do not save the file.
        /// </summary>
        /// <param name="lockable">Lockable object to verify.</param>
        public void TryLockConditions(IAMObject lockable)
        {
            FileLockObject lockObject = DoCreateFileLockObject(lockable);

            var matchingLockFile = Directory.GetFiles(lockObject.Path, "*.lock")
                .Where(f => f.Contains(lockObject.Id.ToString()))
                .OrderByDescending(File.GetCreationTime)
                .FirstOrDefault();

            // Returning without throwing means saving may go ahead.
            if (string.IsNullOrEmpty(matchingLockFile) || !File.Exists(matchingLockFile))
                return;

            string lockingUser = GetLockingUserFromPath(matchingLockFile);
            // The caller's own lock never blocks saving, whatever its age.
            if (lockingUser.Equals(_currentUser)) 
                return;

            var lockAge = DateTime.Now - File.GetCreationTime(matchingLockFile);
            if (TimeSpan.Compare(_timeOutDuration, lockAge) == 1)
            {
                string message = string.Format("{0} is locked by {1}. Saving is not possible until lock is released.", lockObject.Name, lockingUser);
                // Throwing is the only way this method signals a block; callers must not save when
                // it throws.
                throw new Exceptions.FileLockedException(message);
            }
        }

        /// <summary>
        /// Removes a lock for a certain lockable object. WinPF internal
        /// </summary>
        /// <param name="lockable">Lockable object which is meant to remove the lock on.</param>
        public void RemoveLock(IAMObject lockable)
        {
            // Only the path built from this object for the current user is removed; other users'
            // locks on the same object stay.
            var lockPath = this.DoCreateFileLockObject(lockable).GetFileLockPath();
            if (File.Exists(lockPath))
                File.Delete(lockPath);
        }

        /// <summary>
        /// Creates a lockobject. For internal use only. WinPF Internal.
        /// </summary>
        /// <param name="amObject">IAMObject</param>
        /// <returns>FileLockObject</returns>
        public FileLockObject CreateFileLockObject(IAMObject amObject)
        {
            return DoCreateFileLockObject(amObject);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the lockable object based on its Id or if the object was not found NULL.
        /// </summary>
        /// <param name="id">Id of the object</param>
        /// <returns>Null or found object.</returns>
        private IAMObject GetLockableObject(Guid id)
        {
            // Packages are searched before collections and layers, so if an Id occurs in more than
            // one list, the first match wins.
            var pkg = _dm.Environment.Packages.FirstOrDefault(p => p.Id == id);
            if (pkg != null)
            {
                return pkg;
            }

            var coll = _dm.Environment.Collections.FirstOrDefault(c => c.Id == id);
            if (coll != null)
            {
                return coll;
            }

            var layer = _dm.Environment.Layers.FirstOrDefault(l => l.Id == id);
            if (layer != null)
            {
                return layer;
            }

            return null;
        }

        private FileLockObject DoCreateFileLockObject(IAMObject obj)
        {
            FileLockObject retVal = new FileLockObject(obj);
            string lockableTypeName = obj.GetType().Name;
            retVal.Type = lockableTypeName;

            // The type name is matched exactly, so a subclass of Package, Collection or Layer
            // falls through to an empty path.
            switch (lockableTypeName)
            {
                case "Package":
                    retVal.Path = string.Format("{0}\\{1}\\config\\packages", _dm.AMFileShare, _dm.Environment.Id);
                    break;
                case "Collection":
                    retVal.Path = string.Format("{0}\\{1}\\config\\collections", _dm.AMFileShare, _dm.Environment.Id);
                    break;
                case "Layer":
                    retVal.Path = string.Format("{0}\\{1}\\config\\layers", _dm.AMFileShare, _dm.Environment.Id);
                    break;
                default:
                    retVal.Path = "";
                    break;
            }

            return retVal;
        }

        #endregion

        public void RemoveLocks(bool removeAll)
        {
            // File names carry the user after a '+' just before ".lock"; without removeAll only
            // the current user's locks are removed.
            string searchSuffix = removeAll ? "*.lock" : string.Format("*+{0}.lock", _currentUser);
            var matchingLocks = _lockableDirectoriesList.Select(dir => Directory.GetFiles(dir, searchSuffix)).SelectMany(locks => locks);
            foreach (var matchingLock in matchingLocks)
            {
                File.Delete(matchingLock);
            }
        }

        /// <summary>
        /// Extracts username from path string
        /// </summary>
        /// <param name="pathString">String of path where the username is 
        /// written in plain text.
        /// </param>
        /// <returns>Username</returns>
        private static string GetLockingUserFromPath(string pathString)
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(pathString);
            if (string.IsNullOrEmpty(fileNameWithoutExtension))
                return null;

            // This takes the text after the first '+', so a file name with no '+' throws
            // IndexOutOfRangeException.
            return fileNameWithoutExtension.Split('+')[1];
        }

        #endregion
    }
}
