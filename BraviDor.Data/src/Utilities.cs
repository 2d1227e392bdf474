/*
 * Small helpers DataManager uses: new XML documents, deep copies of objects, free names and the
 * current Windows user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Xml.Linq;

namespace BraviDor.Data
{
    public static class XmlUtilities
    {
        public static XDocument GetNewDocument() => new XDocument(new XDeclaration("1.0", "utf-8", "yes"));

        /// <summary>
        /// The file's document when it exists, else a new document with an empty root element.
        /// </summary>
        public static XDocument GetNewOrExistingDocument(string path, string rootName)
        {
            if (System.IO.File.Exists(path))
            {
                return XDocument.Load(path);
            }

            var document = GetNewDocument();
            document.Add(new XElement(rootName));
            return document;
        }
    }

    public static class ObjectCloner
    {
        /// <summary>
        /// A deep copy: every object reachable from the source is copied once, so shared and
        /// circular references keep their shape. Strings, types and values are kept as they are.
        /// </summary>
        public static object Clone(object source) => Clone(source, new Dictionary<object, object>(new ReferenceComparer()));

        private static object Clone(object source, Dictionary<object, object> copies)
        {
            if (source == null || source is string || source is Type || source.GetType().IsValueType)
            {
                return source;
            }

            if (copies.TryGetValue(source, out var existing))
            {
                return existing;
            }

            if (source is Array array)
            {
                var arrayCopy = (Array)array.Clone();
                copies[source] = arrayCopy;
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(Clone(array.GetValue(i), copies), i);
                }
                return arrayCopy;
            }

            var copy = FormatterServices.GetUninitializedObject(source.GetType());
            copies[source] = copy;
            for (var type = source.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(copy, Clone(field.GetValue(source), copies));
                }
            }
            return copy;
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }

    public static class Naming
    {
        /// <summary>
        /// The base name when it is free, else "baseName (n)" with the lowest free n from 2 up.
        /// </summary>
        public static string GetAvailableName(string baseName, Func<string, bool> isTaken)
        {
            var name = baseName;
            for (int n = 2; isTaken(name); n++)
            {
                name = $"{baseName} ({n})";
            }
            return name;
        }
    }

    public static class Windows
    {
        public static string GetCurrentUser() => WindowsIdentity.GetCurrent().Name;
    }
}
