using System.IO;

namespace Lannetra.Components.MailOld.Helper
{
    internal class HtmlMailHelper
    {
        /// <summary>
        /// Reads to the end of the stream in 16 KB chunks; the stream is not rewound first and is
        /// not closed.
        /// </summary>
        internal static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
