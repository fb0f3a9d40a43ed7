/*
 * Holds fixed text used by other code: analytics event names, intray headers and type keys, titles
 * for adding a file, and a prompt for an action's reason, each kept as a public static string in a
 * small holder class.
 */
namespace LanteRex.Core.Helpers
{
    public static class AnalyticsEvents
    {
        public static string RecentDocumentRefreshed = "Recent Documents Refreshed";
        public static string MyIntrayRefreshed = "My Intray Refreshed";
        public static string FilingCabinetsRefreshed = "Filing Cabinets Refreshed";

        public static string SearchPerformed = "Search Performed";

        public static string DocumentViewed = "Document Viewed";

        public static string UserSignedOut = "User Signed Out";

        public static string AuthenticationFailure = "Authentication Failure";
    }


    public static class OtherIntraysHeaders
    {
        public static string Groups = "GROUPS";
        public static string Users = "USERS";
    }

    public static class IntrayTypeName
    {
        public static string MyIntray = "MYINTRAY";
        public static string GroupIntrays = "GROUPINTRAY";
        public static string UserIntrays = "USERINTRAY";
    }

    /// <summary>
    /// Unlike its neighbours this class is not static, so it can be instantiated, but every member
    /// is static and is reached through the class name.
    /// </summary>
    public class AddFileProperties
    {
        public static string AddFileTitle = "Add File";
        public static string UploadingTitle = "Uploading...";
        public static string SelectIntrayTitle = "Intray";
    }
    public static class StaticStrings
    {
        public static string ReasonsTitle = "Please specify the reason for choosing this action.";
    }
}
