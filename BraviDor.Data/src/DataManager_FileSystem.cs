using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BraviDor.Data;
using BraviDor.Data.Auditing;
using BraviDor.Data.FileLocking;
using BraviDor.Data.Threading;
using BraviDor.Data.Types;
using Environment = BraviDor.Data.Types.Environment;
using File = System.IO.File;
using DiscUtils;
using DiscUtils.Iso9660;
using DiscUtils.Udf;

namespace BraviDor.Data
{/// <summary>
 /// Partial class for performing file system operations via manager
 /// </summary>
    public partial class DataManager : DataReader
    {
        /// <summary>
        /// Copies a directory and it's sub-directories, or extracts a zip or iso file,
        /// to the destination
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public void PerformFileOperationsSynchronously(string source, string destination)
        {
            MoveFilesTask(source, destination, DiscardProgress, default(CancellationToken)).Wait();
        }

        /// <summary>
        /// A no-op progress handler for callers that want no progress reports, such as the
        /// synchronous copy above.
        /// </summary>
        private void DiscardProgress(ProgressInfo progressInfo)
        {            
        }

        private void EditMedia(MediaInfo mediaInfo)
        {
            string mediaPath = this.MediaPathResolver.GetImportedMediaXmlPath(mediaInfo.Id);
            XDocument document = XDocument.Load(mediaPath);
            if (document.Root != null)
            {
                document.Root.Remove();
            }
            document.Add(GetMediaAsXElement(mediaInfo));
            document.Save(mediaPath);
        }


        public bool UpdateMedia(MediaInfo mediaInfo)
        {
            this.EditMedia(mediaInfo);
            return true;
        }
        #region Private methods/classes       

