/*
 * Marks a property to be skipped during mapping; IsMappingIgnored checks for it.
 */
namespace BraviDor.Data.Mapping
{
    public class DoNotMapAttribute : MappingAttribute
    {
    }
}
