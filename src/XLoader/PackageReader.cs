/*
 * Reads a package of files stored in one stream, using little-endian 32-bit ints. The layout is a
 * file count, then for each file a length-prefixed UTF-8 path and an absolute offset. At each
 * offset come a 32-bit length and that many bytes. ReadFileHeads must run first to obtain the
 * offsets that ReadFile seeks to, so the stream must be seekable.
 */
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace XLoader
{
    public class PackageReader
    {
        private Stream m_stream;
        private readonly UTF8Encoding encoding = new UTF8Encoding();

        /// <summary>
        /// Scratch buffer reused by every ReadInt call.
        /// </summary>
        private byte[] m_intBytes = new byte[4];

        public PackageReader(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// The same list instance is returned on each call and cleared by the next ReadFileHeads,
        /// so earlier results change.
        /// </summary>
        private List<PackageFile> m_mapFile = new List<PackageFile>();
        public List<PackageFile> ReadFileHeads()
        {
            m_mapFile.Clear();
            // The header is always read from the start, whatever reads came before.
            m_stream.Position = 0;
            int fileCount = ReadInt();

            PackageFile fileInfo;

            for (int i = 0; i < fileCount; i++)
            {
                fileInfo = new PackageFile();
                fileInfo.filePath = ReadString();
                fileInfo.bytesOffset = ReadInt();
                m_mapFile.Add(fileInfo);
            }
            return m_mapFile;
        }

        public string ReadString()
        {
            int stringByteLength = ReadInt();
            byte[] stringBytes = new byte[stringByteLength];
            ReadBytes(stringBytes, stringByteLength);

            return encoding.GetString(stringBytes);
        }

        public byte[] ReadFile(int offset)
        {
            // The offset is absolute from the start of the stream, so entries can be read in any
            // order.
            m_stream.Position = offset;
            int fileByteLength = ReadInt();

            byte[] fileBytes = new byte[fileByteLength];
            ReadBytes(fileBytes, fileByteLength);

            return fileBytes;

        }

        public int ReadInt()
        {
            ReadBytes(m_intBytes, 4);
            // Assembles the int from four bytes, lowest byte first. For example, bytes 10 00 00 00
            // give 16.
            return m_intBytes[0] | m_intBytes[1] << 8 | m_intBytes[2] << 16 | m_intBytes[3] << 24;
        }

        //一次Read可能读不满, 读到够数或流结束
        private void ReadBytes(byte[] bytes, int length)
        {
            int read = 0;
            while (read < length)
            {
                int count = m_stream.Read(bytes, read, length - read);
                // On end of stream the rest of the buffer keeps whatever it held before.
                if (count <= 0)
                {
                    break;
                }
                read += count;
            }
        }
    }
    public class PackageFile
    {
        public string filePath;
        public int bytesOffset;
    }
}
