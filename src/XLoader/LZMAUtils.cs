/*
 * Compresses and decompresses files or byte arrays with the LZMA encoder and decoder. Every
 * compressed form has the same layout: the encoder's property block, then the uncompressed length
 * as 8 bytes from BitConverter, then the LZMA data. The decompress methods read the properties
 * back as 5 bytes. Decompress failures do not throw. The file version reports them only through
 * LastDecompressFileErrorMsg, and the byte version also returns null.
 */
using System;
using System.IO;
using SevenZip;
using SevenZip.Compression.LZMA;

namespace XLoader
{
    public class LZMAUtils
    {
        /// <summary>
        /// Cleared at the start of each decompress call and set to the exception text on failure.
        /// Callers must read it right after the call, and concurrent calls share it.
        /// </summary>
        public static string LastDecompressFileErrorMsg = string.Empty;

        public static void CompressFileLZMA(string inFile, string outFile)
        {
            Encoder coder = new Encoder();

            FileStream input = new FileStream(inFile, FileMode.Open);
            FileStream output = new FileStream(outFile, FileMode.Create);

            // Write the encoder properties
            coder.WriteCoderProperties(output);

            // Write the decompressed file size.
            output.Write(BitConverter.GetBytes(input.Length), 0, 8);

            // Encode the file.
            coder.Code(input, output, input.Length, -1, null);
            output.Flush();
            output.Close();
            input.Close();
        }

        public static byte[] CompressBytesLZMA(byte[] _bytes)
        {
            Encoder coder = new Encoder();

            MemoryStream input = new MemoryStream(_bytes);
            byte[] result = null;
            using (MemoryStream output = new MemoryStream())
            {
                // Write the encoder properties
                coder.WriteCoderProperties(output);

                // Write the decompressed file size.
                output.Write(BitConverter.GetBytes((long)_bytes.Length), 0, 8);

                // Encode the file.
                coder.Code(input, output, input.Length, -1, null);
                result = output.ToArray();

                output.Close();
                input.Close();
            }

            return result;


        }

        public static void DecompressFileLZMA(string inFile, string outFile)
        {
            FileStream input = null;
            FileStream output = null;
            try
            {

                LastDecompressFileErrorMsg = string.Empty;
                Decoder coder = new Decoder();

                input = new FileStream(inFile, FileMode.Open);
                output = new FileStream(outFile, FileMode.Create);

                // Read the decoder properties
                byte[] properties = new byte[5];
                input.Read(properties, 0, 5);

                // Read in the decompress file size.
                byte[] fileLengthBytes = new byte[8];
                input.Read(fileLengthBytes, 0, 8);
                // Rebuilds the uncompressed size stored by the compress methods, which tells the
                // decoder how many bytes to produce.
                long fileLength = BitConverter.ToInt64(fileLengthBytes, 0);

                coder.SetDecoderProperties(properties);
                coder.Code(input, output, input.Length, fileLength, null);
                output.Flush();
                output.Close();
                input.Close();
            }
            catch (Exception e)
            {
                // Closes whatever streams were opened. The output file may be left partly written.
                LastDecompressFileErrorMsg = e.ToString();
                if (output != null)
                {
                    output.Close();
                }
                if (input != null)
                {
                    input.Close();
                }
            }

        }

        public static byte[] DecompressBytesLZMA(byte[] _bytes)
        {
            try
            {

                LastDecompressFileErrorMsg = string.Empty;
                Decoder coder = new Decoder();

                MemoryStream input = new MemoryStream(_bytes);

                // Read the decoder properties
                byte[] properties = new byte[5];
                input.Read(properties, 0, 5);

                // Read in the decompress file size.
                byte[] fileLengthBytes = new byte[8];
                input.Read(fileLengthBytes, 0, 8);
                long fileLength = BitConverter.ToInt64(fileLengthBytes, 0);

                byte[] result = null;
                using (MemoryStream output = new MemoryStream())
                {
                    coder.SetDecoderProperties(properties);
                    coder.Code(input, output, input.Length, fileLength, null);
                    result = output.ToArray();

                    output.Close();
                    input.Close();
                }


                return result;
            }
            catch (Exception e)
            {
                LastDecompressFileErrorMsg = e.ToString();
            }
            // Reached only after an exception, when the error message has been set.
            return null;

        }
    }
}
