/*
 * Declares thin file, directory and path operations grouped by name prefix, with creation times as
 * DateTime values. Code that depends on this interface can work against it instead of calling the
 * file system directly.
 */
using System;

namespace LanteRex.Core.Interfaces
{
    public interface ISystemIoWrapper
    {
        bool DirectoryExists(string directoryPath);
        void CreateDirectory(string directoryPath);
        void DirectoryDelete(string directoryPath);
        string[] DirectoryGetAllFiles(string filePath);
        string[] DirectoryGetDirectories(string path);
        DateTime DirectoryGetCreationTime(string directoryPath);

        bool FileExists(string filePath);
        void FileWriteAllBytes(string path, byte[] data);
        string FileDirectoryName(string filePath);
        byte[] FileReadAllBytes(string filePath);
        DateTime FileGetCreationTime(string filePath);
        void FileSetAttributesToNormal(string filePath);
        void FileDelete(string filePath);
        void FileMove(string source, string destination);
        void FileSetAttributesToReadOnly(string filePath);

        /// <summary>
        /// Two-part and three-part overloads; the three-part form joins path1, path2 and path3 in
        /// that order.
        /// </summary>
        string PathCombine(string path1, string path2);
        string PathCombine(string path1, string path2, string path3);
        string PathGetExtension(string filePath);
        string PathGetFileNameWithoutExtension(string filePath);
    }
}
