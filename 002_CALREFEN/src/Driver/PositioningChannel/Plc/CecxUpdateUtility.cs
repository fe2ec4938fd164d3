/*
 * Checks for, uploads and restarts the controller program over the network. Two FTP SIZE probes
 * decide whether both program files are present. Every entry of an embedded zip resource is
 * uploaded by FTP into the same controller directory. A single text command sent over TCP resets
 * the controller. All FTP requests share the same directory, binary passive transfer, keep-alive
 * and one connection group name, so consecutive requests can reuse a connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Data.Positioning;

//ReSharper disable once CheckNamespace
namespace CALREFEN.Driver.PositioningChannel.Plc
{
  public class CecxUpdateUtility
  {

    public static bool HasFirmwareDownloaded(string ipAddress)
    {
      // Both files must exist; because of the short-circuit, the second probe is skipped when the
      // first file is reported missing.
      return CheckFileExists(ipAddress, "Default.PRG") && CheckFileExists(ipAddress, "Default.CHK");
    }

    private static bool CheckFileExists(string ipAddress, string filename)
    {
      try
      {
        FtpWebRequest request = WebRequest.Create(new Uri("ftp://" + ipAddress + "//harddisk0/application/CONTROL/ieccontrol//" + filename)) as FtpWebRequest;
        if (request != null)
        {
          // SIZE only asks the server for the file length, so a successful reply proves the file
          // exists without transferring it.
          request.Method = "SIZE";
          request.UseBinary = true;
          request.UsePassive = true;
          request.KeepAlive = true;
          request.Credentials = new NetworkCredential("keba", "PASSWORD_PLACEHOLDER");
          request.ConnectionGroupName = "group";
          using (request.GetResponse())
          {
          }
        }
      }
      catch (WebException ex)
      {
        var response = ex.Response as FtpWebResponse;

        // Only an FTP "file unavailable" reply counts as missing; a WebException without an FTP
        // response gives null here, which differs from that status and therefore returns true.
        return response?.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable;
      }
      // ReSharper disable once EmptyGeneralCatchClause
      catch (Exception)
      {
      }
      // Reached after a successful SIZE reply and also after any exception that is not a
      // WebException, so those failures are reported as the file being present.
      return true;
    }

    public static void UploadBootProgramFiles(string ipAddress, string filename)
    {
      byte[] bytes = ResourceHelper.ExtractFile(filename);
      int index = 0;
      while (true)
      {
        // Entries are read by increasing index until the zip helper returns null, which ends the
        // method; an archive with no entries uploads nothing.
        byte[] bytes2 = ZipUtility.ExtractEntryAsBytes(bytes, index++, out var filename2);
        if (bytes2 == null) return;
        Logger.Information("CALREFEN.Driver.Positioning", "Uploading " + filename2 + " to controller with IP address " + ipAddress);

        using (MemoryStream fileStream = new MemoryStream(bytes2))
        {
          FtpWebRequest request = WebRequest.Create(new Uri("ftp://" + ipAddress + "//harddisk0/application/CONTROL/ieccontrol//" + filename2)) as FtpWebRequest;
          request.Method = WebRequestMethods.Ftp.UploadFile;
          request.UseBinary = true;
          request.UsePassive = true;
          request.KeepAlive = true;
          request.Credentials = new NetworkCredential("keba", "PASSWORD_PLACEHOLDER");
          request.ConnectionGroupName = "group";
          // The request stream is closed before the FTP response is read to confirm the upload.
          using (Stream writeStream = request.GetRequestStream())
          {
            fileStream.CopyTo(writeStream);
            writeStream.Flush();
            writeStream.Close();
          }
          // Reading the response completes the transfer, and a server-side failure surfaces here
          // as a WebException that propagates to the caller.
          using (request.GetResponse())
          {
          }
        }
      }

    }

    public static void RestartController(string ipAddress)
    {
      Logger.Information("CALREFEN.Driver.Positioning", "Resetting controller with IP address " + ipAddress);
      // this might throw, if user does not have enough rights
      using (TcpClient tcpClient = new TcpClient(ipAddress, 4000))
      {
        // AutoFlush pushes the command line to the socket before the client is closed; without it
        // the buffered text could be lost.
        StreamWriter writer = new StreamWriter(tcpClient.GetStream(), Encoding.ASCII) { AutoFlush = true };
        writer.WriteLine("dbg.reset");
        tcpClient.Close();
      }
    }
  }
}