        /// <summary>
        /// Extracts the contents of the zip file at the <paramref name="source"/> path to <paramref name="destination"/>
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        internal async Task ExtractZip(string source, string destination,Action<ProgressInfo> handler, CancellationToken cancellationToken)
        {
            var progress = new AMProgress(handler);
            try
            {
                await Task.Run(() => ExtractContentsFromZip(source, destination, progress, cancellationToken),cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Progress is reset to zero so the cancelled operation is not shown as partly
                // complete.
                progress.CurrentCount = 0;
                progress.Report("Canceled",true);
                throw;
            }
            catch (Exception)
            {
                progress.Report("Error",true);
                throw;
            }
        }        
        /// <summary>
        /// Extracts the contents of the iso file at the <paramref name="source"/> path to <paramref name="destination"/>
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        internal async Task ExtractIso(string source, string destination,Action<ProgressInfo> handler, CancellationToken cancellationToken)
        {
            var progress = new AMProgress(handler);
            try
            {                
                progress.Report("Calculating ISO file size...");
                using (var isoStream = new FileStream(source, FileMode.Open, FileAccess.Read))
                {
                    // UDF is tried before ISO 9660, because discs with both file systems are read
                    // through UDF. If neither is detected, nothing is extracted and no error is
                    // raised.
                    if (UdfReader.Detect(isoStream))
                    {
                        using (var reader = new UdfReader(isoStream))
                        {
                            progress.TotalCount = await Task.Run(() => DirectorySize(reader.Root, true), cancellationToken);
                            // The size calculation can finish after a cancel request, so the token
                            // is checked again before extraction starts.
                            cancellationToken.ThrowIfCancellationRequested();
                            await ExtractContentsFromIso(reader.Root, destination, "", progress, cancellationToken);
                        }
                    }
                    else if (CDReader.Detect(isoStream))
                    {
                        using (var reader = new CDReader(isoStream, true, true))
                        {
                            progress.TotalCount = await Task.Run(() => DirectorySize(reader.Root, true), cancellationToken);
                            cancellationToken.ThrowIfCancellationRequested();
                            await ExtractContentsFromIso(reader.Root, destination, "", progress, cancellationToken);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Progress is reset to zero so the cancelled operation is not shown as partly
                // complete.
                progress.CurrentCount = 0;
                progress.Report("Canceled",true);
                throw;
            }
            catch (Exception)
            {
                progress.Report("Error",true);
                throw;
            }
        }

        /// <summary>
        /// Copies a directory and it's sub-directories, or extracts a zip or iso file,
        /// to the destination
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public async Task MoveFilesTask(string source, string destination, Action<ProgressInfo> handler, CancellationToken cancellationToken)
        {
            // Only a destination that this call creates is removed after a cancel or an error.
            var destinationExisted = Directory.Exists(destination);
            try
            {
                if (Directory.Exists(source))
                {
                    await CopyDirectory(source, destination, handler, cancellationToken).ConfigureAwait(false);
                }
                else if (File.Exists(source))
                {
                    switch (GetFileExtension(source))
                    {
                        case ".zip":                                
                            await ExtractZip(source, destination,handler, cancellationToken).ConfigureAwait(false);
                            break;
                        case ".iso":                                
                            await ExtractIso(source, destination,handler, cancellationToken).ConfigureAwait(false);
                            break;
                        // Files with any other extension are ignored without error.
                        default:
                            break;
                    }
                }
            }
            catch(OperationCanceledException)                
            {
                if (!destinationExisted)
                    DeleteDirectory(destination);
            }
            catch(Exception)
            {
                if (!destinationExisted)
                    DeleteDirectory(destination);
                throw;
            }
        }        

        private string GetFileExtension(string source)
        {
            var extension = Path.GetExtension(source).ToLower();
            if (extension == ".zip" || extension == ".iso")
                return extension;

            // Covers names with a trailing segment after the real extension. For example,
            // "image.iso.001" drops "001", leaving "image.iso", which gives ".iso". A name without
            // a dot returns an empty string, so the caller does nothing with it.
            var lastPath = source.Split('.').Last();
            extension =  Path.GetExtension(source.Substring(0, source.Length - lastPath.Length).TrimEnd('.')).ToLower();           
            return extension;
        }

        private void DeleteDirectory(string directory)
        {
            if (Directory.Exists(directory))
                Directory.Delete(directory, recursive: true);
        }                     
        
        /// <summary>
        /// Copies all files and folders from the source directory to the destination directory.
        /// If any files are currently present in the source directory, they will be copied as well from
        /// the source directory recursively to the destination directory.
        /// </summary>
        /// <param name="source">Source directory to copy files from.</param>
        /// <param name="destination">Destination directory to copy files to.</param>
        public async Task CopyDirectory(string source, string destination, Action<ProgressInfo> handler, CancellationToken cancellationToken)
        {
            var progress = new AMProgress(handler);
            try
            {
                progress.Report("Calculating directory size...");
                progress.TotalCount = await Task.Run(() => GetDirectorySize(source), cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                await Copy(source, destination, progress, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Progress is reset to zero so the cancelled operation is not shown as partly
                // complete.
                progress.CurrentCount = 0;
                progress.Report("Canceled",true);
                throw;
            }
            catch (Exception)
            {
                progress.Report("Error",true);
                throw;
            }
        }

        private long GetDirectorySize(string path)
        {
            // Total units are file bytes plus one per subdirectory. Copy adds to CurrentCount by
            // bytes written and by one for creating the destination root.
            return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Sum(file => new FileInfo(file).Length) +
                                                 Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories).Sum(file => 1);
        }

        private static long DirectorySize(DiscDirectoryInfo dInfo, bool includeSubDir)
        {
            var totalSize = dInfo.GetFiles().Sum(file => file.Length);

            if (includeSubDir)
            {
                totalSize += dInfo.GetDirectories().Sum(dir => DirectorySize(dir, true));
            }
            return totalSize;
        }

        private async Task Copy(string source, string destination, AMProgress amProgress, CancellationToken cancellationToken)
        {
            if (!Directory.Exists(destination))
            {                
                Directory.CreateDirectory(destination);
                amProgress.CurrentCount++;
            }
            var sourceEntries = Directory.EnumerateFileSystemEntries(source, "*", SearchOption.AllDirectories);
            foreach (var entry in sourceEntries)
            {
                // Escape is needed because paths contain backslashes and dots, which are regex
                // metacharacters. Only the first match is replaced, giving the relative path. For
                // example, source C:\src and entry C:\src\a\b.txt give a\b.txt.
                Regex regex = new Regex(Regex.Escape(source));
                string replace = regex.Replace(entry, "", 1).Trim('\\', '/');
                string destEntry = Path.Combine(destination, replace);
                amProgress.Report($"Copying {"\\" + replace}");
                // Entries come from a recursive enumeration, so a file may be met before its
                // folder exists in the destination. File.Create would then fail. The ordering of
                // the enumeration decides whether that can happen.
                if (Directory.Exists(entry) && !Directory.Exists(destEntry))                
                    Directory.CreateDirectory(destEntry);
                else if (File.Exists(entry))
                {
                    using (FileStream sourceStream = File.Open(entry, FileMode.Open,FileAccess.Read))                    
                    using (FileStream destinationStream = File.Create(destEntry))                        
                    {
                        await CopyFileAsync(sourceStream, destinationStream, amProgress, cancellationToken);
                    }
                }
            }
            amProgress.Report("Done",true);
        }

        private async Task CopyFileAsync(Stream sourceStream, FileStream destinationStream, AMProgress amProgress, CancellationToken cancellationToken)
        {
            // 512 KB buffer (8192 * 64).
            byte[] buffer = new byte[8192* 64];
            int read;
            while((read = await sourceStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) != 0)
            {
                await destinationStream.WriteAsync(buffer, 0, read, cancellationToken);                
                // CurrentCount counts bytes. TotalCount must also be in bytes for the reported
                // ratio to make sense.
                amProgress.CurrentCount += read;
                amProgress.Report();
                // Cancellation is checked after each chunk is written, so at most one extra buffer
                // is copied after a cancel request.
                cancellationToken.ThrowIfCancellationRequested();
            }            
        }       

        private async Task ExtractContentsFromIso(DiscUtils.DiscDirectoryInfo dInfo, string rootPath, string pathInIso, AMProgress amProgress, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrWhiteSpace(pathInIso))
            {
                pathInIso = pathInIso + @"\" + dInfo.Name;
            }
            // Each level appends its own directory name, so the destination mirrors the disc tree.
            // Subdirectories are extracted before the files of the current directory.
            rootPath = rootPath + @"\" + dInfo.Name;
            AppendDirectory(rootPath);

            foreach (var directory in dInfo.GetDirectories())
            {
                await ExtractContentsFromIso(directory, rootPath,pathInIso, amProgress, cancellationToken);                
            }

            foreach (var file in dInfo.GetFiles())
            {
                if (cancellationToken.IsCancellationRequested)
                    cancellationToken.ThrowIfCancellationRequested();

                // The output file is written directly under rootPath. AppendDirectory above has
                // already tried to create that folder.
                using(var fileStr = file.OpenRead())
                using (var fileStreams = File.Create(rootPath + @"\" + file.Name))
                {
                    amProgress.Report($"Copying {"\\" + file.FullName}");
                    await CopyFileAsync(fileStr,fileStreams, amProgress, cancellationToken);
                }
            }
        }

        /// <summary>
        /// If creation fails because the path is missing or too long, the method retries with the
        /// parent directory. In that case only an ancestor is created, not the requested path.
        /// </summary>
        private static void AppendDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (DirectoryNotFoundException)
            {
                AppendDirectory(Path.GetDirectoryName(path));
            }
            catch (PathTooLongException)
            {
                AppendDirectory(Path.GetDirectoryName(path));
            }
        }

        private async Task ExtractContentsFromZip(string source, string destination,AMProgress amProgress, CancellationToken cancellationToken)
        {       
            amProgress.Report("Calculating ZIP file size...");
            if (!File.Exists(source))
                return;

            cancellationToken.ThrowIfCancellationRequested();

            using (ZipFile archive = ZipFile.Read(source))
            {
                // Total is the sum of uncompressed sizes, matching the bytes CopyFileAsync adds to
                // CurrentCount.
                amProgress.TotalCount = archive.Entries.Sum(entry => entry.UncompressedSize);
                foreach (ZipEntry entry in archive.Entries)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    amProgress.Report($"Copying {"\\" + entry.FileName}");
                    // Entries ending in "/" are directory entries. They are skipped, because the
                    // folders of file entries are created on demand below.
                    if (!entry.FileName.EndsWith("/"))
                    {
                        // Resolves the entry under the destination and throws if the entry name
                        // would escape it.
                        var fileName = GetPathInsideFolder(destination, entry.FileName);
                        if (String.IsNullOrEmpty(entry.FileName))
                        {
                            Directory.CreateDirectory(fileName);
                        }
                        else
                        {
                            string directoryName = Path.GetDirectoryName(fileName);
                            if (directoryName != null && !Directory.Exists(directoryName))
                            {
                                Directory.CreateDirectory(directoryName);
                            }
                            // An entry ending in a backslash names a folder. Once that folder
                            // exists, no file is written for it.
                            if (entry.FileName.EndsWith("\\"))
                                continue;
                            string path = fileName;                            
                            using (var entryStr = entry.OpenReader())
                            using (var fileStream = File.Create(path))
                            {
                                await CopyFileAsync(entryStr,fileStream, amProgress, cancellationToken);
                            }
                        }
                    }
                }
            }
        }

        private static string GetPathInsideFolder(string folder, string relativePath)
        {
            // An empty folder is treated as the current directory, so the check below still has a
            // base to compare against.
            string baseFolder = string.IsNullOrEmpty(folder) ? "." : folder;
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, relativePath));
            // An entry is accepted only if it resolves to the destination folder itself or to a
            // path beneath it. For example, with folder C:\out, the entry "..\x.txt" resolves to
            // C:\x.txt and throws. Comparing against basePath plus a separator keeps C:\output
            // from passing as a child of C:\out. The comparison ignores case, as Windows paths do.
            if (!string.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), basePath, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("Archive entry '{0}' resolves outside the destination folder.", relativePath));
            }
            return fullPath;
        }
        #endregion

