/*
 * Sample record whose Int can be set with init only from inside this assembly.
 */
namespace ClassLibrary
{
    public record Class(string Str)
    {
        internal int Int { get; init; }
    }
}
