/*
 * Common base of all mapping attributes, so a single query finds any of them.
 */
using System;

namespace BraviDor.Data.Mapping
{
    public abstract class MappingAttribute : Attribute
    {
    }
}
