/*
 * Wraps one DirectoryEntry and provides typed reads of its attributes, value appends, integer
 * writes, and a Save that commits them. Reads go through the Properties cache. Writes go to the entry's
 * Properties cache and reach the directory only when Save is called. The wrapped entry is either
 * created from a path or taken as passed, and is not disposed here.
 */
namespace AM.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;

    /// <summary>
    /// Class for getting information from a Directory Object
    /// </summary>
    public class DirectoryObject
    {
        /// <summary>
        ///  DirectoryEntry object in AD
        /// </summary>
        private DirectoryEntry _dirEntry;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Ldap:// path to a user in AD</param>
        public DirectoryObject(string path)
        {
            // Creating a DirectoryEntry does not contact the directory; the bind happens on first
            // property access.
            _dirEntry = new DirectoryEntry(path);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dirEntry">DirectoryEntry in AD</param>
        public DirectoryObject(DirectoryEntry dirEntry)
        {
            _dirEntry = dirEntry;
        }

        /// <summary>
        /// Gets the string property value
        /// </summary>
        /// <param name="propertyName">The property name</param>
        /// <returns>String value of property</returns>
        public string GetStringPropertyValue(string propertyName)
        {
            string retVal = null;
            object returnValue;
            // The value is read from the entry's Properties, so the name must be the directory's
            // attribute name, such as those in ADConstants.
            returnValue = _dirEntry.Properties[propertyName].Value;
            retVal = returnValue.ToString();

            return retVal;
        }

        /// <summary>
        /// Gets the integer property value
        /// </summary>
        /// <param name="propertyName">The property name</param>
        /// <returns>Int value of property</returns>
        public int GetIntPropertyValue(string propertyName)
        {
            int retVal = 0;
            object returnValue;
            returnValue = _dirEntry.Properties[propertyName].Value;
            // The value is converted to int (LDAP servers other than Active Directory hand it over
            // as text), so the attribute must hold a 32-bit integer such as userAccountControl.
            retVal = Convert.ToInt32(returnValue);

            return retVal;
        }

        /// <summary>
        /// Gets the String[]  property value
        /// </summary>
        /// <param name="propertyName">The property name</param>
        /// <returns>String[] value of property</returns>
        public string[] GetStringArrayPropertyValue(string propertyName)
        {
            Object[] retVal = null;
            string[] stringArrayRetVal = null;
            // An attribute holding one value gives that value alone, not an array; it becomes a
            // one-element array. An attribute without values gives null.
            object value = _dirEntry.Properties[propertyName].Value;
            retVal = value as Object[] ?? (value == null ? null : new Object[] { value });
           
            if (retVal != null)
            {
                // Each element is cast, not converted, to string, so a non-string element throws
                // InvalidCastException.
                stringArrayRetVal = Array.ConvertAll<object, string>(retVal, (object obj) => {  return (string)obj; } );
            }

            return stringArrayRetVal;
        }

        /// <summary>
        /// Appends a string value to the AD object property
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="propertyValue">Property value</param>
        public void AppendStringValue(string propertyName, string propertyValue)
        {
            // This adds to the attribute's cached values instead of replacing them. The change
            // stays local until Save.
            _dirEntry.Properties[propertyName].Add(propertyValue);
        }

        /// <summary>
        /// Sets int property on the AD object
        /// </summary>
        /// <param name="propertyName">The property name</param>
        /// <param name="value">The property value</param>
        public void SetPropertyInt(string propertyName, int value)
        {
            // This replaces every cached value of the attribute with the single int. It stays
            // local until Save. Mono's directory client commits values as text only.
            _dirEntry.Properties[propertyName].Value = Type.GetType("Mono.Runtime") == null ? (object)value : value.ToString();
        }

        /// <summary>
        /// Commits any changes made to the DirectoryObject.
        /// </summary>
        public void Save()
        {
            // Writes all changes made through AppendStringValue and SetPropertyInt to the
            // directory in one commit.
            _dirEntry.CommitChanges();
        }

        /// <summary>
        /// Returns the properties of the DirectoryObject
        /// </summary>
        /// <returns>List<String> of property names</returns>
        public List<String> GetProperties()
        {
            List<String> returnValue = new List<String>();
            PropertyCollection props = _dirEntry.Properties;
            if (props == null)
            {
                return returnValue;
            }

            // Only the property names are copied, not their values.
            foreach (String prop in props.PropertyNames)
            {
                returnValue.Add(prop);
            }

            return returnValue;
        }
    }
}
