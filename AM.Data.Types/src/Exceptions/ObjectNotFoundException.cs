/*
 * Serializable exception for an object that cannot be found, with the three standard constructors
 * forwarding to Exception.
 */
using System;

namespace BraviDor.Data.Exceptions
{
    [Serializable]
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException()
        {
        }

        public ObjectNotFoundException(string message)
            : base(message)
        {
        }

        public ObjectNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
