/*
 * Serializes a Grams file into a growing byte list, which callers read through ByteList. The
 * constructor writes the flags byte first. ConvertHeader builds a header record from a group and
 * its spectrum, and WriteGramsHeader appends it as fixed-width fields. SetSubHeader and
 * WriteSubHeader produce 32-byte subfile headers, and SetLogBlock appends a 64-byte log header
 * followed by the text. Each append goes to the end of the list, so fields appear in call order,
 * and the layouts match what ReadGramsElements and LogBlock.ReadBlock read back.
 */
using static CALREFEN.IO.Grams.Low.Dims;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CALREFEN.IO.Grams.Low
{
    using Math = System.Math;
    internal class WriteGramsElements
    {
        /// <summary>
        /// Output buffer; bytes are only ever appended, never rewritten.
        /// </summary>
        private List<byte> _byteList;
        internal List<byte> ByteList { get { return _byteList; } }

        internal WriteGramsElements(GramsFlags flags)
        {
            _byteList = new List<byte>();
            _byteList.Add((byte)flags);
        }

        /// <summary>
        /// Sets exponent 0x80, the only exponent ReadYvalues accepts, and takes the x range from
        /// the spectrum's start and end wavelengths. Unit codes come from AspectUnit2GramsCode and
        /// stay 0 when nothing in the dimension list matches.
        /// </summary>
        internal GroupInfoBytes ConvertHeader(GroupInfo groupInfo, MetaDataSpectrum spectrum)
        {
            var header = new GroupInfoBytes()
            {
                Fversn = 0x4B,
                Fexper = 0,
                Fexp = '\u0080',
                Fnpts = (uint)spectrum.Spectrum.Length,
                Ffirst = spectrum.Spectrum.StartWavelength,
                Flast = spectrum.Spectrum.EndWavelength,
                Fnsub = groupInfo.Scans
            };

            AspectUnit2GramsCode(new Dims().DimList, out header.Fxtype, out header.Fytype, out header.Fztype,
                                 groupInfo.AspectUnitX, groupInfo.Normalization, groupInfo.AspectUnitZ);

            header.Fpost = 0;
            header.Fdate = new GramsDateTime(groupInfo.DTime).AsUInt32();
            header.Fres = string.Empty;
            // Origin is cut to at most 8 characters. Written into a 9-byte field, this leaves at
            // least one zero byte after it.
            header.Fsource = spectrum.MetaDataBase.Origin?.Substring(0, Math.Min(8, spectrum.MetaDataBase.Origin.Length)) ?? string.Empty;
            header.Fpeakpt = 0;
            header.Fspare = new double[8];
            header.Fcmnt = spectrum.MetaDataBase.InfoShort;
            header.Fcmnt = string.Empty;
            header.Flogoff = groupInfo.LogBlockOffset;
            header.Fmods = 0;
            header.Fprocs = 0;
            header.Flevel = 0;
            header.Fsampin = 0;
            header.Ffactor = 0.0f;
            header.Fmethod = string.Empty;
            header.Freserv = string.Empty;

            // A z increment of 1 is stored only for groups with more than one scan; a single scan
            // stores 0.
            if (groupInfo.Scans > 1)
            {
                header.Fzinc = 1.0f;
            }
            else
            {
                header.Fzinc = 0.0f;
            }

            return header;
        }

        /// <summary>
        /// The field order and widths here define the file header layout, and changing either
        /// shifts every later field for the reader. String fields are cut or zero-padded to their
        /// fixed widths.
        /// </summary>
        internal void WriteGramsHeader(GroupInfoBytes bytes)
        {
            SetValueToByteList(bytes.Fversn);
            SetValueToByteList(bytes.Fexper);
            SetValueToByteList(bytes.Fexp);
            SetValueToByteList(bytes.Fnpts);
            SetValueToByteList(bytes.Ffirst);
            SetValueToByteList(bytes.Flast);
            SetValueToByteList(bytes.Fnsub);
            SetValueToByteList(bytes.Fxtype);
            SetValueToByteList(bytes.Fytype);
            SetValueToByteList(bytes.Fztype);
            SetValueToByteList(bytes.Fpost);
            SetValueToByteList(bytes.Fdate);
            SetValueToByteList(bytes.Fres, 9);
            SetValueToByteList(bytes.Fsource, 9);
            SetValueToByteList(bytes.Fpeakpt);

            // Both branches write exactly 8 floats. A shorter Fspare is zero-padded, and a longer
            // one gives only its first 8 values, each narrowed from double to float.
            if (bytes.Fspare.Length < 8)
            {
                var spare = new float[8];
                for (int k = 0; k < 8; k++)
                {
                    if (bytes.Fspare.Length > k)
                    {
                        spare[k] = (float)bytes.Fspare[k];
                    }
                    else
                    {
                        spare[k] = 0;
                    }
                }
                SetArrayToByteList(spare);
            }
            else
            {
                var spare = new float[8];

                for (int k = 0; k < 8; k++)
                {
                    spare[k] = (float)bytes.Fspare[k];
                }

                SetArrayToByteList(spare);
            }

            SetValueToByteList(bytes.Fcatxt, 130);
            SetValueToByteList(bytes.Fcatxt, 30);

            SetValueToByteList(bytes.Flogoff);
            SetValueToByteList(bytes.Fmods);
            SetValueToByteList(bytes.Fprocs);
            SetValueToByteList(bytes.Flevel);
            SetValueToByteList(bytes.Fsampin);
            SetValueToByteList(bytes.Ffactor);
            SetValueToByteList(bytes.Fmethod, 48);
            SetValueToByteList(bytes.Fzinc);
            SetValueToByteList(bytes.Freserv, 196);
        }

        /// <summary>
        /// Each dimension entry is tested against x, then the normalization, then z, so one entry
        /// sets at most one code, and later matches overwrite earlier ones. Negative ids are
        /// clamped to 0 for x and y before the byte cast.
        /// </summary>
        internal static void AspectUnit2GramsCode(List<Dim> dimList, out byte fxtype, out byte fytype, out byte fztype,
                                     string compX, SpectrumType normalization, string compZ)
        {
            fxtype = 0;
            fytype = 0;
            fztype = 0;

            for (int k = 0; k < dimList.Count; k++)
            {
                if (dimList[k].Label == compX || dimList[k].AspectUnit == compX)
                {
                    fxtype = (byte)Math.Max(dimList[k].GramsXzId, 0);
                }
                else if (dimList[k].Normalization == normalization)
                {
                    fytype = (byte)(Math.Max(dimList[k].GramsYid, 0));
                }
                else if (dimList[k].Label == compZ || dimList[k].AspectUnit == compZ)
                {
                    fztype = (byte)dimList[k].GramsXzId;
                }
            }
        }

        /// <summary>
        /// Builds one subheader per spectrum. Index, time and next value are all the spectrum's
        /// position k, exponent 0x80 matches what ReadYvalues reads as floats, and the point count
        /// is that spectrum's length.
        /// </summary>
        internal static List<SubHeader> SetSubHeader(MetaDataSpectrumCollection spectra)
        {
            var subHeader = new SubHeader();
            var subHeaders = new List<SubHeader>();

            for (int k = 0; k < spectra.Count; k++)
            {
                subHeader.Subflgs = 0;
                subHeader.Subexp = 0x80;
                subHeader.Subindx = (ushort)k;
                subHeader.Subtime = k;
                subHeader.Subnext = k;
                subHeader.Subnois = 0.0f;
                subHeader.Subnpts = (uint)spectra[k].Spectrum.Length;
                subHeader.Subscan = 0;
                subHeaders.Add(subHeader);
            }

            return subHeaders;
        }

        /// <summary>
        /// Writes 24 bytes of fields plus 8 zero bytes, 32 in total, in the order ReadSubHeader
        /// reads them; index selects which entry of subs is written.
        /// </summary>
        internal void WriteSubHeader(List<SubHeader> subs, int index)
        {
            SetValueToByteList(subs[index].Subflgs);
            SetValueToByteList((char)subs[index].Subexp);
            SetValueToByteList(subs[index].Subindx);
            SetValueToByteList(subs[index].Subtime);
            SetValueToByteList(subs[index].Subnext);
            SetValueToByteList(subs[index].Subnois);
            SetValueToByteList(subs[index].Subnpts);
            SetValueToByteList(subs[index].Subscan);

            var array = new byte[8];
            SetArrayToByteList(array);
        }

        internal void SetArrayToByteList(float[] array)
        {
            foreach (var value in array)
            {
                SetValueToByteList(value);
            }
        }

        /// <summary>
        /// A header of five 32-bit values and 44 zero bytes is 64 bytes, so the text offset is 64
        /// and both size fields are 64 plus the UTF-8 text length. Example: 10 bytes of text give
        /// 74, 74, 64, 0, 0, and ReadBlock sees 64 as no larger than the remaining length, so it
        /// starts the text 64 bytes after the block start. No terminator is added after the text.
        /// </summary>
        internal static void SetLogBlock(WriteGramsElements elements, string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);
            elements.SetValueToByteList((uint)(64 + bytes.Length));
            elements.SetValueToByteList((uint)(64 + bytes.Length));
            elements.SetValueToByteList((uint)64);
            elements.SetValueToByteList((uint)0);
            elements.SetValueToByteList((uint)0);
            elements.SetArrayToByteList(new byte[44]);
            elements.SetArrayToByteList(bytes);
        }

        private void SetValueToByteList(byte value)
        {
            _byteList.Add(value);
        }

        /// <summary>
        /// Byte order follows BitConverter, as in the reader.
        /// </summary>
        private void SetValueToByteList(uint value)
        {
            _byteList.AddRange(BitConverter.GetBytes(value));
        }

        private void SetValueToByteList(ushort value)
        {
            _byteList.AddRange(BitConverter.GetBytes(value));
        }

        private void SetValueToByteList(char value)
        {
            _byteList.Add((byte)value);
        }

        private void SetValueToByteList(float value)
        {
            _byteList.AddRange(BitConverter.GetBytes(value));
        }

        private void SetValueToByteList(double value)
        {
            _byteList.AddRange(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// A null array appends nothing.
        /// </summary>
        private void SetArrayToByteList(byte[] array)
        {
            if (array == null)
            {
                return;
            }

            _byteList.AddRange(array);
        }

        /// <summary>
        /// Always appends exactly length bytes. A null string writes all zeros; otherwise the code
        /// page 28591 bytes are cut or zero-padded to fit. Example: "abc" with length 9 gives three
        /// character bytes and six zeros.
        /// </summary>
        private void SetValueToByteList(string str, int length)
        {
            if (str == null) // for the reserved area
            {
                for (int k = 0; k < length; k++)
                {
                    _byteList.Add((byte)0);
                }
            }
            else
            {
                var bytesFromString = Encoding.GetEncoding(28591).GetBytes(str).ToList();

                for (int k = 0; k < length; k++)
                {
                    if (bytesFromString.Count > k)
                    {
                        _byteList.Add(bytesFromString[k]);
                    }
                    else
                    {
                        _byteList.Add((byte)0);
                    }
                }
            }
        }
    }
}
