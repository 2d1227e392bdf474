/*
 * Exception for a null value where none is allowed; its constructors only forward message and
 * inner exception.
 */
using System;

namespace BraviDor.Data.Exceptions
{
    public class NoNullValueAllowedException : Exception
    {
        public NoNullValueAllowedException()
        {
        }

        public NoNullValueAllowedException(string message)
            : base(message)
        {
        }

        public NoNullValueAllowedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
