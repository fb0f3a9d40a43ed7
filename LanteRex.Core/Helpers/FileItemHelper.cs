/*
 * Turns service file records into display items, sorts them, fills the per-cabinet preference
 * lists in the settings, builds detail rows and analytics events, and deletes day-old attachment
 * copies. ConvertToFileItems reads the File Name preferences that LoadPreferredIndexes writes into
 * the settings, and it sets the group heading that SortResultsByIndex then sorts on. Settings and
 * file access come from the IPlatformService registered in SimpleIoc, so it must be registered
 * before any of these methods runs. The static flags and the pending send request are shared by
 * the pages, which set and read them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Response;

namespace LanteRex.Core.Helpers
{
    /// <summary>
    /// Document helpers: the DTO conversion (display name from the File Name preference, group
    /// heading from the Group Search By preference), the per-cabinet preference defaults, index
    /// tables, analytics events and the navigation flags the pages share.
    /// </summary>
    public static class FileItemHelper
    {
        public static bool PreviousPageIsModal { get; set; }
        public static bool IsAddingFileToVcGo { get; set; }
        public static bool RefreshRequired { get; set; }
        public static bool TabPagesCreated { get; set; }
        public static DocumentToSendRequest DocumentToSendRequest { get; set; }

        /// <summary>
        /// Resolved on every access rather than stored, so a service registered again through
        /// IocFactory.Replace is the one used from then on.
        /// </summary>
        private static IPlatformService PlatformService => SimpleIoc.Default.GetInstance<IPlatformService>();

        /// <summary>
        /// A null groupBy means no grouping, which gives every item an empty heading.
        /// </summary>
        public static FileItem[] ConvertToFileItems(this FileItemDto[] dtos, PreferredIndexes groupBy = null)
        {
            // Read once, before the loop, so every record in the batch is named from the same
            // preference list.
            var fileNamePreferences = PlatformService.Settings.FileNamePreferences;

            return dtos.Select(dto =>
            {
                var file = new FileItem
                {
                    FileId = dto.FileId,
                    Version = dto.Version,
                    Extension = dto.Extension,
                    Date = dto.Date,
                    EntryDate = dto.EntryDate,
                    Level01Name = dto.Level01Name,
                    Level01Id = dto.Level01Id,
                    FolderId = dto.FolderId,
                    SectionValue = dto.SectionValue,
                    FileSize = dto.FileSize,
                    OriginalFileName = dto.OriginalFileName,
                    Indices = dto.Indices ?? new Dictionary<string, string>()
                };
                // Null when the record's cabinet has no File Name preference; IndexValue then
                // returns null and the fallbacks below decide the name.
                var nameIndex = fileNamePreferences.FirstOrDefault(p => p.CabinetId == dto.Level01Id)?.Index;
                // The Original File Name choice reads the record's own file name rather than an
                // index; any other number is looked up as an index value.
                var name = nameIndex == NonIndexPreferences.OriginalFileNameIndexNumber ? dto.OriginalFileName : IndexValue(file, nameIndex);
                // The first value that is not blank wins: the preferred value, then the service's
                // display value, then the original file name, otherwise an empty string. A value
                // made only of spaces counts as missing.
                file.NameRow = new[] { name, dto.Value, dto.OriginalFileName }.FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)) ?? string.Empty;
                file.GroupHeader = new GroupHeader { Title = GroupTitle(file, groupBy) };
                return file;
            }).ToArray();
        }

        /// <summary>Dates group newest first; index values and no grouping sort by heading, then name.</summary>
        public static List<FileItem> SortResultsByIndex(List<FileItem> files, PreferredIndexes groupBy)
        {
            // Date groupings sort on the date alone, newest first, so items keep date order inside
            // each month heading.
            if (groupBy?.Index == NonIndexPreferences.LastModifiedDateIndexNumber)
                return files.OrderByDescending(f => f.Date).ToList();
            if (groupBy?.Index == NonIndexPreferences.EntryDateIndexNumber)
                return files.OrderByDescending(f => f.EntryDate).ToList();
            // With no grouping every heading is empty, so this falls through to plain name order.
            return files.OrderBy(f => f.GroupHeader.Title).ThenBy(f => f.NameRow).ToList();
        }

        private static string GroupTitle(FileItem file, PreferredIndexes groupBy)
        {
            // A null grouping and the None choice give the same empty heading.
            if (groupBy == null || groupBy.Index == NonIndexPreferences.NoneIndexNumber) return string.Empty;
            // Full month name and year, so every document modified in the same month shares one
            // heading.
            if (groupBy.Index == NonIndexPreferences.LastModifiedDateIndexNumber) return file.Date.ToString("MMMM yyyy");
            if (groupBy.Index == NonIndexPreferences.EntryDateIndexNumber) return file.EntryDate.ToString("MMMM yyyy");
            // A document without a value for the grouping index gets an empty heading and sorts
            // with the ungrouped ones.
            return IndexValue(file, groupBy.Index) ?? string.Empty;
        }

        /// <summary>
        /// The number is padded to two digits to form the key, so index 7 reads "Index07" and index
        /// 12 reads "Index12". A null index or an absent key gives null.
        /// </summary>
        private static string IndexValue(FileItem file, int? index) =>
            index.HasValue && file.Indices.TryGetValue($"Index{index:00}", out var value) ? value : null;

        /// <summary>Each cabinet names its documents by the service's display value until the user picks an index.</summary>
        public static void LoadPreferredIndexes()
        {
            var settings = PlatformService.Settings;
            // The result replaces the setting, so cabinets that are gone lose their preference and
            // new cabinets start at None.
            settings.FileNamePreferences = DefaultsPerCabinet(settings, settings.FileNamePreferences, PreferenceTypes.FileName,
                NonIndexPreferences.NoneIndexNumber, NonIndexPreferences.NoneDisplayName);
        }

        public static void LoadGroupSearchByPreferredIndexes()
        {
            var settings = PlatformService.Settings;
            settings.GroupSearchByPreferences = DefaultsPerCabinet(settings, settings.GroupSearchByPreferences, PreferenceTypes.GroupSearchBy,
                NonIndexPreferences.NoneIndexNumber, NonIndexPreferences.NoneDisplayName);
        }

        public static void LoadKeyIndexesPreferredIndexes()
        {
            var settings = PlatformService.Settings;
            settings.KeyIndexesPreferences = DefaultsPerCabinet(settings, settings.KeyIndexesPreferences, PreferenceTypes.KeyIndexes,
                NonIndexPreferences.NoneIndexNumber, NonIndexPreferences.NoneDisplayName);
        }

        /// <summary>Keeps the choices made for the cabinets that still exist and adds the default for the others.</summary>
        private static ObservableCollection<PreferredIndexes> DefaultsPerCabinet(ILanteRexSettings settings,
            IEnumerable<PreferredIndexes> existing, PreferenceTypes type, int index, string label)
        {
            // The cabinet list in the settings decides which preferences survive and which
            // cabinets still need a default.
            var cabinets = settings.CabinetAndIndexes.Cabinets;
            // Preferences whose cabinet is no longer in the list are dropped here.
            var kept = existing.Where(p => cabinets.Any(c => c.Id == p.CabinetId)).ToList();
            // The Where is evaluated while AddRange adds to kept, so a cabinet Id that appears
            // twice in the list still gets only one default.
            kept.AddRange(cabinets.Where(c => kept.All(p => p.CabinetId != c.Id)).Select(c => new PreferredIndexes
            {
                CabinetId = c.Id,
                CabinetName = c.Name,
                Index = index,
                IndexLabel = label,
                PreferenceType = (int)type
            }));
            // Sorted by cabinet name, and returned as a new collection rather than a change to the
            // existing one.
            return new ObservableCollection<PreferredIndexes>(kept.OrderBy(p => p.CabinetName));
        }

        /// <summary>
        /// The service's folder id field becomes the profile's FolderId; the other fields copy
        /// across by name.
        /// </summary>
        public static IEnumerable<IntrayProfile> ConvertToIntrayProfiles(this GetOtherIntraysResponse response) =>
            response.IntraysProfiles.Select(i => new IntrayProfile
            {
                Id = i.Id,
                Name = i.Name,
                IntrayType = i.IntrayType,
                FolderId = i.IntrayFolderId,
                CanView = i.CanView
            }).ToList();

        /// <summary>The document's index labels and values, in the cabinet's index order.</summary>
        public static List<DataItem> GetDocumentIndexes(this FileItem file, ILanteRexSettings settings) =>
            settings.CabinetAndIndexes.FolderIndexes
                .Where(i => i.FolderId == file.Level01Id && i.IndexNn != null && file.Indices.ContainsKey(i.IndexNn))
                .OrderBy(i => i.Index)
                .Select(i => new DataItem { Key = i.DisplayName, Value = file.Indices[i.IndexNn] })
                .ToList();

        /// <summary>
        /// Six fixed rows. Both dates are shown as day, short month, year and 24-hour time.
        /// </summary>
        public static List<DataItem> GetSystemIndexes(this FileItem file) => new List<DataItem>
        {
            new DataItem { Key = "Cabinet", Value = file.Level01Name },
            new DataItem { Key = "Section", Value = file.SectionValue },
            new DataItem { Key = NonIndexPreferences.OriginalFileNameDisplayName, Value = file.OriginalFileName },
            new DataItem { Key = "File Size", Value = file.FileSizeString },
            new DataItem { Key = NonIndexPreferences.LastModifiedDateDisplayName, Value = $"{file.Date:d MMM yyyy HH:mm}" },
            new DataItem { Key = NonIndexPreferences.EntryDateDisplayName, Value = $"{file.EntryDate:d MMM yyyy HH:mm}" }
        };

        /// <summary>
        /// The mail's strings go in as they are, so a missing field shows as an empty row rather
        /// than being left out.
        /// </summary>
        public static List<DataItem> GetEmailIndexes(this MailItem mail) => new List<DataItem>
        {
            new DataItem { Key = "From", Value = mail.From },
            new DataItem { Key = "To", Value = mail.To },
            new DataItem { Key = "Cc", Value = mail.Cc },
            new DataItem { Key = "Subject", Value = mail.Subject },
            new DataItem { Key = "Date", Value = mail.Date },
            new DataItem { Key = "Received", Value = mail.ReceivedDate }
        };

        /// <summary>A size in bytes for reading, e.g. 1536 gives "1.5 KB".</summary>
        public static string BytesToString(this long bytes)
        {
            // The last unit caps the scale: 2 PB (2,251,799,813,685,248 bytes) shows as "2048 TB".
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            var unit = 0;
            // Divides by 1024 while the size reaches a whole next unit. For 5,242,880 it divides
            // twice and stops at 5 in "MB".
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            // One decimal at most, and none when it would be zero, so 1024 gives "1 KB". A
            // negative size never enters the loop and stays in bytes.
            return $"{size:0.#} {units[unit]}";
        }

        /// <summary>Removes a saved attachment once it is older than the 24 hours a cached file lives.</summary>
        public static void ClearOldCopies(FileItem attachment, string savePath)
        {
            var io = PlatformService.SystemIoWrapper;
            // A copy created within the last 24 hours is kept, and so is a path with no file.
            if (!io.FileExists(savePath) || io.FileGetCreationTime(savePath).AddHours(24) >= DateTime.Now) return;
            // Attributes are reset before deleting, so a read-only copy can be removed too.
            io.FileSetAttributesToNormal(savePath);
            io.FileDelete(savePath);
        }

        /// <summary>
        /// The view type defaults to an empty string when the caller gives none.
        /// </summary>
        public static CustomDefinitions ToCustomDefinition(this string sourceDimension, string viewType = "") =>
            new CustomDefinitions { SourceDimension = sourceDimension, ViewTypeDimension = viewType };

        public static UserEvent ToDocumentEvent(this FileItem file, string action, IPlatformService platformService) => new UserEvent
        {
            Category = Categories.Document,
            Action = action,
            Label = file.Extension,
            Value = (int)Math.Min(file.FileSize, int.MaxValue)
        };

        /// <summary>A null intray stands for the recent documents.</summary>
        public static UserEvent ToIntrayEvent(this IntrayProfile intray, int fileCount) => new UserEvent
        {
            Category = Categories.Intray,
            Action = intray == null ? Actions.LoadRecents : Actions.View,
            Label = intray == null ? SourceRepo.RecentDocument : intray.GetSourceDimension(),
            Value = fileCount
        };

        public static string GetSourceDimension(this IntrayProfile intray)
        {
            // Id -1 counts as My Intray whatever its type.
            if (intray.Id == -1 || intray.IntrayType == IntrayType.MyIntray) return SourceRepo.MyIntray;
            if (intray.IntrayType == IntrayType.GroupIntray) return SourceRepo.GroupIntray;
            // Any type other than the three named ones is reported as Undefined.
            return intray.IntrayType == IntrayType.UserIntray ? SourceRepo.UserIntray : SourceRepo.Undefined;
        }
    }
}
