using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZetaLongPaths;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    public class ZetaFileSystemManager : IZetaFileSystemManager
    {
        public IEnumerable<ZlpDirectoryInfo> GetSubdirectories(string path)
        {
            try
            {
                return new ZlpDirectoryInfo(path).GetDirectories();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return new[] { new ZlpDirectoryInfo(path) { IsError = true, ErrorMessage = ex.Message } };
            }
        }

        public IEnumerable<ZlpFileInfo> GetFiles(string path)
        {
            try
            {
                return new ZlpDirectoryInfo(path).GetFiles();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return new[] { new ZlpFileInfo(path) { IsError = true, ErrorMessage = ex.Message } };
            }
        }

        public IEnumerable<ZlpFileInfo> GetEnumerateFiles(string path)
        {
            IEnumerable<string> files;
            try
            {
                files = Directory.EnumerateFiles(path);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return new[] { new ZlpFileInfo(path) { IsError = true, ErrorMessage = ex.Message } };
            }
            return files.Select(f => new ZlpFileInfo(f));
        }
    }
}
