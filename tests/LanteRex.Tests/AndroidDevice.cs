using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanteRex.MobileService;
using Newtonsoft.Json.Linq;
using Xunit.Sdk;

namespace LanteRex.Tests
{
    /// <summary>
    /// The app on the stand-in Android device: the built AndroidHost as a child process over a device
    /// folder (fresh unless given), driven through its text screen.
    /// </summary>
    public sealed class AndroidDevice : IDisposable
    {
        private static readonly string Host = typeof(AndroidDevice).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "AndroidHost").Value;

        private readonly Process _process;
        private readonly StringBuilder _screen = new StringBuilder();
        private int _seen;

        /// <param name="serviceUrl">The stand-in service the app signs in to and downloads from, if any.</param>
        public AndroidDevice(string serviceUrl = null, string deviceFolder = null)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.GetFullPath(Host)}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["LANTEREX_DEVICE_DIR"] = Folder = deviceFolder ?? NewFolder();
            start.Environment["HTTPS_PROXY"] = "http://127.0.0.1:9";
            start.Environment["NO_PROXY"] = "127.0.0.1,localhost";
            foreach (var name in new[] { "S3", "COGNITO_IDENTITY_PROVIDER", "COGNITO_IDENTITY" })
                start.Environment["AWS_ENDPOINT_URL_" + name] = serviceUrl ?? "http://127.0.0.1:9";
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { lock (_screen) _screen.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_screen) _screen.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>The device's folder: its files and its settings.</summary>
        public string Folder { get; }

        public static string NewFolder() => Path.Combine(Path.GetTempPath(), "lanterex-tests", Path.GetRandomFileName());

        /// <summary>The app paired by the camera with a fresh code of the service, showing the Recents tab.</summary>
        public static async Task<AndroidDevice> PairedAsync(CabinetService service, string deviceFolder = null)
        {
            var device = new AndroidDevice(service.BaseUrl, deviceFolder);
            device.WaitFor("[Get Started]");
            device.Send("tap Get Started");
            device.WaitFor("[camera]");
            device.Send("scan " + await service.NewPairingAsync());
            device.WaitFor("== Recents ==");
            return device;
        }

        public void Send(string command) => _process.StandardInput.WriteLine(command);

        /// <summary>Sends the command and waits for the screen to show the text; returns what it printed.</summary>
        public string Step(string command, string shows)
        {
            Send(command);
            return WaitFor(shows);
        }

        /// <summary>The settings of the device in the folder, as Plugin.Settings keeps them.</summary>
        public static JObject Settings(string folder)
        {
            var file = Path.Combine(folder, "shared_prefs", "settings.json");
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        /// <summary>
        /// Settings, the preference, the cabinet and its indexes; once the app has saved them (off the
        /// UI thread), back to the Settings tab.
        /// </summary>
        public void ChoosePreference(string preference, string cabinet, params string[] indexes)
        {
            Step("tap Settings", $"[{preference}]");
            Step("tap " + preference, $"== {preference} ==");
            Step("tap " + cabinet, "SELECT INDEX");
            foreach (var index in indexes)
                Step("tap " + index, $"> {index} | (CheckIcon)");
            var key = preference.Replace(" ", string.Empty) + "Preferences";
            var deadline = DateTime.UtcNow.AddMinutes(2);
            while (!indexes.All(index => JArray.Parse((string)Settings(Folder)[key] ?? "[]")
                       .Any(p => (string)p["cabinetName"] == cabinet && (string)p["indexLabel"] == index)))
            {
                if (DateTime.UtcNow > deadline)
                    throw new XunitException($"The {preference} preference was not saved.");
                Thread.Sleep(100);
            }
            Step("back", $"== {preference} ==");
            Step("back", "[Sign out]");
        }

        /// <summary>
        /// Waits (generously) until the screen prints the text after what earlier waits found; returns
        /// what it printed from there up to the text.
        /// </summary>
        public string WaitFor(string text)
        {
            var deadline = DateTime.UtcNow.AddMinutes(2);
            while (true)
            {
                lock (_screen)
                {
                    var printed = _screen.ToString();
                    var found = printed.IndexOf(text, _seen, StringComparison.Ordinal);
                    if (found >= 0)
                    {
                        var from = _seen;
                        _seen = found + text.Length;
                        return printed.Substring(from, _seen - from);
                    }
                    if (_process.HasExited || DateTime.UtcNow > deadline)
                        throw new XunitException($"The screen did not show \"{text}\"; it printed:\n{_screen}");
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                Send("quit");
            if (!_process.WaitForExit(30000))
                _process.Kill(true);
            _process.Dispose();
        }
    }
}
