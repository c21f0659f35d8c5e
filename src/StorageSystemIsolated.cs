/*
 * Implements StorageSystem over the application's per-user isolated store, with paths relative to
 * the store's root and "" as the root itself. Storage.MainStorage and Storage.BackupStorage both
 * return the shared Instance. Each member fetches the store again through Store. DeleteFile,
 * GetFileSize, DeleteDirectory and the two listings check for existence first, so a missing path
 * gives nothing done, -1 or an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace UnderGradFlash
{
    /// <summary>
    /// Storage in the application's isolated store, where the program keeps its data.
    /// </summary>
    public class StorageSystemIsolated : StorageSystem
    {
        public static readonly StorageSystemIsolated Instance = new StorageSystemIsolated();

        static IsolatedStorageFile Store
        {
            get { return IsolatedStorageFile.GetUserStoreForApplication(); }
        }

        public override FileStream OpenFileForReading(string path)
        {
            return Store.OpenFile(path, FileMode.Open, FileAccess.Read);
        }

        public override FileStream OpenFileForWriting(string path)
        {
            // FileMode.Create makes the file or cuts an existing one to zero length, so a write
            // replaces the whole file.
            return Store.OpenFile(path, FileMode.Create, FileAccess.Write);
        }

        public override void DeleteFile(string path)
        {
            if (Store.FileExists(path))
                Store.DeleteFile(path);
        }

        public override bool FileExists(string path)
        {
            return Store.FileExists(path);
        }

        public override long GetFileSize(string path)
        {
            // -1 marks a missing file, so callers can tell it apart from an empty file of length
            // 0.
            if (!Store.FileExists(path))
                return -1;
            using (var stream = OpenFileForReading(path))
                return stream.Length;
        }

        public override void CreateDirectory(string path)
        {
            Store.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the directory with everything in it.
        /// </summary>
        public override void DeleteDirectory(string path)
        {
            // The store removes only empty folders, so files go first, then each subfolder by
            // recursion, then the folder itself.
            if (!Store.DirectoryExists(path))
                return;
            foreach (var file in GetFileNames(path))
                Store.DeleteFile(Path.Combine(path, file));
            foreach (var directory in GetDirectoryNames(path))
                DeleteDirectory(Path.Combine(path, directory));
            Store.DeleteDirectory(path);
        }

        public override bool DirectoryExists(string path)
        {
            return Store.DirectoryExists(path);
        }

        public override IEnumerable<string> GetFileNames(string path)
        {
            // The store lists by search pattern, so "*" is joined to the folder; the root, "",
            // skips the existence check and searches "*".
            return Store.DirectoryExists(path) || path == "" ? Store.GetFileNames(Path.Combine(path, "*")) : Enumerable.Empty<string>();
        }

        public override IEnumerable<string> GetDirectoryNames(string path)
        {
            return Store.DirectoryExists(path) || path == "" ? Store.GetDirectoryNames(Path.Combine(path, "*")) : Enumerable.Empty<string>();
        }

        public override bool RequestFreeSpace(long amount)
        {
            // Compares with the space left now and changes nothing: with 5000 bytes free, 5000
            // gives true and 5001 false.
            return Store.AvailableFreeSpace >= amount;
        }

        public override bool RequestTotalSpace(long amount)
        {
            // Quota is the store's whole allowance, used or not.
            return Store.Quota >= amount;
        }
    }
}
