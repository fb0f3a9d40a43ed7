/*
 * Keeps a per-platform file cache rooted at the document path given to the constructor. It works
 * out where a file or attachment is saved, checks whether it is already there, and moves downloads
 * into place as read-only. Every disk call goes through an ISystemIoWrapper, and settings come
 * from ILanteRexSettings; both are looked up in the SimpleIoc container, so those registrations
 * must exist before a derived class is built. Cleanup removes old subfolders first, then old
 * top-level files, clearing read-only flags before each delete.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;

namespace LanteRex.Core.Services
{
    public abstract class CorePlatformService : IPlatformService
    {
        private readonly string _documentPath;

        /// <summary>
        /// Resolved from the container on each access rather than stored. The constructor calls
        /// Setup, so an override here runs before the derived class's constructor body and cannot
        /// rely on fields that body sets.
        /// </summary>
        public virtual ISystemIoWrapper SystemIoWrapper => SimpleIoc.Default.GetInstance<ISystemIoWrapper>();

        public virtual ILanteRexSettings Settings => SimpleIoc.Default.GetInstance<ILanteRexSettings>();

        /// <summary>
        /// Reads Settings.SessionInfo on every call, so the TIF-to-PDF choice in GetSavePath,
        /// GetTemporarySavePath and IsCached follows the server version of the current session.
        /// </summary>
        public bool SupportsTifToPdfConversion => FeatureCompatibility.SupportsTifToPdfConversion(Settings.SessionInfo.ServerVersion);

        public virtual AppDeviceInfo GetDeviceInfo => new AppDeviceInfo();

        public string LocalStorageDirectory => _documentPath;

        protected CorePlatformService(string documentPath)
        {
            _documentPath = documentPath;

            // Makes sure the cache root exists as soon as the service is built.
            Setup();
        }

        public void Setup()
        {
            if (!SystemIoWrapper.DirectoryExists(_documentPath))
            {
                SystemIoWrapper.CreateDirectory(_documentPath);
            }
        }

        /// <summary>
        /// Returns an empty array both when the file is missing and when reading fails, so callers
        /// cannot tell the two apart.
        /// </summary>
        public byte[] LoadFile(string fileName)
        {
            try
            {
                string filePath = SystemIoWrapper.PathCombine(_documentPath, fileName);
                if (SystemIoWrapper.FileExists(filePath))
                {
                    return SystemIoWrapper.FileReadAllBytes(filePath);
                }
            }
                catch(Exception e)
            {
                Console.WriteLine("Exception in LoadFile: " + e);
            }
            return new byte[0];
        }

        /// <summary>
        /// Age is measured from creation time against local now. For example, a file created at
        /// 09:00 is deleted by a sweep run after 09:00 the next day.
        /// </summary>
        public void DeleteCachedFilesOlderThan24Hours()
        {
            try
            {
                // Old subfolders, such as the attachment folders GetSavePath creates, go first.
                // Only the root's own files are checked next, since DirectoryGetAllFiles does not
                // recurse.
                DeleteDirectories();
                var files = SystemIoWrapper.DirectoryGetAllFiles(_documentPath);
                foreach (var file in files)
                {
                    if (SystemIoWrapper.FileGetCreationTime(file).AddHours(24) < DateTime.Now)
                    {
                        try
                        {
                            SystemIoWrapper.FileSetAttributesToNormal(file);
                            SystemIoWrapper.FileDelete(file);
                        }
                        catch
                        {
                            // ignored: a file in use stays for the next sweep, and the rest go
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Removes each subfolder of the root whose creation time is more than 24 hours old. Any
        /// exception, including one folder that cannot be deleted, ends the loop for the folders
        /// after it.
        /// </summary>
        private void DeleteDirectories()
        {
            try
            {
                var directories = SystemIoWrapper.DirectoryGetDirectories(_documentPath);
                for (int i = 0; i < directories.Length; i++)
                {
                    if (SystemIoWrapper.DirectoryGetCreationTime(directories[i]).AddHours(24) < DateTime.Now)
                    {
                        // Deletes recursively, contents and all, once the read-only flag that the
                        // cache move sets is cleared from the files in it.
                        foreach (var file in SystemIoWrapper.DirectoryGetAllFiles(directories[i]))
                            SystemIoWrapper.FileSetAttributesToNormal(file);
                        SystemIoWrapper.DirectoryDelete(directories[i]);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Clears the whole cache. An exception midway leaves the remaining files in place and is
        /// only written to the console.
        /// </summary>
        public void DeleteAllCachedFiles()
        {
            try
            {
                DeleteDirectories();
                var files = SystemIoWrapper.DirectoryGetAllFiles(_documentPath);
                foreach (var file in files)
                {
                    SystemIoWrapper.FileSetAttributesToNormal(file);
                    SystemIoWrapper.FileDelete(file);
                }
                // The root itself is removed last, so it does not exist again until Setup runs.
                SystemIoWrapper.DirectoryDelete(_documentPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public string LocalFullFilePath(FileItem fileItem)
        {
            try
            {
                string revisedFileName = fileItem.FileName;
                // Spaces are escaped as a URL needs them, e.g. "my doc.pdf" gives
                // "file:/<root>/my%20doc.pdf", which still names the file written by GetSavePath.
                revisedFileName = revisedFileName.Replace(" ", "%20");
                // The result is "file:/" followed by the combined path.
                return "file:/" + SystemIoWrapper.PathCombine(_documentPath, revisedFileName);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in LocalFullFilePath: " + e);
            }
            // An empty string signals a failure, for example a null FileName.
            return "";
        }

        public string GetAttachmentIdentifier(FileItem parentItem, int attachmentNr)
        {
            if (parentItem.AttachmentNumber == 0 && String.IsNullOrWhiteSpace(parentItem.AttachmentIdentifier))
            {
                return $"{parentItem.FileId}.{parentItem.Version}.{attachmentNr}";
            }
            else
            {
                return $"{parentItem.AttachmentIdentifier}.{attachmentNr}";
            }
        }

        /// <summary>
        /// Top-level files go straight into the root. Attachments go into a subfolder named by
        /// their AttachmentIdentifier, which is created here if needed; for example, "a.png" with
        /// identifier "42.3.2" is saved as &lt;root&gt;/42.3.2/a.png.
        /// </summary>
        public string GetSavePath(FileItem fileItem)
        {
            string saveFilePath;
            if (fileItem.AttachmentNumber == 0)
            {
                bool convertToPdf = FileTypesExtension
                        .IsType(fileItem.Extension, FileTypesExtension.FileType.TIF) &&
                    SupportsTifToPdfConversion;
                // ".tiff" is replaced before ".tif", so "scan.tiff" becomes "scan.pdf" rather than
                // "scan.pdff". Replace changes every occurrence in the name, not only the ending.
                string fileNameToSave = convertToPdf
                    ? fileItem.FileName.Replace(".tiff", ".pdf").Replace(".tif", ".pdf")
                    : fileItem.FileName;

                saveFilePath = SystemIoWrapper.PathCombine(_documentPath, fileNameToSave);
            }
            else
            {
                var folderPath = SystemIoWrapper.PathCombine(_documentPath, fileItem.AttachmentIdentifier);
                if (!SystemIoWrapper.DirectoryExists(folderPath))
                {
                    SystemIoWrapper.CreateDirectory(folderPath);
                }

                saveFilePath = SystemIoWrapper.PathCombine(folderPath, fileItem.FileName);
            }
            return saveFilePath;
        }

        /// <summary>
        /// Uses the same name rule as GetSavePath but always places the file in a "temp" subfolder
        /// of the root, which is not created here. Attachments get no folder of their own.
        /// </summary>
        public string GetTemporarySavePath(FileItem fileItem)
        {
            bool convertToPdf = FileTypesExtension
                    .IsType(fileItem.Extension, FileTypesExtension.FileType.TIF) &&
                                SupportsTifToPdfConversion;
            string fileNameToSave = convertToPdf
                ? fileItem.FileName.Replace(".tiff", ".pdf")
                    .Replace(".tif", ".pdf")
                : fileItem.FileName;
            return SystemIoWrapper.PathCombine(_documentPath, "temp", fileNameToSave);
        }

        /// <summary>
        /// Checks only the top-level path that GetSavePath uses for non-attachments. A file counts
        /// as cached only when the item's Version is above zero.
        /// </summary>
        public bool IsCached(FileItem fileItem)
        {
            bool convertToPdf = FileTypesExtension
                    .IsType(fileItem.Extension, FileTypesExtension.FileType.TIF) &&
                                SupportsTifToPdfConversion;
            string fileNameToSave = convertToPdf
                ? fileItem.FileName.Replace(".tiff", ".pdf").Replace(".tif", ".pdf")
                : fileItem.FileName;

            string filePath = SystemIoWrapper.PathCombine(_documentPath, fileNameToSave);
            var isCached = SystemIoWrapper.FileExists(filePath) && fileItem.Version > 0;

            return isCached;
        }

        /// <summary>
        /// Runs on a thread-pool task and reports the outcome through Result instead of throwing.
        /// </summary>
        public async Task<Result> MoveToCacheFolder(string source, string destination)
        {
            return await Task.Run(async () =>
            {
                Result results = new Result {Success = true};
                try
                {
                    // Each of three passes deletes the destination if it is present. A pass whose
                    // delete throws waits 500 ms before the next, except the third. Once the
                    // delete succeeds, later passes find no file and do nothing.
                    for (int i = 0; i < 3; ++i)
                    {
                        int shouldTryAgain = 0;
                        try
                        {
                            if (SystemIoWrapper.FileExists(destination))
                            {
                                SystemIoWrapper.FileSetAttributesToNormal(destination);
                                SystemIoWrapper.FileDelete(destination);
                            }
                        }
                        catch
                        {
                            shouldTryAgain = 1;
                        }

                        if (shouldTryAgain == 1 && i < 2)
                        {
                            await Task.Delay(500);
                        }
                    }

                    // File.Move throws if the destination still exists or the source is missing;
                    // either lands in the catch below and sets Success to false.
                    SystemIoWrapper.FileMove(source, destination);
                    // Marks the cached copy read-only, which is why the delete paths in this class
                    // clear attributes first.
                    SystemIoWrapper.FileSetAttributesToReadOnly(destination);
                }
                catch (Exception)
                {
                    results.Success = false;
                }

                return results;
            });
        }

        /// <summary>
        /// Has no setter, so it keeps its default value unless a derived class overrides it.
        /// GetCurrentDisplayOrientation returns this value.
        /// </summary>
        public virtual DeviceDisplayOrientation DeviceDisplayOrientation { get; }
        public virtual DeviceDisplayOrientation GetCurrentDisplayOrientation() => DeviceDisplayOrientation;

        public virtual GoPlatform Platform => GoPlatform.Unknown;

        public virtual string IconsPath => string.Empty;

        public abstract string AppVersion();
        public abstract MailItem CreateMailItem(FileItem fileItem);
        public abstract bool IsRenderedInWebViewer(FileItem fileItem);
        public abstract Result SaveAttachment(FileItem attachment);

        /// <summary>
        /// No platform here reads the code through the desktop product, so the scan page falls
        /// back to manual entry.
        /// </summary>
        public virtual Task<Result<string>> GetQrCodeViaCabiBond() =>
            Task.FromResult(new Result<string> { Success = false, Status = StatusCode.FailedToConnect });
    }
}
