/*
 * Saves and loads a model database as a binary file and gives one-based access to its sections.
 * The file holds the name and both dates as DateTime binary values, followed by the ten section
 * groups in a fixed order. Each group is a count of sections followed by a name and an element
 * list per section. The reader and writer walk the groups in the same order, so changing one
 * without the other breaks existing files. Getters return a default for a missing section or
 * index, and setters create and pad sections as needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace obdera.spm.db
{
    /// <summary>
    /// Чтение, запись и доступ к разделам базы данных модели (файл *.spd)
    /// </summary>
    public static class spmDBManager
    {
        public static spmDB ReadFromBinaryFile(string path)
        {
            spmDB db = new spmDB();
            // Each read consumes exactly what the matching write produced, so the ten ReadRazdels
            // calls must stay in the order of the WriteRazdels calls.
            using (BinaryReader br = new BinaryReader(File.OpenRead(path)))
            {
                db.DataBaseName = br.ReadString();
                db.DataBaseDateOfCreate = DateTime.FromBinary(br.ReadInt64());
                db.DataBaseDateOfModify = DateTime.FromBinary(br.ReadInt64());

                ReadRazdels(br, db.IntValues, br.ReadInt32);
                ReadRazdels(br, db.StringValues, br.ReadString);
                ReadRazdels(br, db.FloatValues, br.ReadSingle);
                ReadRazdels(br, db.DoubleValues, br.ReadDouble);
                ReadRazdels(br, db.BoolValues, br.ReadBoolean);

                // Array sections store each element as its own count-prefixed list, read by the
                // nested ReadList.
                ReadRazdels(br, db.IntArrayValues, () => ReadList(br, br.ReadInt32));
                ReadRazdels(br, db.StringArrayValues, () => ReadList(br, br.ReadString));
                ReadRazdels(br, db.FloatArrayValues, () => ReadList(br, br.ReadSingle));
                ReadRazdels(br, db.DoubleArrayValues, () => ReadList(br, br.ReadDouble));
                ReadRazdels(br, db.BoolArrayValues, () => ReadList(br, br.ReadBoolean));
            }
            return db;
        }

        /// <summary>
        /// Запись базы в файл, возвращает размер файла
        /// </summary>
        public static long WriteToBinaryFile(string path, spmDB db)
        {
            // The database object itself is changed: its modification date is set before writing,
            // so the saved value and the in-memory value agree.
            db.DataBaseDateOfModify = DateTime.Now;
            using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(db.DataBaseName);
                bw.Write(db.DataBaseDateOfCreate.ToBinary());
                bw.Write(db.DataBaseDateOfModify.ToBinary());

                WriteRazdels(bw, db.IntValues, bw.Write);
                WriteRazdels(bw, db.StringValues, bw.Write);
                WriteRazdels(bw, db.FloatValues, bw.Write);
                WriteRazdels(bw, db.DoubleValues, bw.Write);
                WriteRazdels(bw, db.BoolValues, bw.Write);

                WriteRazdels(bw, db.IntArrayValues, list => WriteList(bw, list, bw.Write));
                WriteRazdels(bw, db.StringArrayValues, list => WriteList(bw, list, bw.Write));
                WriteRazdels(bw, db.FloatArrayValues, list => WriteList(bw, list, bw.Write));
                WriteRazdels(bw, db.DoubleArrayValues, list => WriteList(bw, list, bw.Write));
                WriteRazdels(bw, db.BoolArrayValues, list => WriteList(bw, list, bw.Write));
            }
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// Все десять словарей разделов базы
        /// </summary>
        public static IDictionary[] GetAllRazdels(spmDB db)
        {
            // This order fixes the type names reported by JsonFilterManager and which group
            // answers a name lookup in GetRazdelMaxIndex.
            return new IDictionary[] {
                db.IntValues, db.StringValues, db.FloatValues, db.DoubleValues, db.BoolValues,
                db.IntArrayValues, db.StringArrayValues, db.FloatArrayValues, db.DoubleArrayValues, db.BoolArrayValues };
        }

        /// <summary>
        /// Количество элементов раздела (0, если раздела нет)
        /// </summary>
        public static int GetRazdelMaxIndex(spmDB db, string razdel)
        {
            // The first group containing the name answers, so for a name present under two types
            // only the earlier group's count is returned. Since elements are one-based, the count
            // is also the highest valid index, and the next new element is count + 1.
            foreach (IDictionary razdels in GetAllRazdels(db))
            {
                if (razdels.Contains(razdel))
                {
                    return ((ICollection)razdels[razdel]).Count;
                }
            }
            return 0;
        }

        public static int GetIntValue(spmDB db, string razdel, int index) { return GetValue(db.IntValues, razdel, index); }
        /// <summary>
        /// A missing string reads as null from GetValue and is turned into an empty string here.
        /// </summary>
        public static string GetStringValue(spmDB db, string razdel, int index) { return GetValue(db.StringValues, razdel, index) ?? string.Empty; }
        public static float GetFloatValue(spmDB db, string razdel, int index) { return GetValue(db.FloatValues, razdel, index); }
        public static double GetDoubleValue(spmDB db, string razdel, int index) { return GetValue(db.DoubleValues, razdel, index); }
        public static bool GetBoolValue(spmDB db, string razdel, int index) { return GetValue(db.BoolValues, razdel, index); }

        /// <summary>
        /// The empty list returned for a missing section or index is not stored in the database, so
        /// adding to it changes nothing. Callers that append must first store a list with
        /// SetIntArrayValue.
        /// </summary>
        public static List<int> GetIntArrayValue(spmDB db, string razdel, int index) { return GetValue(db.IntArrayValues, razdel, index) ?? new List<int>(); }
        public static List<string> GetStringArrayValue(spmDB db, string razdel, int index) { return GetValue(db.StringArrayValues, razdel, index) ?? new List<string>(); }
        public static List<float> GetFloatArrayValue(spmDB db, string razdel, int index) { return GetValue(db.FloatArrayValues, razdel, index) ?? new List<float>(); }
        public static List<double> GetDoubleArrayValue(spmDB db, string razdel, int index) { return GetValue(db.DoubleArrayValues, razdel, index) ?? new List<double>(); }
        public static List<bool> GetBoolArrayValue(spmDB db, string razdel, int index) { return GetValue(db.BoolArrayValues, razdel, index) ?? new List<bool>(); }

        public static void SetStringValue(spmDB db, string razdel, int index, string value) { SetValue(db.StringValues, razdel, index, value, () => string.Empty); }
        public static void SetIntArrayValue(spmDB db, string razdel, int index, List<int> value) { SetValue(db.IntArrayValues, razdel, index, value, () => new List<int>()); }

        private static T GetValue<T>(Dictionary<string, List<T>> razdels, string razdel, int index)
        {
            List<T> values;
            // Index is one-based: index 1 reads values[0], while 0, negative values or anything
            // past Count fall through to the default (0, false or null).
            if (razdels.TryGetValue(razdel, out values) && index >= 1 && index <= values.Count)
            {
                return values[index - 1];
            }
            return default(T);
        }

        /// <summary>
        /// Запись элемента index (с 1); раздел растет при записи за его концом
        /// </summary>
        private static void SetValue<T>(Dictionary<string, List<T>> razdels, string razdel, int index, T value, Func<T> empty)
        {
            if (!razdels.ContainsKey(razdel))
            {
                razdels[razdel] = new List<T>();
            }
            List<T> values = razdels[razdel];
            // Writing past the end pads with empty elements: with 2 elements, writing index 5 adds
            // fillers at indices 3 and 4 and then stores at 5. Index must be at least 1, since
            // values[index - 1] is written directly.
            while (values.Count < index)
            {
                // A factory is called for each slot so that every padded list element is a
                // separate instance.
                values.Add(empty());
            }
            values[index - 1] = value;
        }

        private static List<T> ReadList<T>(BinaryReader br, Func<T> read)
        {
            int count = br.ReadInt32();
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(read());
            }
            return list;
        }

        private static void ReadRazdels<T>(BinaryReader br, Dictionary<string, List<T>> razdels, Func<T> read)
        {
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = br.ReadString();
                // A repeated section name in the file replaces the earlier one.
                razdels[name] = ReadList(br, read);
            }
        }

        private static void WriteList<T>(BinaryWriter bw, List<T> list, Action<T> write)
        {
            bw.Write(list.Count);
            foreach (T value in list)
            {
                write(value);
            }
        }

        private static void WriteRazdels<T>(BinaryWriter bw, Dictionary<string, List<T>> razdels, Action<T> write)
        {
            bw.Write(razdels.Count);
            foreach (KeyValuePair<string, List<T>> razdel in razdels)
            {
                bw.Write(razdel.Key);
                WriteList(bw, razdel.Value, write);
            }
        }
    }
}
