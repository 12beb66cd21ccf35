/*
 * Stores a settings object as indented JSON in a file named after the settings in a given
 * directory, and reads it back as the requested type. When the file does not exist, reading
 * returns a new instance made by the type's parameterless constructor, so defaults come from that
 * type.
 */
using System;
using System.IO;
using System.Text.Json;

namespace obdera.tools
{
    /// <summary>
    /// Чтение и запись настроек в файл dir/name.json
    /// </summary>
    public static class SettingsManager
    {
        private static JsonSerializerOptions _options = new JsonSerializerOptions()
        {
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static object GetSettings(string name, bool isGlobal, string dir, Type type)
        {
            string path = Path.Combine(dir, name + ".json");
            if (!File.Exists(path))
            {
                return Activator.CreateInstance(type);
            }
            return JsonSerializer.Deserialize(File.ReadAllText(path), type, _options);
        }

        public static void SetSettings(string name, bool isGlobal, string dir, object settings, Type type)
        {
            File.WriteAllText(Path.Combine(dir, name + ".json"), JsonSerializer.Serialize(settings, type, _options));
        }
    }
}
