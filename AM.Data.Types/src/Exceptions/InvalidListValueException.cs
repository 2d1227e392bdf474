/*
 * Serializable exception for an invalid list value, forwarding message and inner exception to
 * Exception.
 */
using System;

namespace BraviDor.Data.Exceptions
{
    [Serializable]
    public class InvalidListValueException : Exception
    {
        public InvalidListValueException()
        {
        }

        public InvalidListValueException(string message)
            : base(message)
        {
        }

        public InvalidListValueException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
