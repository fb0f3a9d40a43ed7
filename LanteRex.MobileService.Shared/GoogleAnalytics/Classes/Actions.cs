/*
 * Holds the names of user actions as shared string values, one field per action. Each string is
 * exactly its field name.
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public static class Actions
    {
        /// <summary>
        /// These are static readonly fields rather than const, so other assemblies read the value
        /// at run time instead of copying it in at compile time.
        /// </summary>
        public static readonly string View = "View";
        public static readonly string Share = "Share";
        public static readonly string MoveIntray = "MoveIntray";
        public static readonly string ViewIndexes = "ViewIndexes";
        public static readonly string ViewAttachment = "ViewAttachment";
        public static readonly string LoadRecents = "LoadRecents";
        public static readonly string Keyword = "Keyword";
        public static readonly string Keyindex = "Keyindex";
        public static readonly string Action = "Action";
        public static readonly string AddComment = "AddComment";
        public static readonly string UploadFile = "UploadFile";
        public static readonly string UploadPhoto = "UploadPhoto";
        public static readonly string UploadShare = "UploadShare";
    }
}
