/*
 * Holds the string keys that name the mobile service's operations, grouped into three classes
 * named after the HTTP verbs GET, PUT and POST. Each value is a const, so the text is copied into
 * any assembly that uses it, and a changed value only takes effect there after that assembly is
 * rebuilt.
 */
using System;
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared
{
    public class ApiGet
    {
        
        public const string Document = "DOCUMENT";
        public const string Version = "VERSION";
        public const string RecentDocuments = "RECENTDOCUMENTS";
        public const string IntrayDocuments = "INTRAYDOCUMENTS";
        public const string GroupIntrays = "GROUPINTRAYS";
        public const string Folders = "FOLDERS";
        public const string Search = "SEARCH";
        public const string RecentIndexes = "RECENTINDEXES";
        public const string Tasks = "TASKS";
        public const string TaskComments = "TASKCOMMENTS";        
        public const string Test = "TEST";
        public const string UploadStatus = "UPLOADSTATUS";
        /// <summary>
        /// The class holds no instance state, so a created instance carries nothing beyond the
        /// constants.
        /// </summary>
        public ApiGet()
        {
        }
    }
    public class ApiPut
    {
        /// <summary>
        /// The value is "DEVICEINFO", which differs from the member name.
        /// </summary>
        public const string UpdateDeviceInfo = "DEVICEINFO";
        public const string MoveToIntray = "MOVETOINTRAY";
        public const string TaskAction = "TASKACTION";
        public const string SignOut = "SIGNOUT";
        public ApiPut()
        {
        }        
    }
    public class ApiPost
    {
        public const string Uploads = "UPLOADS";
        public ApiPost()
        {
        }
    }
}
