// Stand-in for ZetaLongPaths.ZlpDirectoryInfo: a folder's name, path, dates and attributes and its
// files and sub-folders, read through System.IO. A listing that could not read an entry marks it
// with IsError and ErrorMessage.
using System;
using System.IO;
using System.Linq;

namespace ZetaLongPaths
{
    public class ZlpDirectoryInfo
    {
        public ZlpDirectoryInfo(string path)
        {
            FullName = path;
        }

        public string FullName { get; }

        public string Name
        {
            get
            {
                string trimmed = FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string name = Path.GetFileName(trimmed);
                return string.IsNullOrEmpty(name) ? FullName : name;
            }
        }

        public bool Exists => Directory.Exists(FullName);

        public DateTime CreationTime => Directory.GetCreationTime(FullName);

        public DateTime LastWriteTime => Directory.GetLastWriteTime(FullName);

        public FileAttributes Attributes => File.GetAttributes(FullName);

        /// <summary>Whether the entry could not be read while listing its folder.</summary>
        public bool IsError { get; set; }

        public string ErrorMessage { get; set; }

        public ZlpFileInfo[] GetFiles()
        {
            return Directory.GetFiles(FullName).Select(f => new ZlpFileInfo(f)).ToArray();
        }

        public ZlpDirectoryInfo[] GetDirectories()
        {
            return Directory.GetDirectories(FullName).Select(d => new ZlpDirectoryInfo(d)).ToArray();
        }

        public DirectoryInfo ToBuiltIn()
        {
            return new DirectoryInfo(FullName);
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
