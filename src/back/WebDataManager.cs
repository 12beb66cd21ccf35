using obdera.spm.db;

namespace obdera.spm.back
{
    /// <summary>
    /// Данные для web инструментов: одна база на процесс
    /// </summary>
    public class WebDataManager
    {
        private static WebDataManager _wdm = null;

        public spmDB DB { get; private set; }

        public string SPBPath { get; set; } = string.Empty;

        /// <summary>
        /// Единственный экземпляр; db, если не null, становится его базой
        /// </summary>
        public static WebDataManager GetWebDataManager(spmDB db)
        {
            if (_wdm == null)
            {
                _wdm = new WebDataManager();
            }
            if (db != null)
            {
                _wdm.DB = db;
            }
            return _wdm;
        }
    }
}
