/*
 * Identifies one revision of a media item by its media Guid and revision number. It adds a static
 * test for unset values, a "guid\revision" text form and a value comparison.
 */
using System;
using BraviDor.Data.Mapping;

namespace BraviDor.Data
{
    [Serializable]
    public class MediaRevision
    {
        public Guid MediaId { get; set; }

        [MappedTo("RevisionNo")]
        public int Revision { get; set; }

        public MediaRevision()
        {
        }

        public MediaRevision(Guid mediaId, int revision)
        {
            MediaId = mediaId;
            Revision = revision;
        }

        public static bool IsNullOrNotSet(MediaRevision mediaRevision)
        {
            // Null, an empty MediaId or revision 0 all count as unset.
            return mediaRevision == null || mediaRevision.MediaId == Guid.Empty || mediaRevision.Revision == 0;
        }

        public override string ToString()
        {
            return string.Format("{0}\\{1}", MediaId, Revision);
        }

        /// <summary>
        /// This overloads Equals rather than overriding it, so object.Equals and == still compare
        /// references.
        /// </summary>
        public bool Equals(MediaRevision other)
        {
            return other != null && MediaId == other.MediaId && Revision == other.Revision;
        }
    }
}
