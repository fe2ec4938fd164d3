/*
 * Signals a failed HTML-to-PDF conversion, carrying only a message.
 */
using System;

namespace EvraFen.ReportGenerator
{
    public class PdfConvertException : Exception
    {
        public PdfConvertException(string msg)
            : base(msg)
        {
        }
    }
}
