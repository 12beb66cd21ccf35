/*
 * Holds a translated model in memory as ten groups of named sections, one group per element type,
 * both plain values and lists of values, plus a name and two timestamps. This type only stores the
 * sections. spmDBManager reads, writes and indexes them in the order of these properties.
 */
using System;
using System.Collections.Generic;

namespace obdera.spm.db
{
    /// <summary>
    /// База данных модели: именованные разделы, элемент i раздела хранится по индексу i-1
    /// </summary>
    public class spmDB
    {
        public string DataBaseName { get; set; } = string.Empty;
        /// <summary>
        /// Both dates start at construction time; reading a file replaces them, and writing sets
        /// the modification date to the moment of writing.
        /// </summary>
        public DateTime DataBaseDateOfCreate { get; set; } = DateTime.Now;
        public DateTime DataBaseDateOfModify { get; set; } = DateTime.Now;

        public Dictionary<string, List<int>> IntValues { get; } = new Dictionary<string, List<int>>();
        public Dictionary<string, List<string>> StringValues { get; } = new Dictionary<string, List<string>>();
        public Dictionary<string, List<float>> FloatValues { get; } = new Dictionary<string, List<float>>();
        public Dictionary<string, List<double>> DoubleValues { get; } = new Dictionary<string, List<double>>();
        public Dictionary<string, List<bool>> BoolValues { get; } = new Dictionary<string, List<bool>>();

        public Dictionary<string, List<List<int>>> IntArrayValues { get; } = new Dictionary<string, List<List<int>>>();
        public Dictionary<string, List<List<string>>> StringArrayValues { get; } = new Dictionary<string, List<List<string>>>();
        public Dictionary<string, List<List<float>>> FloatArrayValues { get; } = new Dictionary<string, List<List<float>>>();
        public Dictionary<string, List<List<double>>> DoubleArrayValues { get; } = new Dictionary<string, List<List<double>>>();
        public Dictionary<string, List<List<bool>>> BoolArrayValues { get; } = new Dictionary<string, List<List<bool>>>();
    }
}
