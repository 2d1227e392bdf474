/*
 * Marks a property as mapped to another property, named by the string given to the constructor.
 */
namespace BraviDor.Data.Mapping
{
    public class MappedToAttribute : MappingAttribute
    {
        public string PropertyName { get; set; }

        public MappedToAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }
    }
}
