// Малая замена старой библиотеки сегментированной базы vsegmCS (недоступна): база сегментов файла *.spb.
using System.Collections.Generic;

namespace vsegmCS
{
    /// <summary>
    /// Сегмент базы: имя раздела, вид (C - символы, I - целые) и элементы (символы - кодами UTF-16)
    /// </summary>
    public class TSegm
    {
        public string Name = string.Empty;
        public char Kind = 'I';
        public List<int> Items = new List<int>();
    }

    /// <summary>
    /// Сегментированная база: путь к файлу *.spb и сегменты в порядке описания
    /// </summary>
    public class TSegmBase
    {
        public string FilePath = string.Empty;
        public List<TSegm> Segments = new List<TSegm>();
    }
}
