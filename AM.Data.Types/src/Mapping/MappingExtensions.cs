/*
 * Reflection helpers that tell a mapper how a property is annotated; every query asks for
 * attributes with inheritance enabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BraviDor.Data.Mapping
{
    public static class MappingExtensions
    {
        /// <summary>
        /// Returns every attribute deriving from MappingAttribute, so MappedTo, DoNotMap and
        /// MappedToDependableParent all appear; an unmarked property gives an empty list.
        /// </summary>
        public static List<MappingAttribute> GetMappingAttributes(this PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttributes<MappingAttribute>(true).ToList();
        }

        public static bool ContainsMappingAttributes(this PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttributes<MappingAttribute>(true).Any();
        }

        public static bool IsMappedToDependableParent(this PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttributes<MappedToDependableParentAttribute>(true).Any();
        }

        public static bool IsMappingIgnored(this PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttributes<DoNotMapAttribute>(true).Any();
        }
    }
}
