/*
 * Forwards each call to the matching System.IO method with no extra logic, so CorePlatformService
 * reaches the disk only through ISystemIoWrapper.
 */
using System;
using System.IO;
using LanteRex.Core.Interfaces;

namespace LanteRex.Core.Services
{
    public class CoreSystemIoWrapper : ISystemIoWrapper
    {
        public bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public void CreateDirectory(string directoryPath)
        {
            // Does nothing if the folder already exists, and creates any missing parent folders.
            Directory.CreateDirectory(directoryPath);
        }

        public void DirectoryDelete(string directoryPath)
        {
            // Passes recursive true, so the folder is deleted together with every file and
            // subfolder inside it.
            Directory.Delete(directoryPath, true);
        }

        public DateTime DirectoryGetCreationTime(string directoryPath)
        {
            // Returns local time, which matches the DateTime.Now comparisons in the cleanup code.
            return Directory.GetCreationTime(directoryPath);
        }

        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public void FileWriteAllBytes(string filePath, byte[] data)
        {
            File.WriteAllBytes(filePath, data);
        }

        public string FileDirectoryName(string filePath)
        {
            return new FileInfo(filePath).DirectoryName;
        }

        public byte[] FileReadAllBytes(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        public DateTime FileGetCreationTime(string filePath)
        {
            return File.GetCreationTime(filePath);
        }

        public void FileSetAttributesToNormal(string filePath)
        {
            // Replaces all attributes with Normal, clearing read-only and any other flags.
            File.SetAttributes(filePath, FileAttributes.Normal);
        }

        public void FileDelete(string filePath)
        {
            File.Delete(filePath);
        }

        public void FileMove(string source, string destination)
        {
            // Throws if the destination already exists.
            File.Move(source, destination);
        }

        public void FileSetAttributesToReadOnly(string filePath)
        {
            // Adds ReadOnly to the current attributes and keeps the rest.
            File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.ReadOnly);
        }

        public string PathCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public string PathCombine(string path1, string path2, string path3)
        {
            return Path.Combine(path1, path2, path3);
        }

        public string PathGetExtension(string filePath)
        {
            return Path.GetExtension(filePath);
        }

        public string PathGetFileNameWithoutExtension(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }

        public string[] DirectoryGetAllFiles(string directoryPath)
        {
            // Returns files in this folder only, not in its subfolders.
            return Directory.GetFiles(directoryPath, "*.*");
        }

        public string[] DirectoryGetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }
    }
}
