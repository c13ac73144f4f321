using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// The saved mappings (permission levels, users and groups, content types, columns ...), one JSON
    /// file a kind in the program's local store (the file path is an SKConstant). Each file holds the
    /// mappings of several source/destination pairs, told apart by the Key the mapping carries;
    /// saving a mapping replaces the one saved under the same key.
    /// </summary>
    public static class MappingsStore
    {
        private static readonly object _lock = new object();

        private class SavedMapping
        {
            public MappingFor MappingFor { get; set; }

            public string Key { get; set; }

            public JToken Mapping { get; set; }
        }

        /// <summary>The mapping saved in the file under key (keys compare ignoring case); null when there is none.</summary>
        public static T GetSavedMappings<T>(string filePath, string key) where T : class
        {
            if (key == null)
                return null;
            lock (_lock)
            {
                var saved = Read(filePath).FirstOrDefault(m => string.Equals(m.Key, key, StringComparison.OrdinalIgnoreCase));
                return saved?.Mapping?.ToObject<T>();
            }
        }

        /// <summary>Saves the mapping under its Key, replacing what that key held; a mapping without a key is not saved.</summary>
        public static void SaveMappings<T>(MappingFor mappingFor, T mapping, string filePath) where T : class
        {
            if (mapping == null)
                return;
            var token = JToken.FromObject(mapping);
            var key = (string)token["Key"];
            if (string.IsNullOrEmpty(key))
                return;
            lock (_lock)
            {
                var saved = Read(filePath);
                saved.RemoveAll(m => string.Equals(m.Key, key, StringComparison.OrdinalIgnoreCase));
                saved.Add(new SavedMapping { MappingFor = mappingFor, Key = key, Mapping = token });
                IOHelper.SaveData(filePath, JsonConvert.SerializeObject(saved, Formatting.Indented));
            }
        }

        private static List<SavedMapping> Read(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return new List<SavedMapping>();
            try
            {
                return JsonConvert.DeserializeObject<List<SavedMapping>>(File.ReadAllText(filePath)) ?? new List<SavedMapping>();
            }
            catch (JsonException)
            {
                // A damaged file holds no usable mappings; the next save writes it anew.
                return new List<SavedMapping>();
            }
        }
    }
}
