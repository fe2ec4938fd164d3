// Stand-in for the LZMA SDK's coder (the real package is not served): only the members that
// LzmaUtility and ICoder.cs use. The data is compressed with Deflate, not LZMA, so files it writes
// are read back by this Decoder only.
using System;
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
    /// <summary>
    /// Names the settings a coder takes.
    /// </summary>
    public enum CoderPropID
    {
        DefaultProp = 0,
        DictionarySize,
        UsedMemorySize,
        Order,
        BlockSize,
        PosStateBits,
        LitContextBits,
        LitPosBits,
        NumFastBytes,
        MatchFinder,
        MatchFinderCycles,
        NumPasses,
        Algorithm,
        NumThreads,
        EndMarker
    }
}

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// Writes the coder's 5 property bytes (literal/position bits, dictionary size) and compresses.
    /// </summary>
    public class Encoder
    {
        private const int LiteralContextBits = 3;
        private const int LiteralPositionBits = 0;
        private const int PositionStateBits = 2;
        private const int DictionarySize = 1 << 23;

        public void WriteCoderProperties(Stream outStream)
        {
            outStream.WriteByte((byte)((PositionStateBits * 5 + LiteralPositionBits) * 9 + LiteralContextBits));
            outStream.Write(BitConverter.GetBytes(DictionarySize), 0, 4);
        }

        /// <summary>
        /// Compresses inSize bytes of inStream (all of it if inSize is -1) into outStream.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, object progress)
        {
            using (var deflate = new DeflateStream(outStream, CompressionLevel.Optimal, true))
            {
                Copy(inStream, deflate, inSize);
            }
        }

        internal static void Copy(Stream source, Stream target, long count)
        {
            var buffer = new byte[81920];
            while (count != 0)
            {
                var read = source.Read(buffer, 0, count < 0 || count > buffer.Length ? buffer.Length : (int)count);
                if (read == 0)
                    break;
                target.Write(buffer, 0, read);
                if (count > 0)
                    count -= read;
            }
        }
    }

    /// <summary>
    /// Takes the property bytes the Encoder wrote and decompresses its data.
    /// </summary>
    public class Decoder
    {
        public void SetDecoderProperties(byte[] properties)
        {
            if (properties == null || properties.Length < 5 || properties[0] >= 9 * 5 * 5)
                throw new InvalidDataException("Invalid coder properties.");
        }

        /// <summary>
        /// Decompresses inStream from its position and writes outSize bytes (all if -1) to outStream.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, object progress)
        {
            using (var inflate = new DeflateStream(inStream, CompressionMode.Decompress, true))
            {
                Encoder.Copy(inflate, outStream, outSize);
            }
        }
    }
}