        /// <summary>
        /// Returns a metadata object as an XElement for inclusion inside other parent XElements
        /// </summary>
        /// <param name="metadata">the metadata object to be represented as an XML structure</param>
        protected XElement GetMetadataAsXElement(Metadata metadata)
        {
            XElement metadataElement = new XElement("Metadata");

            if (metadata != null)
            {
                foreach (KeyValuePair<string, string> property in metadata.Properties)
                {
                    XElement propertyElement = new XElement("Property");
                    propertyElement.Add(
                        new XAttribute("name", property.Key),
                        (property.Value ?? ""));
                    metadataElement.Add(propertyElement);
                }
            }
            return metadataElement;
        }
        /// <summary>
        /// Edits the notification xml files to save the read status of the notifications
        /// </summary>
        /// <param name="notification">Notification in read state</param>
        public void EditFileAsRead(INotificationAction notification)
        {
            // Only finished actions have a notification file to mark as read.
            if (!notification.ActionIsFinished)
                return;
            string dir = string.Format(@"{0}\{1}\monitoring\Notifications", AMFileShare, this.Environment.Id);
            // The name is the one SaveNotificationToXml writes: the title cut to 25
            // characters less those a file name cannot hold, then the start time to the
            // millisecond. Otherwise the file is not found.
            // For example, the title "Deploy" started at 2:03:04.005 PM gives "Deploy_" followed
            // by the stamp from yyyyMMddHHmmssfff and ".xml".
            string filePath = dir + @"\" + GetNotificationFileName(notification);
            if(!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }


            if (File.Exists(filePath))
            {
                // A locked file is left unchanged and no error is raised, so the read state is
                // lost for that call.
                if (IsFileLocked(new FileInfo(filePath)))
                {
                    return;
                }
                XDocument file = XDocument.Load(filePath);
                XElement notificationElement = file.Root;

                if (notificationElement != null)
                {
                    XElement itemIsReadElement = notificationElement.Element("ItemIsRead");
                    if (itemIsReadElement != null) itemIsReadElement.SetValue(true.ToString());

                }
                file.Save(filePath);
            }
           
        }

