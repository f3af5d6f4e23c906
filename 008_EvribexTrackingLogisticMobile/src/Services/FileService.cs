/*
 * Wraps System.IO file and directory calls in instance methods. Each method passes its path
 * straight to File or Directory and returns the result unchanged. GetFiles is the only one with
 * its own logic.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile.Services
{
    public class FileService
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// File.Create overwrites any existing file, and the caller must dispose the returned
        /// stream.
        /// </summary>
        public Stream CreateFileStream(string file)
        {
            return File.Create(file);
        }

        public string FileReadAllText(string file)
        {
            return File.ReadAllText(file);
        }

        public byte[] FileReadAllBytes(string file)
        {
            return File.ReadAllBytes(file);
        }

        public void FileWriteAllText(string file, string text)
        {
            File.WriteAllText(file, text);
        }

        public void FileWriteAllBytes(string file, byte[] data)
        {
            File.WriteAllBytes(file, data);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Also creates any missing parent folders and does nothing if the folder already exists.
        /// </summary>
        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Lists only files directly inside the folder, not in subfolders, and returns null rather
        /// than throwing when the folder is missing.
        /// </summary>
        public List<string> GetFiles(string path)
        {
            if (!Directory.Exists(path))
                return null;

            return Directory.GetFiles(path).ToList();
        }
    } 
}
