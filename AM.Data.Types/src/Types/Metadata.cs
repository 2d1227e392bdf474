/*
 * Keeps author and change details as string pairs under fixed keys: author, creation date, last
 * modified date and last modified by. Dates are stored as UTC tick counts in invariant text.
 * CreteNewMetadata starts a record with the current user as author and both dates equal.
 * UpdateMetadata is then called on each change to stamp the editor and the time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class Metadata : ICloneable
    {
        private const string AuthorKey = "Author";
        private const string CreationDateKey = "Creation date";
        private const string LastModifiedDateKey = "Last modified";
        private const string LastModifiedByKey = "Last modified by";

        /// <summary>
        /// When true, UpdateMetadata keeps the stored last-modified-by value instead of replacing
        /// it with the current user.
        /// </summary>
        public bool OverrideAuthor { get; set; }

        public Dictionary<string, string> Properties { get; set; }

        #region Constructors

        public Metadata()
        {
            Properties = new Dictionary<string, string>();
        }


        #endregion

        public string LastAuthor
        {
            get
            {
                if (Properties.ContainsKey(LastModifiedByKey))
                {
                    return Properties[LastModifiedByKey];
                }

                return "";
            }
        }

        public static Metadata CreteNewMetadata()
        {
            var newMetadata = new Metadata();
            // Only the Author key is set here, so LastAuthor returns an empty string until
            // SetLastModifiedBy or UpdateMetadata runs.
            newMetadata.SetDefaultAuthor();

            // Ticks of the UTC time are written with invariant digits, so the text parses the same
            // under any culture.
            var dateString = DateTime.Now.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture);
            newMetadata.Properties.Add(CreationDateKey, dateString);
            newMetadata.Properties.Add(LastModifiedDateKey, dateString);
            
            return newMetadata;
        }
        
        public void SetLastModifiedBy(string author)
        {
            if (!Properties.ContainsKey(LastModifiedByKey))
            {
                Properties.Add(LastModifiedByKey, "");
            }

            Properties[LastModifiedByKey] = author;
        }

        public void SetAuthor(string author)
        {
            if (!Properties.ContainsKey(AuthorKey))
            {
                Properties.Add(AuthorKey, "");
            }

            Properties[AuthorKey] = author;

        }

        private void SetDefaultAuthor()
        {
            string author = GetDefaultAuthor();
            SetAuthor(author);
        }

        private string GetDefaultAuthor()
        {
            using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
            {
                if (currentUser != null)
                {
                    return currentUser.Name;
                }
            }

            return Environment.UserName;
        }

        public static void UpdateMetadata(Metadata metadata)
        {
            if (metadata == null)
            {
                metadata = new Metadata();
                var author = metadata.GetDefaultAuthor();

                metadata.SetAuthor(author);
                metadata.SetLastModifiedBy(author);
            }

            if (!metadata.Properties.ContainsKey(LastModifiedByKey))
            {
                metadata.Properties.Add(LastModifiedByKey, metadata.GetDefaultAuthor());
            }

            var lastModifiedBy = metadata.Properties[LastModifiedByKey];

            // A missing key has just been filled with the current user. With OverrideAuthor false
            // the current user always replaces the value; with it true a stored "svc" stays "svc".
            if (!metadata.OverrideAuthor)
            {
                lastModifiedBy = metadata.GetDefaultAuthor();
            }

            metadata.Properties[LastModifiedByKey] = lastModifiedBy;

            string dateString = DateTime.Now.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture);
            // The last modified date is stamped on every call and added if the key is absent.
            if (metadata.Properties.ContainsKey(LastModifiedDateKey))
            {
                metadata.Properties[LastModifiedDateKey] = dateString;
            }
            else
            {
                metadata.Properties.Add(LastModifiedDateKey, dateString);
            }
        }

        #region Implementation of ICloneable

        public object Clone()
        {
            // Copies every property pair, but OverrideAuthor is not copied and starts false on the
            // copy.
            var copy = new Metadata();

            foreach (var current in Properties)
            {
                copy.Properties.Add(current.Key, current.Value);
            }

            return copy;
        }

        #endregion
    }
}
