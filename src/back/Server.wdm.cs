using System;

namespace obdera.spm.back
{
    public partial class Server
    {
        /// <summary>
        /// Вывод сообщения сервера на консоль
        /// </summary>
        private void wdm_EditMessageOut(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
