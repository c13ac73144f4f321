using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// A list of saved items kept as one JSON file in the program's local store (AppData\Cyrenex);
    /// a missing file holds none. Every read and write takes the store's lock.
    /// </summary>
    internal class JsonStore<T>
    {
        private readonly string _filePath;
        private readonly object _lock = new object();

        public JsonStore(string storeFolderPath, string fileName)
        {
            _filePath = Path.Combine(storeFolderPath ?? DefaultFolder, fileName);
        }

        public static string DefaultFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex");

        public List<T> ReadAll()
        {
            lock (_lock)
                return Read();
        }

        /// <summary>Reads the list, lets change alter it, and writes it back when change returns true.</summary>
        public bool Update(Func<List<T>, bool> change)
        {
            lock (_lock)
            {
                var items = Read();
                if (!change(items))
                    return false;
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                File.WriteAllText(_filePath, JsonConvert.SerializeObject(items, Formatting.Indented));
                return true;
            }
        }

        private List<T> Read()
        {
            if (!File.Exists(_filePath))
                return new List<T>();
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(_filePath)) ?? new List<T>();
        }
    }
}
