/*
 * Implements StorageSystem over a folder named UnderGradFlash in the user's local application data
 * folder, joining each relative path to it through Full. As in the isolated store, a missing file
 * or folder gives -1, an empty list or nothing done. Writing a file first makes any missing
 * folders on its way. The space checks look at the drive that holds the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnderGradFlash
{
    /// <summary>
    /// Storage in a folder of the local file system, which the data is exported to and imported from.
    /// </summary>
    public class StorageSystemLocal : StorageSystem
    {
        public static readonly StorageSystemLocal Instance = new StorageSystemLocal();

        static string Root
        {
            // SpecialFolderOption.Create makes the application data folder when it is missing, but
            // not the UnderGradFlash folder under it; a write or CreateDirectory makes that one.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "UnderGradFlash"); }
        }

        static string Full(string path)
        {
            // Path.Combine returns a rooted second path as it is, so only relative paths land
            // under Root; "" gives Root itself.
            return Path.Combine(Root, path);
        }

        public override FileStream OpenFileForReading(string path)
        {
            return File.OpenRead(Full(path));
        }

        public override FileStream OpenFileForWriting(string path)
        {
            // The parent folders are made first, since File.Create fails when they are missing.
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return File.Create(Full(path));
        }

        public override void DeleteFile(string path)
        {
            if (File.Exists(Full(path)))
                File.Delete(Full(path));
        }

        public override bool FileExists(string path)
        {
            return File.Exists(Full(path));
        }

        public override long GetFileSize(string path)
        {
            return File.Exists(Full(path)) ? new FileInfo(Full(path)).Length : -1;
        }

        public override void CreateDirectory(string path)
        {
            Directory.CreateDirectory(Full(path));
        }

        public override void DeleteDirectory(string path)
        {
            // With true the contents go too, as the isolated store's recursion does.
            if (Directory.Exists(Full(path)))
                Directory.Delete(Full(path), true);
        }

        public override bool DirectoryExists(string path)
        {
            return Directory.Exists(Full(path));
        }

        public override IEnumerable<string> GetFileNames(string path)
        {
            // The system returns full paths, so only the names are kept, as the isolated store
            // lists them.
            return Directory.Exists(Full(path)) ? Directory.GetFiles(Full(path)).Select(Path.GetFileName) : Enumerable.Empty<string>();
        }

        public override IEnumerable<string> GetDirectoryNames(string path)
        {
            return Directory.Exists(Full(path)) ? Directory.GetDirectories(Full(path)).Select(Path.GetFileName) : Enumerable.Empty<string>();
        }

        public override bool RequestFreeSpace(long amount)
        {
            // The drive is the root of Root's full path, for example C:\ when Root lies under
            // C:\Users.
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Root))).AvailableFreeSpace >= amount;
        }

        public override bool RequestTotalSpace(long amount)
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Root))).TotalSize >= amount;
        }
    }
}