        /// <summary>
        /// Saves the notification (Action state with warning,errors and outputs) to a xml file
        /// </summary>
        /// <param name="notification"></param>
        public void SaveNotificationToXml(INotificationAction notification)
        {
            XDocument file = GetNewDocument();           
            XElement notificationXml = new XElement("Notification",
                new XElement("Title", CleanInvalidXmlChars(notification.Title)),
                new XElement("ItemIsRead", notification.ItemIsRead),
                new XElement("StartTime", notification.StartTime.ToString("yyyy-MM-dd_HH:mm:ss,fff")),
                 new XElement("NotificationStatus", notification.NotificationStatus),
                new XElement("Warnings",
                    notification.GetWarningMessages().Select(msg =>
                        new XElement("Message", 
                            new XElement("Caption", CleanInvalidXmlChars(msg.Key)),
                            new XElement("Contents", CleanInvalidXmlChars(msg.Value))
                        )
                    )
                ),
                new XElement("Errors",
                    notification.GetErrorMessages().Select(msg =>
                        new XElement("Message",
                            new XElement("Caption", CleanInvalidXmlChars(msg.Key)),
                            new XElement("Contents", CleanInvalidXmlChars(msg.Value))
                        )
                    )
                ),
                new XElement("Output",
                    notification.GetOutputLines().Select(itm =>
                        new XElement("Line",
                            new XElement("Message", CleanInvalidXmlChars(itm.Task)),
                            new XElement("Status",itm.Status)
                        )
                    )
                )
            );
            file.Add(notificationXml);
            string dir = string.Format(@"{0}\{1}\monitoring\Notifications", AMFileShare, this.Environment.Id);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Two notifications with the same truncated title and the same millisecond start time
            // share a file, and the later one overwrites the earlier.
            string filePath = dir + @"\" + GetNotificationFileName(notification);
            file.Save(filePath);
        }

