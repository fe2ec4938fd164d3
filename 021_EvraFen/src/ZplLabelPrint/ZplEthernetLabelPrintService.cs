/*
 * Sends a finished ZPL label to a network printer. It opens a TCP connection to Hostname on Port
 * (9100 unless changed), encodes the text as code page 1252 and writes all the bytes in one call.
 */
using System.Net.Sockets;
using System.Text;

namespace EvraFen.ZplLabelPrint
{
    public class ZplEthernetLabelPrintService : ZplLabelPrintServiceBase
    {
        public string Hostname { get; set; }

        public int Port { get; set; } = 9100;

        public ZplEthernetLabelPrintService() { }

        public ZplEthernetLabelPrintService(string hostname)
        {
            Hostname = hostname;
        }

        protected override void SendLabelToPrinter(string labelContent)
        {
            using (var client = new TcpClient(Hostname, Port))
            {
                // The code-pages provider must be registered before GetEncoding(1252) can return
                // that encoding on .NET Core runtimes.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                var labelBytes = Encoding.GetEncoding(1252).GetBytes(labelContent);

                using (var stream = client.GetStream())
                {
                    stream.Write(labelBytes, 0, labelBytes.Length);
                    stream.Close();
                }

                client.Close();
            }
        }
    }
}
