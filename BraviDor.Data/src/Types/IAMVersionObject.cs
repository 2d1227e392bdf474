namespace BraviDor.Data.Types
{
    /// <summary>
    /// An object whose saved form carries a version number.
    /// </summary>
    public interface IAMVersionObject
    {
        AMVersion Version { get; set; }
    }
}
