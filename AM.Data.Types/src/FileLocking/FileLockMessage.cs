/*
 * Describes a file lock for display: its duration, its holder, its setting and whether another
 * user holds it. Instances come from the OwnLock and ForeignLock factories, which fix LockedUsage,
 * or from Json.NET through the private parameterless constructor.
 */
using Newtonsoft.Json;
using System;

namespace BraviDor.Data.FileLocking
{
    [Serializable]
    public class FileLockMessage
    {
        /// <summary>
        /// Marked so Json.NET can create the object even though the constructor is private.
        /// </summary>
        [JsonConstructor]
        private FileLockMessage()
        {
        }

        private FileLockMessage(TimeSpan duration, string lockingUser, FileLockMessageEnumeration lockSettings)
        {
            this.TimeOutDuration = duration;
            this.LockingUser = lockingUser;
            this.LockSettings = lockSettings;
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public TimeSpan TimeOutDuration { get; set; }
        
        public string LockingUser { get; set; }

        public FileLockMessageEnumeration LockSettings { get; set; }

        /// <summary>
        /// True for a foreign lock, false for the caller's own; only the factories set it.
        /// </summary>
        public bool LockedUsage { get; private set; }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.</returns>
        public override string ToString()
        {
            // Names the holder from LockSettings: the stored user for LockedByOtherUser, "you" for
            // TimeOutTill, and nothing for any other value.
            var lockedBy = "";
            if (this.LockSettings == FileLockMessageEnumeration.LockedByOtherUser)
            {
                lockedBy = this.LockingUser;
            }
            else if (this.LockSettings == FileLockMessageEnumeration.TimeOutTill)
            {
                lockedBy = "you";
            }

            return $"Locked by {lockedBy} for: ";
        }

        /// <summary>
        /// Both factories take the same arguments and differ only in LockedUsage; lockSettings is
        /// not checked against the factory used.
        /// </summary>
        public static FileLockMessage ForeignLock(TimeSpan duration, string lockingUser, FileLockMessageEnumeration lockSettings)
        {
            return new FileLockMessage(duration, lockingUser, lockSettings)
            {
                LockedUsage = true
            };
        }

        public static FileLockMessage OwnLock(TimeSpan duration, string lockingUser, FileLockMessageEnumeration lockSettings)
        {
            return new FileLockMessage(duration, lockingUser, lockSettings)
            {
                LockedUsage = false
            };
        }
    }
}
