/*
 * Declares the per-platform operations that shared code relies on: loading files, cleaning up and
 * locating the cache, save paths for a FileItem, mail item and attachment handling, device,
 * orientation and version queries, and QR code retrieval. It also exposes the settings and the
 * file-system wrapper, so callers can reach both through one platform object.
 */
using System.Threading.Tasks;
using LanteRex.Core.Models;

namespace LanteRex.Core.Interfaces
{
    public interface IPlatformService
    {
        byte[] LoadFile(string fileName);
        MailItem CreateMailItem(FileItem fileItem);

        /// <summary>
        /// Deletes the cached files that are older than 24 hours.
        /// </summary>
        void DeleteCachedFilesOlderThan24Hours();

        void DeleteAllCachedFiles();
        string LocalFullFilePath(FileItem fileItem);
        string AppVersion();
        string GetSavePath(FileItem fileItem);
        string GetTemporarySavePath(FileItem fileItem);
        bool IsRenderedInWebViewer(FileItem fileItem);
        bool IsCached(FileItem fileItem);
        Task<Result> MoveToCacheFolder(string source, string destination);
        ILanteRexSettings Settings { get; }
        ISystemIoWrapper SystemIoWrapper { get; }

        /// <summary>
        /// Read-only capability flag for converting TIF files to PDF on this platform.
        /// </summary>
        bool SupportsTifToPdfConversion { get; }
        AppDeviceInfo GetDeviceInfo { get; }
        string LocalStorageDirectory { get; }

        DeviceDisplayOrientation DeviceDisplayOrientation { get; }
        DeviceDisplayOrientation GetCurrentDisplayOrientation();

        GoPlatform Platform { get; }
        Task<Result<string>> GetQrCodeViaCabiBond();
        Result SaveAttachment(FileItem attachment);

        /// <summary>
        /// Local path of file icons
        /// </summary>
        string IconsPath { get; }
    }
}
