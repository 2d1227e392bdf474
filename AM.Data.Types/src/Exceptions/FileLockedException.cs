/*
 * Exception for a locked file; the constructors only forward message and inner exception.
 */
using System;

namespace BraviDor.Data.Exceptions
{
    public class FileLockedException : Exception
    {
        public FileLockedException()
        {
        }

        public FileLockedException(string message)
            : base(message)
        {
        }

        public FileLockedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
