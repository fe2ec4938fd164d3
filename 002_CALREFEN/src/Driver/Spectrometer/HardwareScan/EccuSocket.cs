/*
 * Finds units that answer a broadcast "INFO ECCU" query and sends commands to single units, using
 * the base class's ASCII UDP socket. GetEccus broadcasts the query and waits up to 5 s for a first
 * reply. It then drains replies while that window lasts, parsing each one with GetSubvalue and
 * merging the result into the caller's list by UID. Each newly found unit gets a STOPSEND command
 * at the endpoint it replied from. SetIpAddressSubnetMask broadcasts a static address for one UID,
 * and ResetEccu sends a reset and reads one answer. Open must have succeeded first, otherwise
 * every send returns -4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Spectrometer.HardwareScan
{
    public class EccuSocket : AsciiUdpSocket
    {
        /// <summary>
        /// Existing entries in arrEccus are kept, and entries with a matching UID get their empty
        /// fields filled in. If the broadcast fails, its code (-4 or -5) is returned at once.
        /// </summary>
        public long GetEccus(List<AsciiUdpReply> arrEccus)
        {
            long nErr = this.Send("INFO ECCU", null);
            if (nErr == 0L)
            {
                // Ticks are 100 ns, so 50,000,000 ticks is 5 s. The same start time bounds both
                // the wait loop and the drain loop.
                long t1 = CalrefenDateTime.UtcNow.Ticks;
                EndPoint remoteAddress;
                string szReply;
                // Checks every 100 ms until data is queued or 5 s have passed; either way the
                // drain loop below decides the outcome.
                do
                {
                    Thread.Sleep(100);
                    if (this.IsAnswerAvailable)
                    {
                        break;
                    }
                }
                while (CalrefenDateTime.UtcNow.Ticks - t1 <= 50000000L);

                // Drains replies until the 5 s window has passed or Receive fails for a reason other
                // than an empty queue; with an empty queue the result is -6, which
                // is returned when no unit was found.
                while ((nErr = this.Receive(out szReply, out remoteAddress)) == 0L
                    || (nErr == -6L && CalrefenDateTime.UtcNow.Ticks - t1 <= 50000000L))
                {
                    // An empty queue inside the window waits another 100 ms and tries again.
                    if (nErr != 0L)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    if (!string.IsNullOrEmpty(szReply))
                    {
                        AsciiUdpReply tempReply = new AsciiUdpReply();
                        tempReply._sUID = EccuSocket.GetSubvalue(szReply, "UID");
                        tempReply._ipAddress = EccuSocket.GetSubvalue(szReply, "IPADDR");
                        tempReply._subnetMask = EccuSocket.GetSubvalue(szReply, "MASK");
                        tempReply._sapNr = EccuSocket.GetSubvalue(szReply, "SAPNR");
                        tempReply._serialNr = EccuSocket.GetSubvalue(szReply, "SERIALNR");
                        tempReply._remoteAddr = remoteAddress;
                        // Replies without a UID are dropped.
                        if (!string.IsNullOrEmpty(tempReply._sUID))
                        {
                            bool bFoundSame = false;
                            foreach (AsciiUdpReply eccus in arrEccus.Where(t => string.Compare(tempReply._sUID, t._sUID, true) == 0))
                            {
                                if (string.IsNullOrEmpty(eccus._ipAddress))
                                {
                                    eccus._ipAddress = tempReply._ipAddress;
                                }
                                if (string.IsNullOrEmpty(eccus._subnetMask))
                                {
                                    eccus._subnetMask = tempReply._subnetMask;
                                }
                                if (string.IsNullOrEmpty(eccus._sapNr))
                                {
                                    eccus._sapNr = tempReply._sapNr;
                                }
                                if (string.IsNullOrEmpty(eccus._serialNr))
                                {
                                    eccus._serialNr = tempReply._serialNr;
                                }
                                bFoundSame = true;
                            }
                            if (!bFoundSame)
                            {
                                // The result of the stop command is ignored; the unit is added
                                // either way.
                                this.StopSendEccu(tempReply);
                                arrEccus.Add(tempReply);
                            }
                        }
                    }
                }
                // With at least one unit in the list, the method pauses 2 s and reports 0 whatever
                // Receive last returned. Otherwise the last code is returned, typically -6 when
                // nothing answered.
                if (arrEccus.Count > 0)
                {
                    Thread.Sleep(2000);
                    nErr = 0L;
                }
            }
            return nErr;
        }

        public static string GetSubvalue(string szBuffer, string szKey)
        {
            string srcBuffer = szBuffer;
            string szRet = string.Empty;
            int index = srcBuffer.IndexOf(szKey);
            if (index >= 0)
            {
                index += szKey.Length;
                szRet = srcBuffer.Substring(index);
                szRet = szRet.TrimStart(Array.Empty<char>());
                index = szRet.IndexOf(' ');
                if (index > 0)
                {
                    szRet = szRet.Substring(0, index);
                }
            }
            return szRet;
        }

        /// <summary>
        /// Goes to the endpoint the unit replied from; a null _remoteAddr falls back to broadcast
        /// inside Send.
        /// </summary>
        public long StopSendEccu(AsciiUdpReply eccu)
        {
            string szRequest = "UID " + eccu._sUID + " STOPSEND";
            return this.Send(szRequest, eccu._remoteAddr);
        }

        public long SetIpAddressSubnetMask(AsciiUdpReply eccu)
        {
            string szRequest = string.Concat(new string[]
            {
                "UID ",
                eccu._sUID,
                " IPADDR ",
                eccu._ipAddress,
                " MASK ",
                eccu._subnetMask,
                " DHCP 0"
            });
            return this.Send(szRequest, null);
        }

        /// <summary>
        /// After a successful send, waits up to 5 s for any datagram and then returns Receive's
        /// code (-6 if nothing arrived); the reply text is discarded.
        /// </summary>
        public long ResetEccu(AsciiUdpReply eccu)
        {
            string szRequest = "UID " + eccu._sUID + " RESET";
            long nErr = this.Send(szRequest, eccu._remoteAddr);
            if (nErr == 0L)
            {
                EndPoint remoteAddress = null;
                string szReply = null;
                long t1 = CalrefenDateTime.UtcNow.Ticks;
                do
                {
                    Thread.Sleep(100);
                    if (this.IsAnswerAvailable)
                    {
                        break;
                    }
                }
                while (CalrefenDateTime.UtcNow.Ticks - t1 <= 50000000L);
                nErr = this.Receive(out szReply, out remoteAddress);
            }
            return nErr;
        }
    }
}
