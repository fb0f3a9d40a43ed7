// Stand-in for Xamarin.Plugin.FilePicker: the picker asks the stand-in screen for a path (through
// AskForPath); no path, or no screen, is a cancelled pick.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData : IDisposable
    {
        public FileData(string fileName, byte[] dataArray)
        {
            FileName = fileName;
            DataArray = dataArray;
        }

        public string FileName { get; }
        public byte[] DataArray { get; }
        public void Dispose() { }
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();
    }

    public class FilePickerImplementation
    {
        /// <summary>Set by the device's screen: asks the user for a file's path.</summary>
        public Func<Task<string>> AskForPath { get; set; }

        public async Task<FileData> PickFile()
        {
            var path = AskForPath == null ? null : await AskForPath();
            return string.IsNullOrWhiteSpace(path) ? null : new FileData(Path.GetFileName(path), File.ReadAllBytes(path));
        }
    }
}
