/*
 * Small helpers for the share's folder layout and its stored times.
 */
using System;
using System.IO;

namespace BraviDor.Data
{
    public static class DirectoryUtilities
    {
        /// <summary>
        /// The element files (*.xml) of a folder.
        /// </summary>
        public static string[] GetElementXmlFiles(string directory) => Directory.GetFiles(directory, "*.xml");

        /// <summary>
        /// The element folders of a folder, one per stored object.
        /// </summary>
        public static string[] GetElementDirectories(string directory) => Directory.GetDirectories(directory);
    }

    public static class Conversion
    {
        public static DateTime UtcToLocalTime(long utcTicks) => new DateTime(utcTicks, DateTimeKind.Utc).ToLocalTime();
    }
}
