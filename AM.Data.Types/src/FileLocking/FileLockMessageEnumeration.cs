/*
 * Lock situations for FileLockMessage, with Description text for display; TimeOutTill is the
 * caller's own lock.
 */
using System.ComponentModel;

namespace BraviDor.Data.FileLocking
{
    public enum FileLockMessageEnumeration
    {
        [Description("Locked for you. TimeOut is set to: ")] TimeOutTill,

        [Description("Locked by other user. Use Force to acquire lock.")]
        LockedByOtherUser
    }
}
