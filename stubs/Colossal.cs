// Stand-in for the game engine's Colossal libraries (Colossal, Colossal.IO.AssetDatabase,
// Colossal.Localization): locale sources, and settings kept in a file of the working directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Colossal
{
    public interface IDictionaryEntryError
    {
    }

    public interface IDictionarySource
    {
        IEnumerable<KeyValuePair<string, string>> ReadEntries(IList<IDictionaryEntryError> errors, Dictionary<string, int> indexCounts);
    }
}

namespace Colossal.Localization
{
    public class LocalizationManager
    {
        private readonly List<(string localeId, IDictionarySource source)> m_Sources = new();

        public void AddSource(string localeId, IDictionarySource source) => m_Sources.Add((localeId, source));

        /// <summary>
        /// The text of id in the sources added for the locale, else the raw id.
        /// </summary>
        public string Translate(string localeId, string id)
        {
            foreach (var (locale, source) in m_Sources.Where(s => s.localeId == localeId))
            {
                foreach (var entry in source.ReadEntries(new List<IDictionaryEntryError>(), new Dictionary<string, int>()))
                {
                    if (entry.Key == id)
                    {
                        return entry.Value;
                    }
                }
            }
            return id;
        }
    }
}

namespace Colossal.IO.AssetDatabase
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FileLocationAttribute : Attribute
    {
        public FileLocationAttribute(string fileName)
        {
            this.fileName = fileName;
        }

        public string fileName { get; }
    }

    /// <summary>
    /// Settings are stored as JSON in Settings/FILE.json, FILE being the settings class's
    /// FileLocation; the file holds the values of each name loaded into it.
    /// </summary>
    public class AssetDatabase
    {
        public static AssetDatabase global { get; } = new AssetDatabase();

        private static readonly JsonSerializerOptions s_Options = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        private readonly Dictionary<string, object> m_Loaded = new();

        private static string GetPath(object settings)
        {
            return Path.Combine("Settings", settings.GetType().GetCustomAttribute<FileLocationAttribute>().fileName + ".json");
        }

        private static IEnumerable<PropertyInfo> Options(object settings)
        {
            return settings.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite);
        }

        /// <summary>
        /// Reads the stored values of name into settings; where the file holds name, each value it
        /// lacks is taken from defaults.
        /// </summary>
        public void LoadSettings(string name, object settings, object defaults)
        {
            m_Loaded[name] = settings;
            string path = GetPath(settings);
            JsonNode stored = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))?[name] : null;
            if (stored == null)
            {
                return;
            }
            foreach (PropertyInfo option in Options(settings))
            {
                JsonNode value = stored[option.Name];
                option.SetValue(settings, value != null ? value.Deserialize(option.PropertyType, s_Options) : option.GetValue(defaults));
            }
        }

        public void SaveSettingsNow()
        {
            foreach (var file in m_Loaded.GroupBy(l => GetPath(l.Value)))
            {
                var names = file.ToDictionary(l => l.Key, l => Options(l.Value).ToDictionary(o => o.Name, o => o.GetValue(l.Value)));
                Directory.CreateDirectory(Path.GetDirectoryName(file.Key));
                File.WriteAllText(file.Key, JsonSerializer.Serialize(names, s_Options));
            }
        }
    }
}
