/*
 * Exception for a disabled user count scheduled task; its three constructors only pass message and
 * inner exception to Exception.
 */
using System;

namespace BraviDor.Data.Exceptions
{
    public class AmUserCountScheduledTaskDisabledException : Exception
    {
        public AmUserCountScheduledTaskDisabledException()
        {
        }

        public AmUserCountScheduledTaskDisabledException(string message)
            : base(message)
        {
        }

        public AmUserCountScheduledTaskDisabledException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
