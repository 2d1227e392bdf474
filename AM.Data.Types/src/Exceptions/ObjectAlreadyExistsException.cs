/*
 * Serializable exception for an object that already exists, with the three standard constructors
 * forwarding to Exception.
 */
using System;

namespace BraviDor.Data.Exceptions
{
    [Serializable]
    public class ObjectAlreadyExistsException : Exception
    {
        public ObjectAlreadyExistsException()
        {
        }

        public ObjectAlreadyExistsException(string message)
            : base(message)
        {
        }

        public ObjectAlreadyExistsException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
