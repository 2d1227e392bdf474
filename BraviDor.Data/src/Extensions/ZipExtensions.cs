using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace BraviDor.Data.Extensions
{
    /// <summary>
    /// Defines extension methods for ZipExtensions
    /// </summary>
    internal static class ZipExtensions
    {
        /// <summary>
        /// Extracts the zip archive entries.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="destination"></param>
        /// <param name="overwrite"></param>
        public static void Extract(this ZipArchiveEntry entry, string destination, bool overwrite = false)
        {
            // Ensures that the destination directory exists.
            if (!Directory.Exists(destination))
                Directory.CreateDirectory(destination);

            // Gets the full path to ensure that relative segments are removed.
            var root = Path.GetFullPath(destination).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Entries whose names hold ".." or rooted paths resolve outside root and are skipped
            // without an error.
            var path = Path.GetFullPath(Path.Combine(destination, ToShareEntryName(entry.FullName)));
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return;

            // A trailing '/' marks a directory entry in a zip, which has no content to extract.
            if (entry.FullName.EndsWith("/"))
            {
                Directory.CreateDirectory(path);
                return;
            }

            var directory = Path.GetDirectoryName(path);

            if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory) == false)
                Directory.CreateDirectory(directory);

            if (overwrite)
            {
                entry.ExtractToFile(path, true);
                return;
            }

            // When overwrite is off, an existing file is left untouched and no exception is
            // raised.
            if (File.Exists(path) == false)
                entry.ExtractToFile(path, false);
        }

        /// <summary>
        /// Archives name the share's folders "Packages/", "Layers/", "Files/", "Media/"...; the
        /// share keeps them in lower case, which a case-sensitive file system tells apart. Gives
        /// the entry name with its top folder in lower case.
        /// </summary>
        /// <param name="entryName"></param>
        public static string ToShareEntryName(string entryName)
        {
            int topFolderEnd = entryName.IndexOf('/');
            return topFolderEnd > 0 ? entryName.Substring(0, topFolderEnd).ToLowerInvariant() + entryName.Substring(topFolderEnd) : entryName;
        }

        /// <summary>
        /// Adds a directory to an archive.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="sourceDirectory"></param>
        /// <param name="pathInArchive"></param>
        public static void AddDirectory(this ZipArchive zip, string sourceDirectory, string pathInArchive = "")
        {
            pathInArchive = CreateDirectoryEntry(zip, pathInArchive);

            // Loop through each file system entry
            foreach (var path in Directory.EnumerateFileSystemEntries(sourceDirectory, "*", SearchOption.AllDirectories))
            {
                // Only the first occurrence of the source prefix is replaced, matching
                // case-insensitively. For example, with source C:\a, C:\a\b\c.txt becomes b/c.txt
                // under an empty pathInArchive.
                var regEx = new Regex(Regex.Escape($"{sourceDirectory}\\"), RegexOptions.IgnoreCase);
                var relative = regEx.Replace(path, pathInArchive, 1).Replace("\\", "/").Trim('/');

                // Is it a directory? Then just create it.
                if (Directory.Exists(path))
                {
                    zip.CreateEntry($"{relative}/");
                    continue;
                }

                // Otherwise strip off file name and make sure the destination directory exists
                if (File.Exists(path))
                {
                    var separatorIndex = relative.LastIndexOf("/", StringComparison.Ordinal);
                    // AddFile appends the file name itself, so only the containing directory part
                    // is passed here.
                    zip.AddFile(path, separatorIndex < 0 ? string.Empty : relative.Substring(0, separatorIndex));
                }
            }
        }

        /// <summary>
        /// Adds a file to an archive.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="sourceFile"></param>
        /// <param name="pathInArchive"></param>
        public static void AddFile(this ZipArchive zip, string sourceFile, string pathInArchive = "")
        {
            pathInArchive = CreateDirectoryEntry(zip, pathInArchive);
            var info = new FileInfo(sourceFile);
            // pathInArchive is either empty or ends in '/' after CreateDirectoryEntry, so plain
            // concatenation gives a valid entry name.
            zip.CreateEntryFromFile(sourceFile, string.IsNullOrEmpty(pathInArchive) ? info.Name : pathInArchive + info.Name);
        }

        /// <summary>
        /// Creates an empty directory entry in an archive.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="pathInArchive"></param>
        /// <returns></returns>
        private static string CreateDirectoryEntry(ZipArchive zip, string pathInArchive)
        {
            if (pathInArchive == null)
                pathInArchive = string.Empty;

            if (string.IsNullOrEmpty(pathInArchive))
                return pathInArchive;

            // .Net require directory seperator of \ to be /
            pathInArchive = pathInArchive.Replace("\\", "/");

            // First create a directory (that is part of the path)
            if (pathInArchive.EndsWith("/") == false)
                pathInArchive += "/";

            // This check avoids adding duplicate directory entries, because ZipArchive accepts
            // duplicate names.
            if (zip.Entries.FirstOrDefault(e => e.FullName == pathInArchive) == null)
                zip.CreateEntry(pathInArchive);

            return pathInArchive;
        }
    }
}
