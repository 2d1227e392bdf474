/*
 * Exposes an object's Metadata as a read-only property.
 */
using BraviDor.Data.Types;

namespace BraviDor.Data
{
    public interface IMetadataContainer
    {
        Metadata Metadata { get; }
    }
}
