/*
 * Read-only identity of an object, its Guid and name, as FileLockObject reads it.
 */
using System;

namespace BraviDor.Data.Types
{
    public interface IAMObject
    {
        Guid Id { get; }

        string Name { get; }
    }
}
