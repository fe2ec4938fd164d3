/*
 * A decoder fallback that turns each byte the encoding cannot map into exactly one character. The
 * decoder gets a buffer from CreateFallbackBuffer, calls Fallback with the unmapped bytes, then
 * reads GetNextChar until Remaining is zero.
 */
using System.Text;

namespace CALREFEN.IO.Grams.Low
{
    /// <summary>
    /// Decodes a byte the text encoding cannot map by the Windows-1252 code page (its characters
    /// for 0x80 to 0x9F), and any other byte as '?'.
    /// </summary>
    internal class Windows1252DecoderFallback : DecoderFallback
    {
        private const string Windows1252Characters =
            "\u20AC\u0081\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u008D\u017D\u008F" +
            "\u0090\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u009D\u017E\u0178";

        /// <summary>
        /// One unmapped byte never yields more than the single character Fallback stores.
        /// </summary>
        public override int MaxCharCount => 1;

        public override DecoderFallbackBuffer CreateFallbackBuffer() => new Buffer();

        private class Buffer : DecoderFallbackBuffer
        {
            private char _character;
            private bool _pending;

            public override int Remaining => _pending ? 1 : 0;

            public override bool Fallback(byte[] bytesUnknown, int index)
            {
                byte value = bytesUnknown[0];
                // Only the first unknown byte is read; value - 0x80 indexes the 32 table
                // characters, so 0x80 takes the first and 0x9F the last.
                _character = value >= 0x80 && value <= 0x9F ? Windows1252Characters[value - 0x80] : '?';
                _pending = true;
                return true;
            }

            public override char GetNextChar()
            {
                // '\0' tells the decoder the one pending character has already been handed out.
                if (!_pending)
                    return '\0';
                _pending = false;
                return _character;
            }

            /// <summary>
            /// The buffer holds a single character, so there is nothing to step back over.
            /// </summary>
            public override bool MovePrevious() => false;
        }
    }
}
