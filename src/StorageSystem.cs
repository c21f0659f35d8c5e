using System.IO;
using System.Collections.Generic;

namespace UnderGradFlash
{
    /// <summary>
    /// Implements access to a storage system.
    /// </summary>
    public abstract class StorageSystem
    {
        /// <summary>
        /// Opens the specified file for reading.
        /// </summary>
        /// <param name="path">Pathname of the file to read.</param>
        /// <returns>A stream that can be used to read the file.</returns>
        public abstract FileStream OpenFileForReading(string path);

        /// <summary>
        /// Opens the specified file for writing.
        /// </summary>
        /// <param name="path">Pathname of the file to write.</param>
        /// <returns>A stream that can be used to write the file.</returns>
        public abstract FileStream OpenFileForWriting(string path);

        /// <summary>
        /// Deletes the specified file from storage.
        /// </summary>
        /// <param name="path">Pathname of the file to delete.</param>
        public abstract void DeleteFile(string path);

        /// <summary>
        /// Checks if the specified file exists.
        /// </summary>
        /// <param name="path">A file in storage.</param>
        /// <returns>True if the file exists, false otherwise.</returns>
        public abstract bool FileExists(string path);

        /// <summary>
        /// Returns the size of the specified file.
        /// </summary>
        /// <param name="path">Name of the file to check.</param>
        /// <returns>The file size, or -1 if the file does not exists.</returns>
        public abstract long GetFileSize(string path);

        /// <summary>
        /// Creates the specified directory.
        /// </summary>
        /// <param name="path">Name of the directory to create.</param>
        public abstract void CreateDirectory(string path);

        /// <summary>
        /// Deletes the specified directory.
        /// </summary>
        /// <param name="path">Name of the directory to delete.</param>
        public abstract void DeleteDirectory(string path);

        /// <summary>
        /// Checks if a directory exists.
        /// </summary>
        /// <param name="path">Name of the directory to check.</param>
        /// <returns>True if the directory exists, false otherwise.</returns>
        public abstract bool DirectoryExists(string path);

        /// <summary>
        /// Retrieves an enumeration of all file names at the specified path.
        /// </summary>
        /// <param name="path">Pathname to search.</param>
        /// <returns>An enumeration of all the files in the specified directory.</returns>
        public abstract IEnumerable<string> GetFileNames(string path);

        /// <summary>
        /// Retrieves an enumeration of all the directory names at the specified path.
        /// </summary>
        /// <param name="path">Pathname to search.</param>
        /// <returns>An enumeration of all the directories in the specified directory.</returns>
        public abstract IEnumerable<string> GetDirectoryNames(string path);

        /// <summary>
        /// Checks if the specified about of space is available for use.
        /// </summary>
        /// <param name="amount">Number of bytes free.</param>
        /// <returns>True if the requested free space is available, false otherwise.</returns>
        public abstract bool RequestFreeSpace(long amount);

        /// <summary>
        /// Checks if the specified amount of space exists.
        /// </summary>
        /// <param name="amount">Number of free bytes.</param>
        /// <returns>True if the requested space exists, false otherwise.</returns>
        public abstract bool RequestTotalSpace(long amount);


        /// <summary>
        /// Walks the specified directory and all of its subdirectories.
        /// </summary>
        /// <param name="path">The directory to walk.</param>
        public void DumpDirectory(string path = "")
        {
            // Enumerating the files forces the storage to list them, but nothing is done with each
            // name.
            foreach (var entry in GetFileNames(path))
                { }
            // Recurses into every subdirectory depth-first; the empty default path starts at the
            // storage root.
            foreach (var entry in GetDirectoryNames(path))
                DumpDirectory(Path.Combine(path, entry));
        }

        /// <summary>
        /// Copies a file from one storage system to the current one.
        /// </summary>
        /// <param name="source">The source storage system.</param>
        /// <param name="srcPath">The source file.</param>
        /// <param name="dstPath">The destination file.</param>
        public void CopyFrom(StorageSystem source, string srcPath, string dstPath)
        {
            // A missing source file is skipped silently, leaving any existing destination
            // untouched.
            if (source.FileExists(srcPath))
            {
                // Both streams are disposed in reverse order even if the copy throws.
                using (FileStream inputStream = source.OpenFileForReading(srcPath))
                using (FileStream outputStream = OpenFileForWriting(dstPath))
                    CopyStreams(inputStream, outputStream);
            }
        }

         /// <summary>
         /// Copies one stream to another.
         /// </summary>
         /// <param name="inputStream">The source stream.</param>
         /// <param name="outputStream">The destination stream.</param>
        public static void CopyStreams(Stream inputStream, Stream outputStream)
        {
            // Rewind so the whole source is copied regardless of where the stream was left; the
            // input must be seekable.
            inputStream.Seek(0, SeekOrigin.Begin);
            // Disposing the reader and writer also closes the underlying streams, so neither
            // stream is usable after this call.
            using (var reader = new BinaryReader(inputStream))
            {
                using (var writer = new BinaryWriter(outputStream))
                {
                    // Reads the entire file into memory in one block; Length is cast to int, so
                    // files of 2 GB or more overflow the cast.
                    var data = reader.ReadBytes((int)reader.BaseStream.Length);
                    writer.Write(data);
                }
            }
        }

    }
}
