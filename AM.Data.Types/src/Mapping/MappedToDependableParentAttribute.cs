/*
 * Marker for mapping to a dependable parent; IsMappedToDependableParent looks for it.
 */
namespace BraviDor.Data.Mapping
{
    public class MappedToDependableParentAttribute : MappingAttribute
    {
    }
}