        /// <summary>
        /// Deletes all saved notifications (on startup)
        /// </summary>
        public void DeleteNofiticationFiles()
        {            
            DirectoryInfo directory = new DirectoryInfo(string.Format(@"{0}\{1}\monitoring\Notifications", AMFileShare, this.Environment.Id));
            if(directory.Exists)
            {
                // Deletes every stored notification, then recreates the empty folder so later
                // saves can write without checking.
                directory.Delete(true);
            }
            directory.Create();
        }

        /// <summary>
        /// Cleans special characters from text before saving as XML
        /// </summary>
        public static string CleanInvalidXmlChars(string text)
        {
            // From xml spec valid chars: 
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF.
            string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]";
            return Regex.Replace(text, re, string.Empty);
        }

        /// <summary>
        /// The file name of a notification, shared by saving it and marking it read: the title
        /// cut to 25 characters less those a file name cannot hold, then the start time.
        /// </summary>
        private static string GetNotificationFileName(INotificationAction notification)
        {
            return string.Concat((Truncate(notification.Title, 25) ?? "").Split(Path.GetInvalidFileNameChars())) + "_" + notification.StartTime.ToString("yyyyMMddHHmmssfff") + ".xml";
        }

        /// <summary>
        /// Truncates the string to a specific length and appends ".." to the truncated string.
        /// </summary>
        /// <param name="value">The string to truncate.</param>
        /// <param name="maxLength">The maximum length of characters in the truncated string.</param>
        /// <returns>Returns the string truncated to the desired length.</returns>
        private static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // The result can be up to maxLength + 2 characters because ".." is appended. For
            // example, a 30-character title becomes 25 characters plus "..". Null or empty input
            // is returned unchanged.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength) + "..";
        }

        #region Manage Packages
        /// <summary>
        /// Adds the Package sent as an argument to the specified Target
        /// (creating it in the File System)
        /// </summary>
        /// <param name="package"></param>
        public void AddPackage(Package package)
        {
            // The license is checked before validation, so nothing is written without a valid
            // license.
            CheckLicense();
            //first validate the package
            ValidatePackage(package, true);

            //save package
            SavePackageToEnvironment(package, false);

            //add auditing record for current package
            this.AddAuditingRecord(package.Id, package.Name, "Package", ChangeType.Create, "");
        }

        /// <summary>
        /// Saves package in a Target's Environment.Packages list
        /// </summary>
        /// <param name="package"></param>
        /// <param name="retainVersion"></param>
        public void SavePackageToEnvironment(Package package, bool retainVersion, bool addAuditingRecord = false)
        {
            //set path
            string path = string.Format(@"{0}\{1}\config\packages\{2}\Package.xml", AMFileShare, this.Environment.Id, package.Id);

            //set up new XML document for Package
            XDocument file = GetNewDocument();

            //create a new Metadata object if none exists on this Asset
            if (package.Metadata == null)
                package.Metadata = Metadata.CreteNewMetadata();

            //fix the version before creating the element
            this.FixVersion(package, retainVersion);
            //add new XML element
            file.Add(GetPackageAsXElement(package));

            //check for existing path
            string pathToFile = Directory.GetParent(path).ToString();
            if (!Directory.Exists(pathToFile))
                Directory.CreateDirectory(pathToFile);

            //save file
            file.Save(path);

            //set package path
            package.Path = pathToFile;

            //remove existing package from environment (if present)
            this.Environment.Packages.RemoveAll(p => p.Id == package.Id);

            //add back package
            this.Environment.Packages.Add(package);

            //add auditing record
            if (addAuditingRecord)
                this.AddAuditingRecord(package.Id, package.Name, "Package", ChangeType.Update, "");
        }
        
        public void InsertPackage(Package package, ChangeType changeType)
        {
            // The two overloads differ only in the audit record. The plain overload writes none.
            InsertPackage(package);
            this.AddAuditingRecord(package.Id, package.Name, "Package", changeType, "");
        }
        
        public void InsertPackage(Package package)
        {                                   
            //delete existing package
            Package dbPackage = this.Environment.Packages.FirstOrDefault(p => p.Id == package.Id);

            // Any existing copy is fully removed first, including its folder on disk and its
            // global variables, so nothing left over from the old version remains beside the new
            // one.
            if (dbPackage != null)
            {
                RemoveGlobalVariables(dbPackage.Id);                                   
                RemovePackageFromEnvironment(dbPackage);
            }

            //save package to environment
            this.SavePackageToEnvironment(package, true);
        }

        /// <summary>
        /// Writes the Package properties to File System
        /// </summary>
        /// <param name="packageId"></param>
        public void EditPackage(Guid packageId)
        {
            CheckLicense();
            //vaildate the Package
            Package package = this.Environment.Packages.FirstOrDefault(c => c.Id == packageId);
            if (package == null)
                throw new Exception(String.Format(@"Package object with specified ID ({0}) not found", packageId));
            // The lock is taken before validation and before any write. A conflict then stops the
            // edit before the file changes.
            AMFileLocker.TryLockConditions(package);

            this.ValidatePackage(package, false);

            //set path
            string path = string.Format(@"{0}\{1}\config\packages\{2}\Package.xml", AMFileShare, this.Environment.Id, packageId);

            //load existing XML document for Package
            XDocument file = XDocument.Load(path);

            //update the modified date (or create metadata on existing files without metadata)
            Metadata.UpdateMetadata(package.Metadata);

            //remove current XML element
            if (file.Root != null)
                file.Root.Remove();

            //increment patch version
            package.Version += 1;
            package.Version.EnvironmentPrefix = Environment.Prefix;

            //add new XML element
            file.Add(GetPackageAsXElement(package));

            //save file
            file.Save(path);

            //add auditing record for current package
            this.AddAuditingRecord(package.Id, package.Name, "Package", ChangeType.Update, "");
        }
        
        /// <summary>
        /// Writes the Package properties to File System
        /// </summary>
        /// <param name="package"></param>
        public void EditPackage(Package package)
        {
            // The package file is written first, including the version increment. Variables and
            // action items are written after it.
            this.EditPackage(package.Id);

            ResolveFileFolderVariablePaths(package.PrivateVariables.Cast<IVariable>().ToList(),false, package);

            //write private variables
            foreach (var variable in package.PrivateVariables)
            {
                this.EditVariable(variable.Id,variable.ParentId);
            }

            // Variables are resolved before each write so file and folder paths are stored in
            // their resolved form.
            ResolveFileFolderVariablePaths(this.Environment.Variables.Where(v => v.ParentId == package.Id).Cast<IVariable>().ToList(), false, package);

            //write private variables in environment. Should only be variable definition at this time
            foreach (var variable in this.Environment.Variables.Where(v => v.ParentId == package.Id))
            {
                this.EditVariable(variable.Id, variable.ParentId);
            }

            ResolveFileFolderVariablePaths(package.OverriddenVariables.Cast<IVariable>().ToList(), false, package);

            //Write overridden variables
            foreach (var overriddenVariable in package.OverriddenVariables)
            {                
                this.SetVariableOverride(overriddenVariable);
            }

            //write action items
            foreach (var actionItem in package.ActionSets.SelectMany(actionSet => actionSet.ActionItems))
            {
                ResolveFileFolderVariablePaths(actionItem.Variables.Cast<IVariable>().ToList(), false, package);
                this.EditActionItem(package, actionItem);
            }
        }
        /// <summary>
        /// Deletes a package object (XML doc) from File System
        /// </summary>
        /// <param name="packageId"></param>
        public void DeletePackage(Guid packageId)
        {
            CheckLicense();
            //get package object
            Package package = this.Environment.Packages.FirstOrDefault(p => p.Id == packageId);
            if (package == null)
                throw new Exception(String.Format(@"Package object with specified ID ({0}) not found", packageId));
            // The package, and every layer and collection that uses it, are locked before anything
            // is removed. If a lock fails, the deletion stops before any state has changed.
            AMFileLocker.TryLockConditions(package);

            foreach (var layer in Environment.Layers.Where(l => l.Packages.FirstOrDefault(p => p.Package != null && p.Package.Id == packageId) != null))
                AMFileLocker.TryLockConditions(layer);

            if (Environment.Collections.Any(c => c.Packages.Any(p => p.Package != null && p.Package.Id == packageId)))
            {
                foreach (var collection in Environment.Collections.Where(c => c.Packages.FirstOrDefault(p => p.Package != null && p.Package.Id == packageId) != null))
                    AMFileLocker.TryLockConditions(collection);
            }


            //remove Environment.Packages
            RemovePackageFromEnvironment(package);

            //delete overridden Variables
            this.DeleteOverriddenVariables(package.Id);          

            //add auditing record for current package
            this.AddAuditingRecord(package.Id, package.Name, "Package", ChangeType.Delete, "");

            //remove the package from all layers it's used in
            foreach (var layer in this.Environment.Layers)
            {
                //find package
                LayerPackage dblayerPackage = layer.Packages.FirstOrDefault(p => p.Package != null && p.Package.Id == packageId);

                //remove it if present
                if (dblayerPackage != null)
                {
                    // Each affected layer is rewritten immediately after its entry is removed.
                    layer.Packages.Remove(dblayerPackage);

                    //write changes to layer
                    this.EditLayer(layer.Id, true);
                }                                
            }

            //remove the package from all collections it is used in            
            this.RemovePackageFromCollection(packageId);
            
            // Remove the package from all UserTargeted Layers it's used in
            foreach (var userTargetedLayer in this.Environment.UserTargetedLayers)
            {
                //find package
                Package dbPackage = userTargetedLayer.Packages.FirstOrDefault(p => p != null && p.Id == packageId);

                //remove it if present
                if (dbPackage != null)
                {
                    userTargetedLayer.Packages.Remove(dbPackage);

                    //write changes to layer
                    this.EditUserTargetedLayer(userTargetedLayer.Id);
                }
            }

            //release lock in memory
            AMFileLocker.RemoveLock(package);
        }

        private void RemovePackageFromCollection(Guid packageId)
        {
            foreach (var collection in Environment.Collections)
            {
                CollectionPackage packageInCollection =
                    collection.Packages.FirstOrDefault(p => p.Package != null && p.Package.Id == packageId);

                if (packageInCollection != null)
                {
                    collection.Packages.Remove(packageInCollection);
                    EditCollection(collection.Id);
                }
            }
        }

        private void RemovePackageFromEnvironment(Package package)
        {
            // The folder holding Package.xml is deleted recursively, so any other files stored
            // with the package are removed too.
            string packagePath = Directory.GetParent(string.Format(@"{0}\{1}\config\packages\{2}\Package.xml", AMFileShare, this.Environment.Id, package.Id))
                .ToString();
            if (Directory.Exists(packagePath))
            {
                Directory.Delete(packagePath, true);
            }            
            Environment.Packages.Remove(package);
        }

        private void RemovePackageFromEnvironment(Guid packageId)
        {
            Package package = Environment.Packages.FirstOrDefault(p => p.Id == packageId);
            // A missing package id is ignored.
            if (package != null)
            {
                RemovePackageFromEnvironment(package);
            }
        }
        #endregion
    }
}
