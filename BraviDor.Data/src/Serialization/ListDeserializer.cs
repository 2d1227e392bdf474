/*
 * Builds a List from an XML element by reading the text of its PossibleValues and Value children.
 */
using BraviDor.Data.Types;
using System.Linq;
using System.Xml.Linq;

namespace BraviDor.Data.Serialization
{
    public static class ListDeserializer
    {
        private const string PossibleValuesElementName = "PossibleValues";
        private const string ValueElementName = "Value";
        private const string StringElementName = "string";

        public static List Deserialize(XElement listElement)
        {
            var list = new List();

            var possibleValuesElement = listElement.Element(PossibleValuesElementName);
            // Stays null when there is no PossibleValues element, and becomes an empty list when
            // that element has no string children.
            list.PossibleValues = possibleValuesElement?.Elements(StringElementName)
                .Select(s => s.Value)
                .ToList();

            var valueElement = listElement.Element(ValueElementName);
            // With no Value element, list.Value keeps whatever the List constructor set.
            if (valueElement != null)
            {
                var values = valueElement.Elements(StringElementName);
                // For example, <Value><string>a</string><string>b</string></Value> yields "a",
                // while <Value>abc</Value> yields "abc".
                list.Value = values.Any() ?
                    valueElement.Element(StringElementName)?.Value :
                    valueElement.Value;
            }

            return list;
        }
    }
}
