using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BraviDor.Data.Extensions
{
    public static class XmlExtensions
    {
        /// <summary>
        /// A copy of the document with every element and attribute name stripped of its namespace,
        /// and namespace declarations dropped.
        /// </summary>
        public static XDocument RemoveAllNamespaces(this XDocument document)
        {
            return new XDocument(document.Declaration, RemoveAllNamespaces(document.Root));
        }

        private static XElement RemoveAllNamespaces(XElement element)
        {
            return new XElement(element.Name.LocalName,
                element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
                element.Nodes().Select(n => n is XElement child ? RemoveAllNamespaces(child) : n));
        }
    }

    public static class ModelExtensions
    {
        /// <summary>
        /// The Guid the text holds, or Guid.Empty when it holds none.
        /// </summary>
        public static Guid ParseGuid(this string value) => Guid.TryParse(value, out var guid) ? guid : Guid.Empty;

        public static string ToDisplayString(this BraviDor.Data.Types.UserTargetedLayer layer) => "User Targeted Layer";

        /// <summary>
        /// The first element of each key, in order.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            // An iterator, so each enumeration starts with its own set of seen keys.
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }
}
