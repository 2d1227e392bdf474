/*
 * Extends the entity identity contract with a read-only FriendlyName label.
 */
namespace AM.Data.WellKnown.Interfaces
{
    public interface IWellKnownVariable : IWellKnownEntity
    {
        string FriendlyName { get; }
    }
}
