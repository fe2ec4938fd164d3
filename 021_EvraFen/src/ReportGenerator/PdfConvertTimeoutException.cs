/*
 * Thrown when conversion exceeds the wait limit; also catchable as PdfConvertException.
 */
namespace EvraFen.ReportGenerator
{
    public class PdfConvertTimeoutException : PdfConvertException
    {
        public PdfConvertTimeoutException()
            : base("HTML to PDF conversion process has not finished in the given period.")
        {
        }
    }
}
