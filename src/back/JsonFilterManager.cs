/*
 * Turns a request key into a JSON string built from the database held by the single WebDataManager
 * instance, and leaves that string in JsonData. A caller runs ParseFromUrl and then reads JsonData
 * and ContentType. The key "razdels" lists every section with its type and element count, and
 * "info" describes the database. Any other key that names a section returns that section's values,
 * and anything else yields an error object. JsonData is static and shared, so each call replaces
 * the previous result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

using obdera.spm.db;

namespace obdera.spm.back
{
    /// <summary>
    /// Ответы /json/... и /api/... по данным базы из WebDataManager
    /// </summary>
    public static class JsonFilterManager
    {
        // Типы разделов в порядке spmDBManager.GetAllRazdels
        private static readonly string[] _types = { "int", "string", "float", "double", "bool", "int[]", "string[]", "float[]", "double[]", "bool[]" };

        /// <summary>
        /// Relaxed escaping writes Cyrillic and other non-ASCII text as is rather than as escape
        /// sequences.
        /// </summary>
        private static JsonSerializerOptions _options = new JsonSerializerOptions()
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static string ContentType { get; } = "application/json; charset=utf-8";

        public static string JsonData { get; private set; } = string.Empty;

        public static void ParseFromUrl(string url, Dictionary<string, string> parameters = null)
        {
            // Passing null returns the existing instance and keeps whatever database it already
            // holds.
            spmDB db = WebDataManager.GetWebDataManager(null).DB;
            IDictionary[] allRazdels = spmDBManager.GetAllRazdels(db);
            object res = new { error = "Неизвестный запрос: " + url };

            if (url == "razdels")
            {
                List<object> razdels = new List<object>();
                for (int t = 0; t < allRazdels.Length; t++)
                {
                    foreach (DictionaryEntry razdel in allRazdels[t])
                    {
                        // The type comes from the position of the dictionary in GetAllRazdels, so
                        // _types must stay in that order; a name found in the sixth dictionary is
                        // reported as int[].
                        razdels.Add(new { name = razdel.Key, type = _types[t], count = ((ICollection)razdel.Value).Count });
                    }
                }
                res = razdels;
            }
            else if (url == "info")
            {
                // With no parameters the null-conditional index gives null, which string
                // concatenation treats as empty, so stl becomes just "stl/Name.stl".
                res = new
                {
                    name = db.DataBaseName,
                    created = db.DataBaseDateOfCreate,
                    modified = db.DataBaseDateOfModify,
                    path = WebDataManager.GetWebDataManager(null).SPBPath,
                    stl = parameters?["serverUrl"] + "stl/" + db.DataBaseName + ".stl"
                };
            }
            else
            {
                // Every dictionary is checked without stopping, so if one name exists under two
                // types the later one in GetAllRazdels order wins.
                foreach (IDictionary razdels in allRazdels)
                {
                    if (razdels.Contains(url))
                    {
                        res = new { name = url, values = razdels[url] };
                    }
                }
            }

            JsonData = JsonSerializer.Serialize(res, _options);
        }
    }
}
