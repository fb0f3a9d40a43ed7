/*
 * Supplies the Android side of the platform service: app version, device details, settings, viewer
 * choice and handling of stored mail files. CreateMailItem loads a stored message and turns its
 * headers and body into a MailItem. It wraps each attachment as a FileItem that keeps the library
 * attachment object, and SaveAttachment later casts that object back to write it to disk. The
 * attachment number and identifier set there are read back by CreateMailItem to find a nested
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Services;
using Rebex.Mail;
using Android.App;
using Android.Content.PM;
namespace LanteRex.Droid
{
    public class AndroidPlatformService : BasePlatformService
    {
        /// <summary>
        /// A new settings object is created on every access, so nothing set on one instance carries
        /// over to the next read.
        /// </summary>
        public override ILanteRexSettings Settings => new MobilePlatformSettings();

        public override string AppVersion()
        {
            var context = global::Android.App.Application.Context;
            var version = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            // Joins the display version name and the integer build code, so a name of 1.4 with
            // code 27 gives 1.4.27.
            return $"{version.VersionName}.{version.VersionCode}";
        }

        public override bool IsRenderedInWebViewer(FileItem fileItem)
        {
            var fileType = FileTypesExtension.GetSupportedFileType(fileItem.Extension);
            // Videos and all images except bitmaps go to the web viewer. The comparison ignores
            // case, so .BMP is also excluded.
            return (fileType == FileTypesExtension.FileType.Image && !fileItem.Extension.Equals(".bmp", StringComparison.InvariantCultureIgnoreCase)) ||
                   fileType == FileTypesExtension.FileType.Video;
        }

        public override Result SaveAttachment(FileItem attachment)
        {
            try
            {
                var savePath = GetSavePath(attachment);
                FileItemHelper.ClearOldCopies(attachment, savePath);
                // An existing copy at the path is kept rather than overwritten, and a fresh copy
                // is marked read-only after it is written.
                if (!File.Exists(savePath))
                {
                    ((Attachment) attachment.AttachmentObject).Save(savePath);
                    File.SetAttributes(savePath, File.GetAttributes(savePath) | FileAttributes.ReadOnly);
                }

                return PredefinedResults.Ok;
            }
            catch
            {
                // Every exception, including a failed cast or a file error, is reported as this
                // one result.
                return PredefinedResults.FailedToConnect;
            }
        }

        public override MailItem CreateMailItem(FileItem fileItem)
        {
            try
            {
                // Number 0 marks a top-level file stored under its own name. Otherwise the
                // attachment's identifier is used as a folder, so identifier abc and name mail.eml
                // give abc/mail.eml.
                var name = fileItem.AttachmentNumber == 0 ? fileItem.FileName : fileItem.AttachmentIdentifier + "/" + fileItem.FileName;
                var data = LoadFile(name);
                var mail = new MailMessage();
                mail.Load(data);
                var fromAddress = mail.From.ToString();
                var mailItem = new MailItem
                {
                    FileId = fileItem.FileId,
                    Version = fileItem.Version,
                    From = string.IsNullOrWhiteSpace(fromAddress) ? "<Unknown>" : fromAddress,
                    To = mail.To.ToString(),
                    Date = mail.Date == null ? string.Empty : $"{mail.Date.OriginalTime:dd MMM yyyy HH:mm}",
                    ReceivedDate = mail.ReceivedDate == null ? string.Empty : $"{mail.ReceivedDate.OriginalTime:dd MMM yyyy HH:mm}",
                    Cc = mail.CC.ToString(),
                    Subject = mail.Subject
                };
                if (mail.HasBodyText)
                {
                    mailItem.Body = mail.BodyText;
                }
                else if (mail.HasBodyHtml)
                {
                    mailItem.Body = mail.BodyHtml;
                }

                // Plain text is chosen over HTML when both exist. Its line breaks are turned into
                // HTML breaks so it displays like markup.
                if (mail.HasBodyText)
                {
                    mailItem.Body = mailItem.Body.Replace(Environment.NewLine, $@"<br /><br />");
                }

                var attachments = new List<FileItem>();
                var attachmentCount = 0;
                foreach (var attachment in mail.Attachments)
                {
                    // Counting starts at 1, which keeps 0 free for the message itself.
                    attachmentCount++;
                    var item = new FileItem
                    {
                        OriginalFileName = Uri.UnescapeDataString(attachment.FileName),
                        AttachmentNumber = attachmentCount,
                        FileId = fileItem.FileId,
                        Version = fileItem.Version,
                        FileSize = attachment.GetContentLength(),
                        Extension = SystemIoWrapper.PathGetExtension(attachment.FileName),
                        AttachmentObject = attachment,
                        AttachmentIdentifier = GetAttachmentIdentifier(fileItem, attachmentCount)
                    };
                    attachments.Add(item);
                }

                mailItem.Attachments = attachments;
                return mailItem;
            }
            catch (Exception)
            {

            }

            // Any failure while loading or parsing yields an empty MailItem instead of an
            // exception.
            return new MailItem();
        }

        public override GoPlatform Platform => GoPlatform.Android;

        public AndroidPlatformService(string documentPath) : base(documentPath)
        {
        }

        /// <summary>
        /// A new object is built on each read, taking current values from the device.
        /// </summary>
        public override Core.Models.AppDeviceInfo GetDeviceInfo => new Core.Models.AppDeviceInfo
        {
            Idiom = Xamarin.Essentials.DeviceInfo.Idiom.ToString(),
            Manufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer,
            Model = Xamarin.Essentials.DeviceInfo.Model,
            Name = Xamarin.Essentials.DeviceInfo.Name,
            Platform = Xamarin.Essentials.DeviceInfo.Platform.ToString(),
            Type = Xamarin.Essentials.DeviceInfo.DeviceType.ToString(),
            VersionString = Xamarin.Essentials.DeviceInfo.VersionString
        };
    }
}
