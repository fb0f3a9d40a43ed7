using System;
using System.Collections.Generic;
using System.IO;
using LanteRex.Core.Helpers;

namespace LanteRex.Core.Models
{
    /// <summary>
    /// The client's view of a document (or of one attachment of an e-mail), built from a FileItemDto
    /// for lists, the cache and the viewer.
    /// </summary>
    public class FileItem
    {
        public int FileId { get; set; }
        public int Version { get; set; }
        public string Extension { get; set; }
        public DateTime Date { get; set; }
        public DateTime EntryDate { get; set; }
        public string Level01Name { get; set; }
        public int Level01Id { get; set; }
        public int FolderId { get; set; }
        public string SectionValue { get; set; }
        public long FileSize { get; set; }
        public string OriginalFileName { get; set; }
        public Dictionary<string, string> Indices { get; set; } = new Dictionary<string, string>();

        private string _nameRow;

        /// <summary>
        /// The display name: the value of the cabinet's File Name preference, else the file's own
        /// name (an e-mail's attachment has only that).
        /// </summary>
        public string NameRow { get => _nameRow ?? OriginalFileName; set => _nameRow = value; }

        /// <summary>
        /// 0 is the document itself; 1 and up number the attachments of an e-mail, saved under
        /// AttachmentIdentifier. AttachmentObject holds the mail library's attachment.
        /// </summary>
        public int AttachmentNumber { get; set; }
        public string AttachmentIdentifier { get; set; }
        public object AttachmentObject { get; set; }

        /// <summary>The cached file name: "FileId-VersionExtension", or an attachment's own name.</summary>
        public string FileName => AttachmentNumber > 0 ? OriginalFileName : $"{FileId}-{Version}{Extension}";

        public bool IsEmail => Extension.IsType(FileTypesExtension.FileType.Email);
        public bool IsDocument => !IsEmail;
        public string Icon => $"{FileTypesExtension.GetSupportedFileType(Extension)}Icon.png";

        public string FileSizeString => FileSize.BytesToString();
        public string ModifiedDateAndFileSize => $"{Date:d MMM yyyy} - {FileSizeString}";

        public bool ShowSeparator { get; set; }
        public GroupHeader GroupHeader { get; set; } = new GroupHeader();
    }

    /// <summary>The heading a search result is grouped under.</summary>
    public class GroupHeader
    {
        public string Title { get; set; } = string.Empty;
    }

    /// <summary>A file on the device picked for upload.</summary>
    public class LocalFileItem : FileItem
    {
        public LocalFileItem(DocumentToSendRequest request)
        {
            var file = new FileInfo(request.Path);
            FullName = file.FullName;
            ActionForAnalytic = request.ActionForAnalytic;
            Extension = file.Extension;
            OriginalFileName = NameRow = file.Name;
            FileSize = file.Length;
            Date = file.LastWriteTime;
        }

        public string FullName { get; }
        public string ActionForAnalytic { get; }
        public bool IsLargerThan100Mb => FileSize > 100 * 1048576L;
    }

    /// <summary>The request to upload a local file: its path and the analytics action.</summary>
    public class DocumentToSendRequest
    {
        public string Path { get; set; }
        public string ActionForAnalytic { get; set; }
    }

    /// <summary>One label and value of a document's index table; the default has a null Value.</summary>
    public struct DataItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
