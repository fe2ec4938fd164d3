/*
 * Compresses and decompresses files with the 7-Zip SDK's LZMA coder. The file layout is the coder
 * properties, then the uncompressed length as eight little-endian bytes, then the compressed
 * stream. DecompressFile reads this header in the same order CompressFile writes it.
 */
using System;
using System.IO;
using CALREFEN.Common.IO;

namespace CALREFEN.Common.Utility
{
    public static class LzmaUtility
    {
        public static void CompressFile(string inFile, string outFile)
        {
            var coder = new SevenZip.Compression.LZMA.Encoder();
            using (FileStream input = CalrefenFile.OpenRead(inFile))
            using (var output = CalrefenFile.Create(outFile))
            {
                // Write the encoder properties
                coder.WriteCoderProperties(output);

                // Write the decompressed file size.
                var writeCount = BitConverter.GetBytes(input.Length);
                // The length is stored little-endian on every machine, so the header reads the
                // same on any architecture.
                if (!BitConverter.IsLittleEndian) Array.Reverse(writeCount);
                output.Write(writeCount, 0, 8);

                // Encode the file.
                coder.Code(input, output, input.Length, -1, null/* progress */);
            }
        }

        public static void DecompressFile(string inFile, string outFile)
        {
            var decoder = new SevenZip.Compression.LZMA.Decoder();
            using (var input = CalrefenFile.OpenRead(inFile))
            using (var output = CalrefenFile.Create(outFile))
            {
                // Read the decoder properties (encoded file)
                var properties = new byte[5];
                // The five property bytes written by WriteCoderProperties come first; the decoder
                // must be set up with them before it can decode.
                input.Read(properties, 0, 5);

                // Read in the decompress file size (encoded file).
                var fileLengthData = new byte[8];
                input.Read(fileLengthData, 0, 8);
                if (!BitConverter.IsLittleEndian) Array.Reverse(fileLengthData);
                var fileLength = BitConverter.ToInt64(fileLengthData, 0);

                // Decompress the file.
                decoder.SetDecoderProperties(properties);
                // Decoding starts right after the 13-byte header and is given the original length
                // from it, for example 1000 bytes for a 1000-byte source file.
                decoder.Code(input, output, input.Length, fileLength, null/* progress */);
            }
        }

    }

}
