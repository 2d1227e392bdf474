/*
 * Holds string key/value pairs and writes them through custom XML serialization as an Items
 * element of Item entries, each with Key and Value children. Keys and values are written by a
 * string XmlSerializer, so each sits in a nested string element. ToString lists the pairs as
 * key="value" joined by a separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BraviDor.Data.Types
{
    [Serializable]
    [XmlRoot]
    public class Table : ICloneable, IXmlSerializable, IDefaultable
    {
        #region Special Characters

        private const string ItemsTag = "Items";
        private const string ItemTag = "Item";
        private const string KeyTag = "Key";
        private const string ValueTag = "Value";

        #endregion

        #region Properties

        /// <summary>
        /// Excluded from XmlSerializer's default handling because ReadXml and WriteXml serialize
        /// the pairs themselves.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> Items { get; private set; }

        #endregion

        #region Constructors

        public Table()
        {
            Items = new Dictionary<string, string>();
        }

        #endregion

        public string ToString(string separator)
        {
            var itemsString = new StringBuilder();

            int i = 0;

            foreach (var key in Items.Keys)
            {
                itemsString.Append(string.Format("{0}=\"{1}\"", key, Items[key]));
                
                // The counter leaves the separator off after the last pair: {a:1, b:2} with "-"
                // gives a="1"-b="2". Order follows dictionary enumeration.
                if (i < Items.Count - 1)
                {
                    itemsString.Append(separator);
                }

                i++;
            }

            return itemsString.ToString();
        }

        public override string ToString()
        {
            return ToString("-");
        }

        #region IDefaultable Members

        public void DefaultValue()
        {
            // Replaces the dictionary rather than clearing it, so a reference to the old Items
            // keeps its pairs.
            Items = new Dictionary<string, string>();
        }

        public bool IsDefault()
        {
            return !Items.Any();
        }

        #endregion

        #region Implementation of ICloneable

        public object Clone()
        {
            var copy = new Table();

            foreach (var item in Items)
            {
                copy.Items.Add(item.Key, item.Value);
            }

            return copy;
        }

        #endregion

        #region Implementation of IXmlSerializable

        public XmlSchema GetSchema()
        {
            // XmlSerializer accepts null here for IXmlSerializable types.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var s = new XmlSerializer(typeof(string));
            
            // Moves past the Table element's own start tag to reach Items. The two ReadEndElement
            // calls at the end close Items, unless it was written empty, and then the Table element.
            reader.Read();
            reader.MoveToContent();
            var itemsAreEmpty = reader.IsEmptyElement;
            
            reader.ReadStartElement(ItemsTag);
            
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement(ItemTag);

                reader.ReadStartElement(KeyTag);
                var key = (string)s.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement(ValueTag);
                var value = (string)s.Deserialize(reader);
                reader.ReadEndElement();
                
                // Pairs are added to whatever Items already holds; a repeated key makes
                // Dictionary.Add throw ArgumentException.
                Items.Add(key, value);

                reader.ReadEndElement();
                
                // Skips whitespace so that the loop test sees the Items end tag after the last
                // entry.
                reader.MoveToContent();
            }
            
            if (!itemsAreEmpty)
            {
                reader.ReadEndElement();
            }
            
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var s = new XmlSerializer(typeof(string));

            // The enclosing Table element is opened and closed by the caller, so only Items and
            // its children are written here.
            writer.WriteStartElement(ItemsTag);

            foreach (var item in Items)
            {
                writer.WriteStartElement(ItemTag);

                writer.WriteStartElement(KeyTag);
                s.Serialize(writer, item.Key);
                writer.WriteEndElement();

                writer.WriteStartElement(ValueTag);
                s.Serialize(writer, item.Value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
