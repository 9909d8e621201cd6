// Stand-in for the LZMA SDK (namespaces SevenZip and SevenZip.Compression.LZMA), which no registry
// here serves: only the members that src/XLoader/LZMAUtils.cs calls, with the SDK's stream layout
// (5 property bytes written by the caller's order, raw LZMA data after them). The coding itself is
// handed to the served package SharpCompress (its LzmaStream).
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}

namespace SevenZip.Compression.LZMA
{
    public class Encoder
    {
        private readonly LzmaEncoderProperties m_properties = new LzmaEncoderProperties();

        public void WriteCoderProperties(Stream outStream)
        {
            byte[] properties = new LzmaStream(m_properties, false, Stream.Null).Properties;
            outStream.Write(properties, 0, properties.Length);
        }

        // As in the SDK, the input is read to its end; inSize and outSize are not needed.
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            // Closing the encoder writes its last bytes; it leaves outStream open.
            using (LzmaStream encoder = new LzmaStream(m_properties, false, outStream))
            {
                inStream.CopyTo(encoder);
            }
        }
    }

    public class Decoder
    {
        private byte[] m_properties;

        public void SetDecoderProperties(byte[] properties)
        {
            m_properties = properties;
        }

        // The SDK's decoder stops after outSize bytes and does not use inSize, which callers give as
        // the length of the whole input; LzmaStream takes -1 for "not known".
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            new LzmaStream(m_properties, inStream, -1, outSize).CopyTo(outStream);
        }
    }
}
