using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// JSON text of the objects the program keeps (saved grid views, copy options of a scheduled
    /// job) and the lists read back from the files they were saved in.
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>The object's JSON text (indented).</summary>
        public static string Serialize<T>(this T value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        /// <summary>The object a JSON text holds (a scheduled job's copy options); default when the text is empty.</summary>
        public static T DeserializeTo<T>(this string json)
        {
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>The list saved in the file; null when the file is missing, empty or not such a list.</summary>
        public static List<T> Deserialize<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return null;
            try
            {
                var text = File.ReadAllText(fileName);
                return string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<List<T>>(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
