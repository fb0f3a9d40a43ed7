// Stand-in for the Android support libraries (Xamarin.Android.Support.Core.Utils and .Design): the
// FileProvider that shares the app's files by content URI, checked as on Android against the
// manifest's provider and the paths of its resource, and the bottom navigation bar.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Java.Lang;

namespace Android.Support.V4.Content
{
    public class FileProvider
    {
        /// <summary>
        /// content://authority/root-name/relative-path for a file under one of the provider's roots;
        /// throws IllegalArgumentException for an undeclared authority or a file under no root.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var paths = Manifest.FileProviderPaths(authority) ??
                throw new IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var path = file.CanonicalPath;
            foreach (var root in XDocument.Load(Resources.FilePath(paths)).Root.Elements("files-path"))
            {
                var folder = Path.GetFullPath(Path.Combine(context.FilesDir.Path, (string)root.Attribute("path") ?? string.Empty))
                    .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (path.StartsWith(folder, StringComparison.Ordinal))
                    return Android.Net.Uri.Parse($"content://{authority}/{Uri.EscapeDataString((string)root.Attribute("name"))}/" +
                        string.Join("/", path.Substring(folder.Length).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString)));
            }
            throw new IllegalArgumentException("Failed to find configured root that contains " + path);
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class BottomNavigationView : Android.Views.ViewGroup
    {
        public BottomNavigationView(Context context) : base(context) { }

        /// <summary>-1 auto (all labelled up to three items, else only the selected one), 0 selected, 1 labelled, 2 unlabelled.</summary>
        public int LabelVisibilityMode { get; set; } = -1;
    }
}
