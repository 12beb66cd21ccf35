using System;

namespace obdera.tools
{
    /// <summary>
    /// Журнал сообщений: пишет сообщения с именем типа через System.Diagnostics.Trace
    /// </summary>
    public class LogMessagesManager
    {
        private Type _type = null;

        public LogMessagesManager(Type type)
        {
            _type = type;
        }

        public void Info(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, _type.Name);
        }
    }
}
