/*
 * Deletes standards data from the reporting database by calling a stored procedure with an XML
 * purge definition. PurgeStandards builds that XML from the list of standard IDs through
 * GetPurgeDefinitionXml, reads the connection string from the PropertyBag, and runs the procedure
 * with the ignore-retention parameter set to 1. The classes after SMPurgeHelper exist only to
 * shape that XML for XmlSerializer. PurgeData holds an Entities list and a Relationships list.
 * Each Relationship holds one ParentEntity, and each ParentEntity names the child entity kinds to
 * purge with it.
 */
namespace AM.Utilities.SMPurge
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data.SqlClient;
    using System.Data;
    using CSI.Core;
    using System.Xml.Serialization;
    using System.Xml;

    /// <summary>
    /// Helper for SMPurge tasks
    /// </summary>
    public class SMPurgeHelper
    {
        /// <summary>
        /// Purge standards data from RDB
        /// </summary>
        /// <param name="standardIDs">List of standards to purge</param>
        static public void PurgeStandards(List<Guid> standardIDs)
        {
            try
            {
                // A null or empty list returns before any XML is built or any connection is
                // opened, so the procedure is not called.
                if (null == standardIDs || standardIDs.Count == 0)
                {
                    Log.Verbose("Nothing to purge.");
                    return;
                }

                // The XML is built before the connection opens, so a serialization error surfaces
                // before any database work starts.
                string purgeDefinitionXml = GetPurgeDefinitionXml(standardIDs);

                string connection = PropertyBag.Instance.Properties[PROP_RDB_CONNECTION_STRING];
                using (SqlConnection sqlConnection = new SqlConnection(connection))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(SP_PURGE_UDM_DATA, sqlConnection))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        // CommandTimeout is in seconds, so the 10 * 60 constant allows the
                        // procedure 600 seconds instead of the default 30.
                        sqlCommand.CommandTimeout = SQL_COMMAND_TIMEOUT;

                        // AddWithValue infers the parameter type from the .NET string, so the XML
                        // is passed as Unicode text.
                        sqlCommand.Parameters.AddWithValue(PARAM_PURGE_DEFINITION, purgeDefinitionXml);
                        sqlCommand.Parameters.AddWithValue(PARAM_IGNORE_RETENTION_DAYS, 1);

                        // Execute the command
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while purging standards data.");
                Log.Error(ex);

                // throw; rethrows the same exception with its original stack trace after logging.
                // The using blocks have already disposed the command and the connection by this
                // point.
                throw;
            }
        }

        /// <summary>
        /// Get the XML purge definition
        /// </summary>
        /// <param name="standardIDs">List of standards to purge</param>
        /// <returns>XML string</returns>
        static public string GetPurgeDefinitionXml(List<Guid> standardIDs)
        {
            // Create the Entities section
            List<Entity> entities = new List<Entity>();
            foreach (Guid standardID in standardIDs)
            {
                // Each standard is listed with both name and type set to "Standard", an empty
                // subType that serializes as subType="", and purge option "Delete".
                Entity entity = new Entity(standardID, STANDARD, STANDARD, string.Empty, PURGE_OPTION_DELETE);
                entities.Add(entity);
            }

            // Create the Relationships section
            List<ChildEntity> childEntities = new List<ChildEntity>();
            // One child list naming Section and Check is built once and shared by every
            // ParentEntity below, so changing it would change every relationship.
            childEntities.Add(new ChildEntity(SECTION));
            childEntities.Add(new ChildEntity(CHECK));
            List<Relationship> relationships = new List<Relationship>();
            foreach (Guid standardID in standardIDs)
            {
                Relationship relationship = new Relationship();
                // Example: for one ID g, the root PurgeData element holds an Entities element with
                // one Entity (id g, name and type Standard, empty subType, purgeOption Delete). It
                // also holds a Relationships element with one Relationship whose ParentEntity has
                // the same id, name, type and option, plus a ChildEntities list of Section and
                // Check. A repeated ID appears twice in both lists.
                relationship.ParentEntity = new ParentEntity(standardID, STANDARD, STANDARD, PURGE_OPTION_DELETE, childEntities);
                relationships.Add(relationship);
            }

            PurgeData purgeData = new PurgeData()
            {
                Entities = entities,
                Relationships = relationships
            };

            StringBuilder sb = new StringBuilder();
            // Without this setting the writer would begin the string with an XML declaration
            // naming UTF-16, the encoding used for a StringBuilder target.
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true  // Do not write the XML declaration
            };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(PurgeData));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // its default xsi and xsd namespace declarations to the root element.
                ns.Add(string.Empty, string.Empty);
                xmlSerializer.Serialize(writer, purgeData, ns);
            }

            // No indenting is set, so the whole definition is returned as a single line of text.
            return sb.ToString();
        }
        
        #region Constants and member variables

        /// <summary>
        /// Property to RDB connection string
        /// </summary>
        private static readonly string PROP_RDB_CONNECTION_STRING = @"*CSI.ReportingServer.DBParams.ConnectionString";
       
        /// <summary>
        /// Standafd
        /// </summary>
        private static readonly string STANDARD = @"Standard";
       
        /// <summary>
        /// Section
        /// </summary>
        private static readonly string SECTION = @"Section";
       
        /// <summary>
        /// Check
        /// </summary>
        private static readonly string CHECK = @"Check";
       
        /// <summary>
        /// Purge option
        /// </summary>
        private static readonly string PURGE_OPTION_DELETE = @"Delete";

        /// <summary>
        /// SP to call to delete standards data
        /// </summary>
        private static readonly string SP_PURGE_UDM_DATA = @"[dbo].[spPurgeUDMData]";

        /// <summary>
        /// Name of parameter @PurgeDefinition
        /// </summary>
        private static readonly string PARAM_PURGE_DEFINITION = @"@PurgeDefinition";

        /// <summary>
        /// Name of parameter @IgnoreRetentionDays
        /// </summary>
        private static readonly string PARAM_IGNORE_RETENTION_DAYS = @"@IgnoreRetentionDays";

        /// <summary>
        /// SQL Command time out value
        /// </summary>
        private static readonly int SQL_COMMAND_TIMEOUT = 10 * 60;
        #endregion
    }

    /// <summary>
    /// With no name given, the root element takes the class name, PurgeData.
    /// </summary>
    [XmlRootAttribute]
    public class PurgeData
    {
        [XmlArray("Entities")]
        [XmlArrayItem("Entity")]
        public List<Entity> Entities { get; set; }
       
        [XmlArray("Relationships")]
        [XmlArrayItem("Relationship")]
        public List<Relationship> Relationships { get; set; }
    }

    [XmlRootAttribute]
    public class Entity
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to accept this type, even though
        /// only serialization is used here.
        /// </summary>
        public Entity()
        {
        }

        public Entity(Guid id, string name, string type, string subType, string purgeOption)
        {
            ID = id;
            Name = name;
            Type = type;
            SubType = subType;
            PurgeOption = purgeOption;
        }

        /// <summary>
        /// A Guid attribute is written in its 36-character hyphenated form.
        /// </summary>
        [XmlAttribute("id")]
        public Guid ID { get; set; }
     
        [XmlAttribute("name")]
        public string Name { get; set; }
       
        [XmlAttribute("type")]
        public string Type { get; set; }
       
        [XmlAttribute("subType")]
        public string SubType { get; set; }
       
        [XmlAttribute("purgeOption")]
        public string PurgeOption { get; set; }
    }

    [XmlRootAttribute]
    public class Relationship
    {
        /// <summary>
        /// Serialized as a child element named ParentEntity, after the property.
        /// </summary>
        [XmlElement]
        public ParentEntity ParentEntity { get; set; }
    }


    [XmlRootAttribute]
    public class ParentEntity
    {
        public ParentEntity()
        {
        }

        public ParentEntity(Guid id, string name, string type, string purgeOption, List<ChildEntity> childEntities)
        {
            ID = id;
            Name = name;
            Type = type;
            PurgeOption = purgeOption;
            ChildEntities = childEntities;
        }

        [XmlAttribute("id")]
        public Guid ID { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("purgeOption")]
        public string PurgeOption { get; set; }

        /// <summary>
        /// Serialized as a ChildEntities wrapper element with one ChildEntity element per item. A
        /// null list would leave the wrapper out.
        /// </summary>
        [XmlArray("ChildEntities")]
        [XmlArrayItem("ChildEntity")]
        public List<ChildEntity> ChildEntities { get; set; }
    }

    [XmlRootAttribute]
    public class ChildEntity
    {
        public ChildEntity()
        {
        }

        public ChildEntity(string name)
        {
            Name = name;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
