// Малая замена старой библиотеки сегментированной базы vsegmCS (недоступна): перенос разделов в сегменты.
using obdera.spm.db;

namespace vsegmCS
{
    public static class convert
    {
        /// <summary>
        /// Заполняет каждый сегмент из раздела его имени: C - тексты подряд, I - массивы подряд
        /// </summary>
        public static TSegmBase convertToSegm(spmDB db, TSegmBase segm)
        {
            foreach (TSegm s in segm.Segments)
            {
                s.Items.Clear();
                for (int i = 1; i <= spmDBManager.GetRazdelMaxIndex(db, s.Name); i++)
                {
                    if (s.Kind == 'C')
                    {
                        foreach (char c in spmDBManager.GetStringValue(db, s.Name, i))
                        {
                            s.Items.Add(c);
                        }
                    }
                    else
                    {
                        s.Items.AddRange(spmDBManager.GetIntArrayValue(db, s.Name, i));
                    }
                }
            }
            return segm;
        }
    }
}
