using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CALREFEN.Driver.PositioningChannel.CECX
{
    public class CecxControllerUtility
    {
        /// <summary>
        /// Determines whether the firmware has been already downloaded on the specified controller.
        /// </summary>
        /// <param name="ipAddress">The IP address.</param>
        public static bool HasFirmwareDownloaded(string ipAddress)
        {
            // Firmware counts as downloaded only when both the program and its checksum file are
            // present; the second check is skipped if the first fails.
            return CheckFileExists(ipAddress, "Default.PRG") && CheckFileExists(ipAddress, "Default.CHK");
        }

        /// <summary>
        /// Checks whether the specified file exists on the controller with the specified IP address.
        /// </summary>
        /// <param name="ipAddress">The IP address of the controller.</param>
        /// <param name="filename">The filename to check.</param>
        private static bool CheckFileExists(string ipAddress, string filename)
        {
            try
            {
                // Get the object used to communicate with the server.
                FtpWebRequest request = WebRequest.Create(new Uri("ftp://" + ipAddress + "//harddisk0/application/CONTROL/ieccontrol//" + filename)) as FtpWebRequest;
                if (request != null)
                {
                    request.Method = "SIZE";
                    request.UseBinary = true;
                    request.UsePassive = true;
                    request.KeepAlive = true;
                    request.Credentials = new NetworkCredential("<ftp-user>", "<ftp-password>");
                    // Shares one connection group with the uploads so kept-alive FTP connections
                    // to the controller can be reused.
                    request.ConnectionGroupName = "group";

                    using (request.GetResponse())
                    {
                    }
                }
            }
            catch (WebException error)
            {
                FtpWebResponse ftpResponse = error.Response as FtpWebResponse;

                // The file counts as missing only when the server answers 550 (file unavailable);
                // any other FTP error, or a failure with no FTP response at all, is reported as
                // present.
                return (ftpResponse?.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable);
            }
            catch (Exception)
            {
                //ignore all other exceptions
            }

            // Reached after a successful SIZE reply and also when a non-WebException was
            // swallowed, so unexpected errors read as "file exists".
            return true;
        }

        /// <summary>
        /// Uploads the "boot" firmware files to the controller with the specified IP address.
        /// </summary>
        /// <param name="ipAddress">The IP address of the controller.</param>
        /// <param name="filename">The name of the resource file containing the boot program firmware.</param>
        public static void UploadBootProgramFiles(string ipAddress, string filename)
        {
            MemoryStream bootProgramMemory = new MemoryStream(ResourceHelper.ExtractFile(filename));
            int programIndex = 0;
            MemoryStream fileData = null;
            do
            {
                // Entries are read by increasing index until UnzipData returns null, so an archive
                // with no entries uploads nothing.
                fileData = ZipUtility.UnzipData(bootProgramMemory, programIndex++, out string fileName);
                if (fileData == null)
                {
                    break;
                }

                Logger.Information("CalraLin.Positioning.CECX", "Uploading " + fileName + " to controller with IP address " + ipAddress, writeToEventLog: false);
                // Disposes each unpacked entry before the next one is read; the shared archive
                // stream stays open across iterations.
                using (fileData)
                {
                    FtpWebRequest request = WebRequest.Create(new Uri("ftp://" + ipAddress + "//harddisk0/application/CONTROL/ieccontrol//" + fileName)) as FtpWebRequest;
                    request.Method = "STOR";
                    request.UseBinary = true;
                    request.UsePassive = true;
                    request.KeepAlive = true;
                    request.Credentials = new NetworkCredential("<ftp-user>", "<ftp-password>");
                    request.ConnectionGroupName = "group";
                    Stream outputStream = request.GetRequestStream();
                    fileData.CopyTo(outputStream);
                    outputStream.Flush();
                    // Closing the request stream ends the STOR transfer; the response is never
                    // read.
                    outputStream.Close();
                }
            }
            while (true);
        }

        /// <summary>
        /// Restarts the CECX controller with the specified IP address
        /// </summary>
        /// <param name="ipAddress">The IP address of the controller.</param>
        public static void RestartController(string ipAddress)
        {
            Logger.Information("CalraLin.Positioning.CECX", "Resetting controller with IP address " + ipAddress, writeToEventLog: false);
            // Port 4000 is where the controller accepts the reset command.
            using (TcpClient client = new TcpClient(ipAddress, 4000))
            {
                StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true };
                // The reset command is a single ASCII line; AutoFlush sends it before the client
                // closes.
                writer.WriteLine("dbg.reset");
                client.Close();
            }
        }
    }
}
