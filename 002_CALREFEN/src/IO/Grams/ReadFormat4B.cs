/*
 * Reads a GRAMS file whose version byte is 0x4B, turning its header and sub-files into GroupInfo
 * metadata and a list of OneScan spectra. The constructor takes the flag byte. ReadHeader4B then
 * reads the fixed header fields into GroupBytes and sets time, units and comments on the caller's
 * GroupInfo. ReadSpectralData depends on those stored fields and GroupInfo values, so it must run
 * afterwards on the same ReadGramsElements stream. SingleScan copies metadata and value ranges
 * onto each scan, and GetZtype chooses how multi-file z positions are computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.IO.Grams.Low;

namespace CALREFEN.IO.Grams
{
    using Math = System.Math;
    internal class ReadFormat4B
    {
        private readonly GroupInfoBytes GroupBytes;

        /// <summary>
        /// Only Flags and Fversn are set here. Every other field keeps its default until
        /// ReadHeader4B runs, so calling ReadSpectralData first would see Fnpts and Fnsub as 0.
        /// </summary>
        internal ReadFormat4B(byte flags)
        {
            GroupBytes = new GroupInfoBytes {Flags = (GramsFlags) flags, Fversn = 0x4B, Fspare = new double[8]};
        }

        /// <summary>
        /// Until ReadHeader4B has filled Fres it is null, so this returns an empty string.
        /// </summary>
        public string Fres => GroupBytes?.Fres ?? string.Empty;

        internal void ReadHeader4B(ReadGramsElements elements, ref GroupInfo groupInfo)
        {
            // Each Get call advances the stream, so these reads must keep this order and these
            // lengths. Moving a read or changing a GetString count (9, 9, 130, 30, 48, 196) shifts
            // every later field.
            GroupBytes.Fexper = elements.GetU8();
            GroupBytes.Fexp = elements.GetI8();
            GroupBytes.Fnpts = elements.GetU32();
            GroupBytes.Ffirst = elements.GetDouble();
            GroupBytes.Flast = elements.GetDouble();
            GroupBytes.Fnsub = elements.GetU32();
            GroupBytes.Fxtype = elements.GetU8();
            GroupBytes.Fytype = elements.GetU8();
            GroupBytes.Fztype = elements.GetU8();
            GroupBytes.Fpost = elements.GetU8();
            GroupBytes.Fdate = elements.GetU32();
            GroupBytes.Fres = elements.GetString(0x09);
            GroupBytes.Fsource = elements.GetString(0x09);
            GroupBytes.Fpeakpt = elements.GetU16();
            GroupBytes.Fspare = elements.GetSingleArray(0x08);
            GroupBytes.Fcmnt = elements.GetString(0x82);
            GroupBytes.Fcatxt = elements.GetString(0x1E);
            GroupBytes.Flogoff = elements.GetU32();
            GroupBytes.Fmods = elements.GetU32();
            GroupBytes.Fprocs = elements.GetU8();
            GroupBytes.Flevel = elements.GetU8();
            GroupBytes.Fsampin = elements.GetU16();
            GroupBytes.Ffactor = elements.GetSingle();
            GroupBytes.Fmethod = elements.GetString(0x30);
            GroupBytes.Fzinc = elements.GetSingle();
            GroupBytes.Freserv = elements.GetString(0xC4);

            // The packed Fdate value yields Time as the return value and DTime through the out
            // parameter.
            groupInfo.Time = ReadGramsElements.Grams2AspectDate(GroupBytes.Fdate, out groupInfo.DTime);
            var dimensions = new Dims();
            // With the Talabs flag set, units are resolved from the Fcatxt text. Otherwise they
            // are resolved from the three type bytes; both paths use the same Dims table.
            if ((GroupBytes.Flags & GramsFlags.Talabs) == GramsFlags.Talabs)
            {
                elements.UnitGrams2General(dimensions.DimList, GroupBytes.Fcatxt, ref groupInfo.AspectUnitX,
                    ref groupInfo.Normalization, ref groupInfo.AspectUnitZ);
            }
            else
            {
                elements.UnitGrams2General(dimensions.DimList, GroupBytes.Fxtype, GroupBytes.Fytype, GroupBytes.Fztype,
                    ref groupInfo.AspectUnitX, ref groupInfo.Normalization, ref groupInfo.AspectUnitZ);
            }

            // These fields, together with the units and Time set above, are what SingleScan later
            // copies into every scan.
            groupInfo.Comment = GroupBytes.Fcmnt;
            groupInfo.Origin = GroupBytes.Fsource;
            // Scans records the sub-file count, Fnsub, which is also the loop count for the
            // multi-file layouts below.
            groupInfo.Scans = GroupBytes.Fnsub;
        }

        /// <summary>
        /// The layout chosen from Flags decides whether x is computed from Ffirst and Flast or read
        /// once from the stream. Each sub-file then contributes one sub-header and one y array, and
        /// sub-headers are returned in read order.
        /// </summary>
        internal void ReadSpectralData(ReadGramsElements elements, out List<OneScan> scans,
            out List<SubHeader> subHeader, ref GroupInfo groupInfo)
        {
            scans = new List<OneScan>();
            subHeader = new List<SubHeader>();
            // Starts as the header's Fzinc. When ztype is 1, it is replaced by the gap between the
            // first sub-header's Subnext and Subtime.
            var defaultInc = (double) GroupBytes.Fzinc;
            double timeSum = 0;
            // Holds one z value per sub-file. ArrayProperties receives the array after the loop.
            var zPositions = new double[GroupBytes.Fnsub];
            switch (ReadGramsElements.GetSpcType(GroupBytes.Flags))
            {
                case SpcType.SingleFileEvenlyX:
                {
                    var current = new OneScan();
                    // Builds Fnpts evenly spaced x values from Ffirst to Flast, with no x data
                    // read from the stream.
                    current.X = ReadGramsElements.CreateArrayFromFirstAndLast(GroupBytes.Ffirst, GroupBytes.Flast,
                        GroupBytes.Fnpts);
                    var subHeader0 = elements.ReadSubHeader();
                    subHeader.Add(subHeader0);
                    // The Tsprec flag and the sub-header's Subexp are passed on to ReadYvalues to
                    // control how the y values are decoded.
                    current.Y = elements.ReadYvalues(GroupBytes.Fnpts, subHeader0.Subexp,
                        (GroupBytes.Flags & GramsFlags.Tsprec) == GramsFlags.Tsprec);
                    // X and Y must already be filled, because SingleScan takes their Min and Max.
                    // An empty array there makes LINQ throw.
                    current = SingleScan(current, groupInfo);
                    current.Z = subHeader0.Subtime;
                    current.Xeven = true;
                    current.File = groupInfo.File;
                    scans.Add(current);

                    // With a single scan there is no z series, so these flags are set directly
                    // instead of through ArrayProperties.
                    groupInfo.Xused = false;
                    groupInfo.Xcommon = false;
                    groupInfo.Zequi = false;
                    groupInfo.Zordered = false;
                    break;
                }
                case SpcType.SingleFileUnevenlyX:
                {
                    var current = new OneScan();
                    // Explicit x values come before the sub-header in this layout, so they are
                    // read first. Even spacing is then tested rather than assumed.
                    current.X = elements.GetSingleArray((int) GroupBytes.Fnpts);
                    var subHeader0 = elements.ReadSubHeader();
                    subHeader.Add(subHeader0);
                    current.Y = elements.ReadYvalues(GroupBytes.Fnpts, subHeader0.Subexp,
                        (GroupBytes.Flags & GramsFlags.Tsprec) == GramsFlags.Tsprec);
                    current = SingleScan(current, groupInfo);
                    current.Z = subHeader0.Subtime;
                    current.Xeven = ReadGramsElements.IsArrayEquidistant(current.X);
                    current.File = groupInfo.File;
                    scans.Add(current);

                    groupInfo.Xused = true;
                    groupInfo.Xcommon = true;
                    groupInfo.Zequi = false;
                    groupInfo.Zordered = false;
                    break;
                }
                // X is built once, and the loop then reads Fnsub pairs of sub-header and y values,
                // stamping each with a file suffix and a z value.
                case SpcType.MultiFileEvenlyX:
                {
                    var singleScan = new OneScan();
                    singleScan.X = ReadGramsElements.CreateArrayFromFirstAndLast(GroupBytes.Ffirst, GroupBytes.Flast,
                        GroupBytes.Fnpts);
                    var ztype = GetZtype();
                    for (var n = 0; n < GroupBytes.Fnsub; n++)
                    {
                        var subNHeader = elements.ReadSubHeader();
                        subHeader.Add(subNHeader);
                        singleScan.Y = elements.ReadYvalues(GroupBytes.Fnpts, subNHeader.Subexp,
                            (GroupBytes.Flags & GramsFlags.Tsprec) == GramsFlags.Tsprec);
                        singleScan = SingleScan(singleScan, groupInfo);
                        singleScan.Z = subNHeader.Subtime;
                        singleScan.Xeven = true;

                        // Pads the index to three digits. For example, n = 5 becomes "005" and n =
                        // 42 becomes "042", while n = 1234 keeps all four digits.
                        var nString = Convert.ToString(n);
                        if (nString.Length == 1) nString = "00" + nString;
                        if (nString.Length == 2) nString = "0" + nString;
                        singleScan.File = groupInfo.File + " #" + nString;

                        // ztype 0 takes each sub-header's Subtime as z. Types 1 and 2 start at the
                        // first Subtime and add defaultInc for each later sub-file.
                        switch (ztype)
                        {
                            case 0:
                                singleScan.Z = subNHeader.Subtime;
                                break;

                            // Example: a first Subtime of 2.0 and Subnext of 2.5 give an increment
                            // of 0.5, so z runs 2.0, 2.5, 3.0 and so on. Later sub-headers' times
                            // are ignored.
                            case 1:
                                if (n == 0)
                                {
                                    defaultInc = Math.Abs(subNHeader.Subnext - subNHeader.Subtime);
                                    timeSum = subNHeader.Subtime;
                                }
                                else
                                {
                                    timeSum += defaultInc;
                                }

                                singleScan.Z = (float) timeSum;
                                break;

                            // Example: with Fzinc 0.25 and a first Subtime of 10, z runs 10,
                            // 10.25, 10.5 and so on.
                            case 2:
                                if (n == 0)
                                {
                                    timeSum = subNHeader.Subtime;
                                }
                                else
                                {
                                    timeSum += defaultInc;
                                }

                                singleScan.Z = (float) timeSum;
                                break;
                        }

                        zPositions[n] = singleScan.Z;
                        scans.Add(singleScan);
                    }

                    groupInfo.Xused = false;
                    groupInfo.Xcommon = true;
                    // The z positions collected in the loop go to ArrayProperties, which receives
                    // groupInfo by reference.
                    ReadGramsElements.ArrayProperties(zPositions, ref groupInfo);
                    break;
                }
                // The shared x array is read once before the sub-files, and its even spacing is
                // tested once for all scans.
                case SpcType.MultiFileUnevenlyCommonXarray:
                {
                    var singleScan = new OneScan();
                    singleScan.X = elements.GetSingleArray((int) GroupBytes.Fnpts);
                    singleScan.Xeven = ReadGramsElements.IsArrayEquidistant(singleScan.X);
                    var ztype = GetZtype();
                    for (var n = 0; n < GroupBytes.Fnsub; n++)
                    {
                        var subNHeader = elements.ReadSubHeader();
                        subHeader.Add(subNHeader);
                        singleScan.Y = elements.ReadYvalues(GroupBytes.Fnpts, subNHeader.Subexp,
                            (GroupBytes.Flags & GramsFlags.Tsprec) == GramsFlags.Tsprec);
                        singleScan = SingleScan(singleScan, groupInfo);
                        singleScan.Z = subNHeader.Subtime;

                        var nString = Convert.ToString(n);
                        if (nString.Length == 1) nString = "00" + nString;
                        if (nString.Length == 2) nString = "0" + nString;
                        singleScan.File = groupInfo.File + " #" + nString;

                        switch (ztype)
                        {
                            case 0:
                                singleScan.Z = subNHeader.Subtime;
                                break;

                            case 1:
                                if (n == 0)
                                {
                                    defaultInc = Math.Abs(subNHeader.Subnext - subNHeader.Subtime);
                                    timeSum = subNHeader.Subtime;
                                }
                                else
                                {
                                    timeSum += defaultInc;
                                }

                                singleScan.Z = (float) timeSum;
                                break;

                            case 2:
                                if (n == 0)
                                {
                                    timeSum = subNHeader.Subtime;
                                }
                                else
                                {
                                    timeSum += defaultInc;
                                }

                                singleScan.Z = (float) timeSum;
                                break;
                        }

                        zPositions[n] = singleScan.Z;
                        scans.Add(singleScan);
                    }

                    groupInfo.Xused = true;
                    groupInfo.Xcommon = true;
                    ReadGramsElements.ArrayProperties(zPositions, ref groupInfo);
                    break;
                }
                // A layout where each sub-file has its own x array is rejected with
                // ArgumentException, and nothing is read.
                case SpcType.MultiFileUnevenlyUniqueXarrays:
                    throw new ArgumentException(
                        "ReadSpectralData: SpcType.MultiFileUnevenlyUniqueXarrays is not implemented.");
                default:
                    throw new ArgumentException("ReadSpectralData: Spectra type is not implemented.");
            }
        }

        /// <summary>
        /// The Trandm or Torddr flag gives 0, so each Subtime is used. Otherwise, an Fzinc
        /// magnitude below 1E-5 gives 1, deriving the step from the first sub-header, and any
        /// larger Fzinc gives 2. For example, Fzinc 0 with neither flag returns 1.
        /// </summary>
        private int GetZtype()
        {
            int ztype;
            if ((GroupBytes.Flags & GramsFlags.Trandm) == GramsFlags.Trandm) // Random order of SubTimes
            {
                ztype = 0;
            }
            else if ((GroupBytes.Flags & GramsFlags.Torddr) == GramsFlags.Torddr)
            {
                ztype = 0;
            }
            else if (Math.Abs(GroupBytes.Fzinc) < 1E-5)
            {
                ztype = 1;
            }
            else
            {
                ztype = 2;
            }

            return ztype;
        }

        /// <summary>
        /// Takes its ranges from the scan's own X and Y, and everything else from groupInfo as it
        /// stood after ReadHeader4B.
        /// </summary>
        private static OneScan SingleScan(OneScan singleScan, GroupInfo groupInfo)
        {
            singleScan.Xmin = singleScan.X.Min();
            singleScan.Xmax = singleScan.X.Max();
            singleScan.Ymin = singleScan.Y.Min();
            singleScan.Ymax = singleScan.Y.Max();
            singleScan.Time = groupInfo.Time;
            singleScan.Origin = groupInfo.Origin;
            singleScan.Note = groupInfo.Comment;
            singleScan.Xunit = groupInfo.AspectUnitX;
            singleScan.Normalization = groupInfo.Normalization;
            singleScan.Zunit = groupInfo.AspectUnitZ;
            return singleScan;
        }
    }
}
