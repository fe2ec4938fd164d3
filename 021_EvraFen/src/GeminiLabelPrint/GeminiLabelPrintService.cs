/*
 * Label-print service that runs the base class's Init when created.
 */
namespace EvraFen.GeminiLabelPrint
{
    public class GeminiLabelPrintService : GeminiLabelPrintServiceBase
    {
        public GeminiLabelPrintService()
        {
            Init();
        }
    }
}
