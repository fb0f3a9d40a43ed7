// Device stand-in for Xamarin.Essentials (the served netstandard build throws for each device call):
// the stand-in phone's description, a portrait display, and a share sheet that shows what it is
// given.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public readonly struct DeviceIdiom
    {
        private readonly string _name;
        private DeviceIdiom(string name) { _name = name; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public override string ToString() => _name;
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;
        private DevicePlatform(string name) { _name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => _name;
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    /// <summary>
    /// Every value here is fixed or taken from the host machine, while Xamarin.Essentials reads the
    /// running device.
    /// </summary>
    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static string Manufacturer => "LanteRex";
        public static string Model => "Stand-in phone";
        public static string Name => Environment.MachineName;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation orientation) { Orientation = orientation; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Always portrait and without size or density, unlike Xamarin.Essentials, which reads the
        /// real display.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(DisplayOrientation.Portrait);
    }

    public static class ExperimentalFeatures
    {
        /// <summary>
        /// The body is empty, so no feature names are kept.
        /// </summary>
        public static void Enable(params string[] featureNames) { }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest(ShareFile file) { File = file; }
        public ShareFile File { get; }
    }

    public static class Share
    {
        /// <summary>The device's share sheet, shown the path it is given; without one, the path goes to the device log.</summary>
        public static Action<string> Sheet { get; set; }

        public static Task RequestAsync(ShareFileRequest request)
        {
            (Sheet ?? (path => Console.WriteLine($"[share] {path}")))(request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
