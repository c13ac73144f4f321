// Stand-in for ZetaLongPaths.ZlpFileInfo: a file's name, path, size, dates and attributes, read
// through System.IO. A listing that could not read an entry marks it with IsError and ErrorMessage.
using System;
using System.IO;

namespace ZetaLongPaths
{
    public class ZlpFileInfo
    {
        public ZlpFileInfo(string path)
        {
            FullName = path;
        }

        public string FullName { get; }

        public string Name => Path.GetFileName(FullName);

        public string NameWithoutExtension => Path.GetFileNameWithoutExtension(FullName);

        /// <summary>The extension with its dot (".docx"), or "".</summary>
        public string Extension => Path.GetExtension(FullName);

        public bool Exists => File.Exists(FullName);

        public long Length => new FileInfo(FullName).Length;

        public DateTime CreationTime => File.GetCreationTime(FullName);

        public DateTime LastWriteTime => File.GetLastWriteTime(FullName);

        public FileAttributes Attributes => File.GetAttributes(FullName);

        /// <summary>Whether the entry could not be read while listing its folder.</summary>
        public bool IsError { get; set; }

        public string ErrorMessage { get; set; }

        public FileInfo ToBuiltIn()
        {
            return new FileInfo(FullName);
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
