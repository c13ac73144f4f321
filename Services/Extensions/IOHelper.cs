using System.IO;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>Writes the program's saved data to its files.</summary>
    public static class IOHelper
    {
        /// <summary>Writes the text to the file, replacing what it held; the file's folder is made when missing.</summary>
        public static void SaveData(string fileName, string data)
        {
            var folder = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllText(fileName, data ?? string.Empty);
        }
    }
}
