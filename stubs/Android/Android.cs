// Stand-in for Mono.Android (the Android platform as Xamarin binds it): the members LanteRex.Droid
// and its main activity call. The app's package, version and file provider come from the
// AndroidManifest.xml beside the app, its resources from the Resources folder and Resource class
// beside it, its files from the stand-in device's folder (LANTEREX_DEVICE_DIR); the main looper is
// the UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.App
{
    /// <summary>Declares an activity; the launcher starts the one marked MainLauncher.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        internal void PerformCreate(Android.OS.Bundle icicle) => OnCreate(icicle);
    }

    /// <summary>How the system drives an activity's lifecycle.</summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Android.OS.Bundle icicle) => activity.PerformCreate(icicle);
    }

    public class Application : Context
    {
        /// <summary>The application's context, there before any activity.</summary>
        public static Context Context { get; } = new Application();
    }
}

namespace Android.Content
{
    public class Context
    {
        internal static string DeviceFolder => Environment.GetEnvironmentVariable("LANTEREX_DEVICE_DIR") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanteRex");

        public PackageManager PackageManager { get; } = new PackageManager();
        public string PackageName => Manifest.Package;
        public Resources Resources => Resources.App;

        /// <summary>The app's private files folder, created on first use.</summary>
        public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(DeviceFolder, "files")).FullName);

        /// <summary>Hands the intent to another app; the device's screen shows what it opened, and the user comes straight back.</summary>
        public void StartActivity(Intent intent)
        {
            Xamarin.Forms.Platform.Android.TextScreen.Print($"opened in another app: {intent.Data}" + (intent.Type == null ? "" : $" ({intent.Type})"));
            Xamarin.Forms.Platform.Android.Platform.Current?.PauseAndResume();
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action) { Action = action; }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }
    }

    /// <summary>The AndroidManifest.xml installed beside the app.</summary>
    internal static class Manifest
    {
        private static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        private static readonly XElement Root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        internal static string Package => (string)Root.Attribute("package");
        internal static string VersionName => (string)Root.Attribute(A + "versionName");
        internal static int VersionCode => (int)Root.Attribute(A + "versionCode");

        /// <summary>The paths resource (e.g. "@xml/provider_paths") of the file provider with this authority, or null.</summary>
        internal static string FileProviderPaths(string authority) => Root.Descendants("provider")
            .Where(p => ((string)p.Attribute(A + "authorities"))?.Split(';').Contains(authority) == true)
            .SelectMany(p => p.Elements("meta-data"))
            .Where(m => (string)m.Attribute(A + "name") == "android.support.FILE_PROVIDER_PATHS")
            .Select(m => (string)m.Attribute(A + "resource"))
            .FirstOrDefault();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager
    {
        /// <summary>Only the app itself is installed on the stand-in device.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Manifest.Package)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = Manifest.VersionName, VersionCode = Manifest.VersionCode };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The resource table: the platform ids the stand-in views use and the app's resources as its
    /// generated Resource class (named by [assembly: ResourceDesigner]) numbers them.
    /// </summary>
    public class Resources
    {
        internal static Resources App { get; } = new Resources();

        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>
        {
            ["android:id/search_close_btn"] = Android.Widget.SearchView.CloseButtonId
        };

        private Resources()
        {
            var designer = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => (Assembly: a, Attribute: a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>()))
                .FirstOrDefault(d => d.Attribute?.IsApplication == true);
            var types = designer.Assembly?.GetType(designer.Attribute.FullName)?.GetNestedTypes() ?? Type.EmptyTypes;
            foreach (var type in types.Where(t => t.Name != "Styleable"))
                foreach (var field in type.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    _ids[$"{Manifest.Package}:{type.Name.ToLowerInvariant()}/{field.Name}"] = (int)field.GetRawConstantValue();
        }

        /// <summary>The id of "package:type/entry", the type and package defaulting to the arguments; 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var colon = name.IndexOf(':');
            var package = colon < 0 ? defPackage : name.Substring(0, colon);
            var rest = name.Substring(colon + 1);
            var slash = rest.IndexOf('/');
            var type = slash < 0 ? defType : rest.Substring(0, slash);
            return _ids.TryGetValue($"{package}:{type}/{rest.Substring(slash + 1)}", out var id) ? id : 0;
        }

        public string GetResourceEntryName(int resid) =>
            _ids.Where(p => p.Value == resid).Select(p => p.Key.Substring(p.Key.IndexOf('/') + 1)).FirstOrDefault() ??
            throw new Java.Lang.Exception($"Resource ID #0x{resid:x}");

        /// <summary>The file behind a resource reference such as "@xml/provider_paths".</summary>
        internal static string FilePath(string reference) =>
            Path.Combine(AppContext.BaseDirectory, "Resources", reference.TrimStart('@').Replace('/', Path.DirectorySeparatorChar) + ".xml");
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>A thread's message queue; the main looper's thread is the UI thread.</summary>
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        private Looper(Thread thread) { Thread = thread; }

        public static Looper MainLooper { get; private set; }
        public Thread Thread { get; }

        /// <summary>Makes the calling thread the UI thread; awaits there come back to it.</summary>
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
        }

        /// <summary>Runs the main queue until Quit; an exception escaping a message ends the app, as on Android.</summary>
        public static void Loop()
        {
            foreach (var message in MainLooper._queue.GetConsumingEnumerable())
            {
                try
                {
                    message();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
                    Environment.Exit(1);
                }
            }
        }

        public void Quit() => _queue.CompleteAdding();

        internal bool Post(Action action)
        {
            try
            {
                _queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }

    public class Handler
    {
        private readonly Looper _looper;

        public Handler(Looper looper) { _looper = looper; }

        public bool Post(Action action) => _looper.Post(action);
    }

    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper) { _looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _looper.Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                if (_looper.Post(() => { try { d(state); } finally { done.Set(); } }))
                    done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _text;

        private Uri(string text) { _text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(int argb) { Argb = argb; }

        internal int Argb { get; }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
    }
}

namespace Android.Runtime
{
    /// <summary>Names the app's generated Resource class.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Renumbers library resources to the app's ids; the app here has no library resources.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public int Id { get; set; } = -1;
        internal Android.Graphics.Color? Background { get; private set; }

        public void SetBackgroundColor(Android.Graphics.Color color) => Background = color;

        public View FindViewById(int id) => FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;

        public void AddView(View child) => _children.Add(child);

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        internal override View FindViewTraversal(int id) =>
            base.FindViewTraversal(id) ?? _children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
    }
}

