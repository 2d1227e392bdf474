/*
 * Resolves a type name, appending the AM.Data.Types assembly to names in the
 * BraviDor.Data.Types namespace so that Type.GetType searches there. It returns null when
 * nothing matches.
 */
using System;

namespace BraviDor.Data.Utilities
{
    public static class TypeResolver
    {
        const string DataTypesAssemblyName = "AM.Data.Types";

        public static Type GetType(string typeName)
        {
            return Type.GetType(typeName.StartsWith("BraviDor.Data.Types.") ? typeName + "," + DataTypesAssemblyName : typeName);
        }
    }
}
