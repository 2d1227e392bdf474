/*
 * Loads key/value pairs from the appSettings section of a CSM.config file in the media folder and
 * caches them per file path in a static Hashtable. Each read of AppSettings rebuilds the path from
 * the PropertyBag, parses the file on first use and returns the cached collection afterwards. A
 * missing file is logged and yields an empty collection, so a lookup on it returns null instead of
 * throwing.
 */
namespace AM.Utilities
{
    using System.Collections;
    using System.Configuration;
    using System.IO;
    using System.Collections.Specialized;
    using System.Xml;
    using CSI.Core;

    /// <summary>
    /// Reads the settings stored in the file CSM.config.  This is a pseudo-replacement for ConfigurationSettings.
    /// </summary>
    public abstract class DllConfigurationSettings
    {
        // Hashtable to store the CSM.config values
        private static Hashtable dllSettings = new Hashtable();

        /// <summary>
        /// Retrieve the AppSettings NameValueCollection (similar to ConfigurationSettings)
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get
            {
                NameValueCollection settings = null;
                // The path is recomputed on every call, so a change to CSI.MediaPath switches to a
                // different cache entry.
                string configFilePath = PropertyBag.Instance.Properties["CSI.MediaPath"] + Path.DirectorySeparatorChar + "CSM.config";
                try
                {
                    // The existence check runs on every call, even when the settings are already
                    // cached.
                    if (File.Exists(configFilePath) == false)
                    {
                        throw new System.IO.FileNotFoundException("Could not find or open config file", configFilePath);
                    }

                    // check if our Hashtable contains the settings; if not, read it straight from the XML file
                    settings = dllSettings[configFilePath] as NameValueCollection;
                    // A missing or empty cache entry triggers parsing, so the empty collection stored
                    // while the file was absent is replaced once it exists. A ConfigurationException
                    // from ReadXML is not caught here, so nothing is cached and the next call tries
                    // again.
                    if (settings == null || settings.Count == 0)
                    {
                        ReadXML(configFilePath, out settings);
                        dllSettings[configFilePath] = settings;
                    }
                }
                catch (System.IO.FileNotFoundException fnfe)
                {
                    FileInfo fi = new FileInfo(configFilePath);
                    Log.Verbose("Error in DllConfigurationSettings: file not found: {0}", fi.FullName);
                    Log.Error(fnfe);

                    // settings is still null here because the throw happens before the cache
                    // lookup, so an empty collection is stored for the path.
                    if (settings == null)
                    {
                        settings = new NameValueCollection();
                        // add to hashtable
                        dllSettings[configFilePath] = settings;
                    }
                }
                return settings;
            }
        }

        /// <summary>
        /// Read the settings from the XML
        /// </summary>
        /// <param name="configFile">path to the CSM.config file</param>
        /// <param name="settings">allow the caller to pass the collection by reference</param>
        private static void ReadXML(string configFile, out NameValueCollection settings)
        {
            // initialize the output structure
            settings = new NameValueCollection();

            XmlTextReader reader = null;

            try
            {
                reader = new XmlTextReader(configFile);
                // With no resolver, the reader does not fetch external DTDs or entities referenced
                // by the file.
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;

                // The file must start with a configuration element followed directly by an
                // appSettings element. Anything else there throws XmlException, which is reported
                // below as a ConfigurationException.
                reader.MoveToContent();
                // move past the configuration tag
                reader.ReadStartElement("configuration");

                // move to the appSettings tag
                reader.ReadStartElement("appSettings");

                // now we want to read any add elements
                while (reader.LocalName == "add")
                {
                    // add the key/value
                    string key = reader.GetAttribute("key");
                    // Reading stops at the first node not named add, such as the closing
                    // appSettings tag. An add element without a key aborts the whole read.
                    if (key == null)
                    {
                        throw new ConfigurationException("'key' attribute value must be present");
                    }
                    // NameValueCollection.Add keeps duplicates, so a key listed twice returns both
                    // values joined by a comma.
                    settings.Add(key, reader.GetAttribute("value"));
                    // move to the next element
                    reader.Read();
                }
            }
            catch (XmlException ex)
            {
                // The message and the exception carry the reader's current line, pointing to where
                // parsing stopped.
                throw new ConfigurationException("Error parsing file: " + configFile + " on line #" + reader.LineNumber + ".", ex, configFile, reader.LineNumber);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return;
        }
    }
}
