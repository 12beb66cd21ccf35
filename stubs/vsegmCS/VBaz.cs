// Малая замена старой библиотеки сегментированной базы vsegmCS (недоступна): создание и запись файла *.spb.
using System;
using System.IO;

namespace vsegmCS
{
    public static class VBaz
    {
        /// <summary>
        /// Пустая база по описанию bzFile (в текущем каталоге, иначе рядом с программой) для файла spbPath
        /// </summary>
        public static void baz_forbz(out TSegmBase segm, string bzFile, string spbPath)
        {
            string bzPath = File.Exists(bzFile) ? bzFile : Path.Combine(AppContext.BaseDirectory, bzFile);
            segm = new TSegmBase() { FilePath = spbPath };
            foreach (string line in File.ReadAllLines(bzPath))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    segm.Segments.Add(new TSegm() { Name = parts[0], Kind = parts[1][0] });
                }
            }
        }

        /// <summary>
        /// Запись базы: по каждому сегменту имя, вид, число элементов и элементы
        /// </summary>
        public static void baz_wykbz(TSegmBase segm)
        {
            using (BinaryWriter bw = new BinaryWriter(File.Create(segm.FilePath)))
            {
                foreach (TSegm s in segm.Segments)
                {
                    bw.Write(s.Name);
                    bw.Write((byte)s.Kind);
                    bw.Write(s.Items.Count);
                    foreach (int item in s.Items)
                    {
                        if (s.Kind == 'C')
                        {
                            bw.Write((ushort)item);
                        }
                        else
                        {
                            bw.Write(item);
                        }
                    }
                }
            }
        }
    }
}
