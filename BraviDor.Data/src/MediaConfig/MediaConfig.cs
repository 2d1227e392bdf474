/*
 * Where the media library lives: {central share}\media, unless the media configuration file in
 * that folder names another MediaPath; and the paths of media items and revisions below it.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace BraviDor.Data.MediaConfig
{
    public static class MediaConfigReader
    {
        public static string GetMediaConfigurationXmlPath(string share) => $@"{share}\media\MediaConfiguration.xml";

        public static string GetMediaPath(string centralPath)
        {
            var configPath = GetMediaConfigurationXmlPath(centralPath);
            if (File.Exists(configPath))
            {
                var mediaPath = XDocument.Load(configPath).Root?.Element("MediaPath")?.Value;
                if (!string.IsNullOrEmpty(mediaPath))
                {
                    return mediaPath;
                }
            }

            return $@"{centralPath}\media";
        }
    }

    public class MediaPathResolver
    {
        private readonly string _mediaPath;

        public MediaPathResolver(string mediaPath)
        {
            _mediaPath = mediaPath;
        }

        public string GetImportedMediaDirectoryPath(Guid mediaId) => $@"{_mediaPath}\{mediaId}";

        public string GetImportedMediaXmlPath(Guid mediaId) => $@"{GetImportedMediaDirectoryPath(mediaId)}\Media.xml";

        public string GetImportedMediaRevisionDirectoryPath(Guid mediaId, int revision) => $@"{GetImportedMediaDirectoryPath(mediaId)}\{revision}";
    }
}
