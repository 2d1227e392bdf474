/*
 * Exception for a null or empty value where none is allowed; its constructors only forward to
 * Exception.
 */
using System;

namespace BraviDor.Data.Exceptions
{
    public class NoNullOrEmptyValueAllowed : Exception
    {
        public NoNullOrEmptyValueAllowed()
        {
        }

        public NoNullOrEmptyValueAllowed(string message)
            : base(message)
        {
        }

        public NoNullOrEmptyValueAllowed(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
