using System.IO;

namespace obdera.tools
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Читает ровно count байт или выбрасывает исключение
        /// </summary>
        public static void ReadOrException(this Stream stream, byte[] buffer, int offset, int count)
        {
            stream.ReadExactly(buffer, offset, count);
        }
    }
}