namespace Android.Widget
{
    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }

        internal int ImageResource { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;
    }

    /// <summary>A search field whose close button, as on Android, has the id android:id/search_close_btn.</summary>
    public class SearchView : Android.Views.ViewGroup
    {
        internal const int CloseButtonId = 0x1020380;

        public SearchView(Context context) : base(context)
        {
            AddView(new ImageView(context) { Id = CloseButtonId });
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings
    {
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
    }

    /// <summary>A web view that keeps what it was given to load: a URL or inline data.</summary>
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        internal string Data { get; private set; }

        public void LoadUrl(string url)
        {
            Url = url;
            Data = null;
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            Url = null;
            Data = data;
        }
    }
}

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname) { Path = pathname; }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string CanonicalPath => new FileInfo(AbsolutePath).ResolveLinkTarget(true)?.FullName ?? AbsolutePath;

        /// <summary>Gives the owner read permission (or takes it away); false when the file is not there.</summary>
        public bool SetReadable(bool readable)
        {
            if (!System.IO.File.Exists(Path) && !Directory.Exists(Path))
                return false;
            var mode = System.IO.File.GetUnixFileMode(Path);
            System.IO.File.SetUnixFileMode(Path, readable ? mode | UnixFileMode.UserRead : mode & ~UnixFileMode.UserRead);
            return true;
        }
    }
}
