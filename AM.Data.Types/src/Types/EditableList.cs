/*
 * Wraps a generic List<T> with cloning, default handling and a text form; the default is an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class EditableList<T> : ICloneable, IDefaultable
    {
        public EditableList()
        {
            Items = new List<T>();
        }

        public List<T> Items { get; set; }

        public object Clone()
        {
            // Shallow copy: the new list holds the same element references, so reference-type
            // items are shared with the original.
            var newList = new EditableList<T>();

            if (Items != null)
                newList.Items.AddRange(Items.ToArray());

            return newList;
        }

        public override string ToString()
        {
            var str = new StringBuilder();

            // Items are concatenated with no separator, for example "List items - a- b".
            Items.ForEach(i => str.Append("- " + i.ToString()));

            return string.Format("List items {0}", str);
        }

        public void DefaultValue()
        {
            Items.Clear();
        }

        public bool IsDefault()
        {
            return !Items.Any();
        }
    }
}
