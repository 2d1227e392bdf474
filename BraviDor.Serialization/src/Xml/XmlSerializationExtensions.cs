using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace BraviDor.Serialization.Xml
{
    public static class XmlSerializationExtensions
    {
        /// <summary>
        /// Writes the object to the XML element
        /// </summary>
        /// <typeparam name="T">Type that will be written to the XML</typeparam>
        /// <param name="obj">Object to be written</param>
        public static XElement ToXElement<T>(this IXmlSerializable obj)
        {
            using (var memoryStream = new MemoryStream())
            using (TextWriter streamWriter = new StreamWriter(memoryStream))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                var xsn = new XmlSerializerNamespaces(new[] { new XmlQualifiedName("", "") });
                xmlSerializer.Serialize(streamWriter, obj, xsn);
                return XElement.Parse(System.Text.Encoding.UTF8.GetString(memoryStream.ToArray()));
            }
        }

        /// <summary>
        /// Reads the XML element and parses it to type T
        /// </summary>
        /// <typeparam name="T">Type that XML content will be parsed to</typeparam>
        /// <param name="xElement">XML element</param>
        /// <returns>Object of type T with the content from XML element</returns>
        public static T FromXElement<T>(this XElement xElement)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            return (T)xmlSerializer.Deserialize(xElement.CreateReader());
        }
    }
}
