/*
 * A media item of the media library with its revisions, and the reboot choice of a reader.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Types
{
    public class MediaInfo
    {
        public Guid Id { get; set; }
        public string Vendor { get; set; }
        public string Language { get; set; }
        public string SoftwareName { get; set; }
        public string Version { get; set; }
        public List<int> Revisions { get; set; } = new List<int>();
    }

    public enum RebootPreference
    {
        Prompt,
        Force,
        Suppress
    }
}
