/*
 * Reads and writes a spectral file that has an INI-style text header followed by a DATA section of
 * raw 4-byte floats. Each float block starts after an XDATA=, YDATA= or ZDATA= line ending in CR
 * LF. Parse runs the base header parse, where SpecialSectionHandling takes NPOINTS and NCYCL from
 * GENERAL and marks DATA as found. Parse then checks TYP, scans the bytes for block offsets and
 * fills the shared AspectMetaData. The AspectRead overloads depend on that state, so Parse must
 * run first. AspectWrite emits the same layout that Parse reads back.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.IO.Grams.Low;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CALREFEN.Common.Utility
{
    public class AspectParser : IniParserBase
    {
        /// <summary>
        /// Section names that AspectWrite writes in brackets and Parse looks up; only DATA gets
        /// special handling during the header parse.
        /// </summary>
        private static string sectionGeneral = "GENERAL";
        private static string sectionMeasurement = "MESS";
        private static string sectionUser = "USER";
        private static string sectionExtern = "EXTERN";
        private static string sectionData = "DATA";

        /// <summary>
        /// Entry keys in GENERAL; NPOINTS and NCYCL fix the size of every binary block, so the
        /// offset scan and all reads depend on them.
        /// </summary>
        private static string entryTitle = "TITLE";
        private static string entryTyp = "TYP";
        private static string entryTime = "TIME";
        private static string entryXUnits = "XUNITS";
        private static string entryYUnits = "YUNITS";
        private static string entryZUnits = "ZUNITS";
        private static string entryFirstX = "FIRSTX";
        private static string entryLastX = "LASTX";
        private static string entryNPoints = "NPOINTS";
        private static string entryNCycle = "NCYCL";
        private static string entryZStartTime = "ZStartTime";

        /// <summary>
        /// Entry keys in MESS; the *_ALL values are kept and written back as raw strings without
        /// interpretation.
        /// </summary>
        private static string entryOrigin = "ORIGIN";
        private static string entryMeasParaPath = "MESS_PAR_PATH";
        private static string entryMeasAkk = "MESS_AKK";
        private static string entryMeasInteg = "MESS_INT";
        private static string entryMeasAkkBypass = "MESS_AKK_BYPASS";
        private static string entryMeasIntegBypass = "MESS_INT_BYPASS";
        private static string entryMeasIntegAll = "MESS_INT_ALL";
        private static string entryMeasFlashAll = "MESS_FLASH_ALL";
        private static string entryMeasAkkAll = "MESS_AKK_ALL";
        private static string entryModuleNr = "MODULE_NR";
        private static string entryModuleAllNr = "MODULE_NR_ALL";
        private static string entrySerialNr = "SERIAL_NR";
        private static string entryValidityInfoShort = "ValidityInfoShort";
        private static string entryValidityInfoLong = "ValidityInfoLong";

        /// <summary>
        /// USER and EXTERN keys whose values may span several lines, which AspectWrite encodes as
        /// 0xff byte pairs to keep them on one header line.
        /// </summary>
        private static string entryNote = "NOTE";
        private static string entryMetaData = "METADATA";

        /// <summary>
        /// Keywords whose trailing CR LF marks the first byte of a float block.
        /// </summary>
        private static string entryXData = "XDATA";
        private static string entryYData = "YDATA";
        private static string entryZData = "ZDATA";

        /// <summary>
        /// NPOINTS (floats per cycle) and NCYCL; both stay 0 until the DATA section is handled, and
        /// at 0 every read returns null or reads nothing.
        /// </summary>
        private int _nMeasNumb = 0;
        private int _nCycleNumb = 0;
        /// <summary>
        /// Byte offset of the first float of each block, or -1 when the block was not found; X and
        /// Z may stay -1, Y may not.
        /// </summary>
        private long _dataPosX = -1;
        private long _dataPosY = -1;
        private long _dataPosZ = -1;

        /// <summary>
        /// Set to true only by SpecialSectionHandling; CheckDataParseState throws while it is
        /// false.
        /// </summary>
        private bool _dataSectionFound = false;
        private AspectMetaData _spectralMetaDataBase;
        /// <summary>
        /// Ends every header line AspectWrite emits and replaces the encoded line breaks in NOTE on
        /// Parse.
        /// </summary>
        private string _lineSeparator = "\r\n";
        /// <summary>
        /// Taken from the running process's environment, not from the file, and stamped into the
        /// metadata on each Parse.
        /// </summary>
        public static readonly string UserName = Environment.UserName;
        public static readonly string MachineName = Environment.MachineName;

        /// <summary>
        /// Receives the zero-based cycle index and a newly allocated array holding that cycle's
        /// NPOINTS values.
        /// </summary>
        public delegate void GetCycle(int index, double[] values);

        public int ScanLength { get { return _nMeasNumb; } }
        public int ScanCount { get { return _nCycleNumb; } }
        public AspectMetaData MetaData { get { return this._spectralMetaDataBase; } }

        public AspectExportTimeFormat ExportTimeFormat { get; set; }

        /// <summary>
        /// Encoded form of _lineSeparator, assigned at the start of AspectWrite; WriteLine appends
        /// it, so WriteLine only works after that assignment.
        /// </summary>
        private byte[] _encodedCrLfForWriteLine;

        /// <summary>
        /// Export patterns selected by ExportTimeFormat; FromAspectFormatToDateTime accepts the
        /// same three patterns when reading TIME.
        /// </summary>
        public const string AspectDatetimeFormat = "dd.MM.yyyy'/'HH:mm:ss";
        public const string AspectDatetimeFormatWithMs = "dd.MM.yyyy'/'HH:mm:ss.fff";
        public const string Iso8601DatetimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffK";

        /// <summary>
        /// Queried once per process so Init can see which code pages it may substitute.
        /// </summary>
        private static System.Text.EncodingInfo[] _encodingInfos = System.Text.Encoding.GetEncodings();
        /// <summary>
        /// Both constructors let the base open the source, then apply the same encoding
        /// substitution and metadata setup.
        /// </summary>
        public AspectParser(string filePath, AspectMetaData spectralMetaDataBase, System.Text.Encoding enc = null) : base(filePath, enc)
        {
            Init(spectralMetaDataBase);
        }
        public AspectParser(System.IO.Stream iniStream, AspectMetaData spectralMetaDataBase, System.Text.Encoding enc = null) : base(iniStream, enc)
        {
            Init(spectralMetaDataBase);
        }

        /// <summary>
        /// A default or ASCII encoding is swapped for the first listed code page that is available.
        /// The substitute encodes with a replacement fallback and decodes through
        /// Windows1252DecoderFallback. Any other encoding is kept as given.
        /// </summary>
        private void Init(AspectMetaData spectralMetaDataBase)
        {
            if (Enc.Equals(Encoding.Default))
            {   // Content to rather special char !!???!! : Use Windows 1252 codepage if possible
                if (_encodingInfos.Any(x => x.CodePage == 28591))   // ISO 8895-1
                {
                    Enc = System.Text.Encoding.GetEncoding(28591, System.Text.EncoderFallback.ReplacementFallback, new Windows1252DecoderFallback());
                }
                else if (_encodingInfos.Any(x => x.CodePage == 1252))
                {
                    Enc = System.Text.Encoding.GetEncoding(1252, System.Text.EncoderFallback.ReplacementFallback, new Windows1252DecoderFallback());
                }
                else if (_encodingInfos.Any(x => x.CodePage == 20127))  //  US-ASCII
                {
                    Enc = System.Text.Encoding.GetEncoding(20127, System.Text.EncoderFallback.ReplacementFallback, new Windows1252DecoderFallback());
                }
            }
            else if (Enc.Equals(Encoding.ASCII))
            {   // Content to rather special char !!???!! : Use Windows 1252 codepage if possible
                if (_encodingInfos.Any(x => x.CodePage == 20127))  //  US-ASCII
                {
                    Enc = System.Text.Encoding.GetEncoding(20127, System.Text.EncoderFallback.ReplacementFallback, new Windows1252DecoderFallback());
                }
            }
            // The caller's metadata object is filled in place by Parse and read by AspectWrite, so
            // the caller and the parser share one instance.
            _spectralMetaDataBase = spectralMetaDataBase;
            this._dataSectionFound = false;
            ExportTimeFormat = AspectExportTimeFormat.Standard;
        }
        /// <summary>
        /// Must run before any AspectRead. It repeats the header parse, validates TYP, locates the
        /// data blocks and overwrites each metadata field it reads.
        /// </summary>
        public override void Parse()
        {
            // Cleared so that a second Parse cannot rely on the flag from an earlier run; the base
            // parse has to set it again.
            this._dataSectionFound = false;
            base.Parse();
            // Text that multi-line values hold in place of line breaks: the decoding of the two
            // 0xff bytes WriteLine writes for each CR LF when convertCrLf is true.
            string sCRLF = Enc.GetString((new byte[] { 0xff, 0xff }));
            // A missing TYP yields -1, which matches neither supported subformat, so the check
            // below throws.
            _spectralMetaDataBase.SubFormat = (AspectSubFormat)GetProfileInt(sectionGeneral, entryTyp, -1);
            if (_spectralMetaDataBase.SubFormat != AspectSubFormat.Standard && _spectralMetaDataBase.SubFormat != AspectSubFormat.AppendedDataY)
            {
                throw new NotSupportedException("unsupported Aspect+ format");
            }

            // Needs NPOINTS and NCYCL from the DATA handling, because it skips over each found
            // block by its computed size.
            this.AspectSearchDataOffsets();
            _spectralMetaDataBase.XType = GetProfileString(sectionGeneral, entryXUnits, "");
            _spectralMetaDataBase.YType = GetProfileString(sectionGeneral, entryYUnits, "");
            _spectralMetaDataBase.ZType = GetProfileString(sectionGeneral, entryZUnits, "");
            _spectralMetaDataBase.InfoShort = GetProfileString(sectionGeneral, entryTitle, "");
            _spectralMetaDataBase.InfoLong = GetProfileString(sectionUser, entryNote, "").Replace(sCRLF, _lineSeparator);

            // Used when TIME is missing or fits no accepted pattern: the file's last write time,
            // or the current time when parsing from a stream.
            DateTime fileDateLastModified = this.FilePath != null ? (new FileInfo(this.FilePath)).LastWriteTime : CalrefenDateTime.Now;
            string timeAspect = GetProfileString(sectionGeneral, entryTime, "");
            _spectralMetaDataBase.TimeStamp = timeAspect.FromAspectFormatToDateTime(false, fileDateLastModified);

            _spectralMetaDataBase.Origin = GetProfileString(sectionMeasurement, entryOrigin, "");
            _spectralMetaDataBase.ModuleNumber = GetProfileString(sectionMeasurement, entryModuleNr, "");

            _spectralMetaDataBase.SampleIntTime = GetProfileReal(sectionMeasurement, entryMeasInteg, 0.0);
            _spectralMetaDataBase.SampleAverage = (UInt32)GetProfileInt(sectionMeasurement, entryMeasAkk, 0);
            _spectralMetaDataBase.BypassIntTime = GetProfileReal(sectionMeasurement, entryMeasIntegBypass, 0.0);
            _spectralMetaDataBase.BypassAverage = (UInt32)GetProfileInt(sectionMeasurement, entryMeasAkkBypass, 0);

            _spectralMetaDataBase.MeasParaPath = GetProfileString(sectionMeasurement, entryMeasParaPath, "");
            _spectralMetaDataBase.ValidityInfoShort = GetProfileString(sectionMeasurement, entryValidityInfoShort, "");
            _spectralMetaDataBase.ValidityInfoLong = GetProfileString(sectionMeasurement, entryValidityInfoLong, "");

            _spectralMetaDataBase.ModuleNumberAll = GetProfileString(sectionMeasurement, entryModuleAllNr, "");
            _spectralMetaDataBase.IntTimeAll = GetProfileString(sectionMeasurement, entryMeasIntegAll, "");
            _spectralMetaDataBase.AverageAll = GetProfileString(sectionMeasurement, entryMeasAkkAll, "");

            // Derived from the Y unit text; AspectWrite writes its unit label instead of YType
            // whenever it is not Unknown.
            _spectralMetaDataBase.Normalization = _spectralMetaDataBase.YType.GetLabelType();

            _spectralMetaDataBase.UserID = UserName;
            _spectralMetaDataBase.MachineID = MachineName;

            _spectralMetaDataBase.MetaDataJson = GetProfileString(sectionExtern, entryMetaData, "");
        }

        /// <summary>
        /// Adds the DATA-section requirement to the base parse-state check; every read entry point
        /// calls this first.
        /// </summary>
        protected void CheckDataParseState()
        {
            CheckParseState();
            if (!this._dataSectionFound)
                throw new Exception("DATA section not found.");
        }

        /// <summary>
        /// Scans byte by byte from EstimatedByteNumb with a small state machine. An X, Y or Z in
        /// either case starts a match unless that block was already found, and the next bytes must
        /// be 'data' in any case, then '=', CR and LF. After the LF the offset is stored and the
        /// block is skipped, so its float bytes are never taken for a keyword. With NPOINTS 512 and
        /// NCYCL 3 the skips are 2048 bytes for X, 6144 for Y and 12 for Z.
        /// </summary>
        private void AspectSearchDataOffsets(System.IO.Stream stream)
        {
            // leaveOpen is true, so disposing the reader leaves IniStream usable for later reads.
            using (BinaryReader br = new BinaryReader(stream, Enc, true))
            {
                bool bFoundX = false, bFoundY = false, bFoundZ = false;
                bool bReadingX = false, bReadingY = false, bReadingZ = false;
                int iMatch = 0;
                // iPos follows the stream position through every ReadByte and Seek, so no Position
                // query is needed per byte.
                long iPos = EstimatedByteNumb;
                br.SetActualPosition(EstimatedByteNumb);
                long lLength = br.BaseStream.Length;
                while (iPos < lLength)
                {
                    byte byValue = br.ReadByte(); iPos++;
                    if (bReadingX | bReadingY | bReadingZ)
                    {   // look for keywords XDATA, YDATA, ZDATA
                        // iMatch counts bytes after the X, Y or Z letter; case 1 checks the D of
                        // DATA.
                        iMatch++;
                        switch (iMatch)
                        {
                            case 1: if (byValue != 'd' && byValue != 'D') iMatch = 0; break;
                            case 2: if (byValue != 'a' && byValue != 'A') iMatch = 0; break;
                            case 3: if (byValue != 't' && byValue != 'T') iMatch = 0; break;
                            case 4: if (byValue != 'a' && byValue != 'A') iMatch = 0; break;
                            case 5: if (byValue != '=') iMatch = 0; break;
                            // An LF in place of the expected CR after '=' throws instead of
                            // quietly dropping the candidate.
                            case 6: if (byValue != 0x0d)
                                {
                                    if (byValue == 0x0a) throw new FileFormatException(String.Format("Keyword '{0}DATA=' must be followed by 'CrLf' instead of 'Lf'", bReadingX ? 'X' : bReadingY ? 'Y' : 'Z'));
                                    iMatch = 0;
                                }
                                break;
                            case 7:
                                iMatch = 0;
                                if (byValue == 0x0a)
                                {
                                    // Block length in bytes as a long: 4 per float times the
                                    // count, with the Y product cast first so that NPOINTS times
                                    // NCYCL cannot overflow int.
                                    long iLen = 4;
                                    if (bReadingX)
                                    {
                                        bFoundX = true;
                                        _dataPosX = iPos;
                                        iLen *= _nMeasNumb;
                                    }
                                    else if (bReadingY)
                                    {
                                        bFoundY = true;
                                        _dataPosY = iPos;
                                        iLen *= (long)_nCycleNumb * _nMeasNumb;
                                    }
                                    else
                                    {
                                        bFoundZ = true;
                                        _dataPosZ = iPos;
                                        iLen *= _nCycleNumb;
                                    }
                                    br.BaseStream.Seek(iLen, System.IO.SeekOrigin.Current);
                                    iPos += iLen;
                                }
                                break;
                            default: iMatch = 0; break;
                        } // switch (iMatch)
                        // After a mismatch the same byte still reaches the start check below, so
                        // an X, Y or Z that ends one candidate can begin the next.
                        if (iMatch == 0)
                        {   // no more chance to find keyword 'XData=', 'YData=' or 'ZData='
                            bReadingX = bReadingY = bReadingZ = false;
                        }
                    }
                    if (!bReadingX && !bReadingY && !bReadingZ)
                    {   // no keyword first chance
                        // A letter whose block is already found starts nothing, so a stored offset
                        // is never replaced.
                        if (byValue == 'X' || byValue == 'x') bReadingX = !bFoundX;
                        else if (byValue == 'Y' || byValue == 'y') bReadingY = !bFoundY;
                        else if (byValue == 'Z' || byValue == 'z') bReadingZ = !bFoundZ;
                    }
                } // while (iPos < lLength)
                // X and Z may be absent and keep their offset of -1.
                if (!bFoundY) throw new FileFormatException("Keyword YDATA= not found");
            }
        }

        /// <summary>
        /// Uses the parser's stream when one was supplied; otherwise it opens the file just for the
        /// scan and closes it afterwards.
        /// </summary>
        private void AspectSearchDataOffsets()
        {
            CheckDataParseState();
            if (this.IniStream != Stream.Null)
                AspectSearchDataOffsets(this.IniStream);
            else
            {
                using (Stream stream = CalrefenFile.OpenRead(this.FilePath))
                {
                    AspectSearchDataOffsets(stream);
                }
            }
        }

        /// <summary>
        /// Uses the same source selection as the offset scan; the callback overload holds only one
        /// cycle's array at a time.
        /// </summary>
        public void AspectRead(bool readX, out double[] valuesX, bool readY, GetCycle getCycle, bool readZ, out double[] valuesZ, int maxCycles = -1)
        {
            CheckDataParseState();
            if (this.IniStream != Stream.Null)
                AspectRead(this.IniStream, readX, out valuesX, readY, getCycle, readZ, out valuesZ, maxCycles);
            else
            {
                using (Stream stream = CalrefenFile.OpenRead(this.FilePath))
                {
                    AspectRead(stream, readX, out valuesX, readY, getCycle, readZ, out valuesZ, maxCycles);
                }
            }
        }

        /// <summary>
        /// Returns all requested cycles at once; outputs that were not requested come back null.
        /// </summary>
        public void AspectRead(bool readX, out double[] valuesX, bool readY, out double[][] valuesY, bool readZ, out double[] valuesZ, int maxCycles = -1)
        {
            CheckDataParseState();
            if (this.IniStream != Stream.Null)
                AspectRead(this.IniStream, readX, out valuesX, readY, out valuesY, readZ, out valuesZ, maxCycles);
            else
            {
                using (Stream stream = CalrefenFile.OpenRead(this.FilePath))
                {
                    AspectRead(stream, readX, out valuesX, readY, out valuesY, readZ, out valuesZ, maxCycles);
                }
            }
        }
        /// <summary>
        /// Writes to the supplied stream, or to a stream from CalrefenFile.Create for FilePath.
        /// Writing needs no prior Parse, but every header value comes from the shared metadata.
        /// </summary>
        public void AspectWrite(double[] valuesX, double[][] valuesY, double[] valuesZ = null, System.Text.Encoding enc = null)
        {
            if (this.IniStream != Stream.Null)
                AspectWrite(this.IniStream, valuesX, valuesY, valuesZ, enc);
            else
            {
                using (Stream stream = CalrefenFile.Create(this.FilePath))
                {
                    AspectWrite(stream, valuesX, valuesY, valuesZ, enc);
                }
            }
        }



        /// <summary>
        /// Reads X, then each Y cycle in order, then Z, seeking to each block's offset. A truncated
        /// Y block throws only when the first missing cycle is reached, after the earlier callbacks
        /// have run.
        /// </summary>
        private void AspectRead(System.IO.Stream stream, bool readX, out double[] valuesX, bool readY, GetCycle getCycle, bool readZ, out double[] valuesZ, int maxCycles = -1)
        {
            using (BinaryReader br = new BinaryReader(stream, Enc, true))
            {   // less memory allocation but more file I/O
                valuesX = readX ? AspectReadWavelengthArray(br) : null;
                // A positive maxCycles caps the count: maxCycles 10 with NCYCL 4 reads 4, while 0
                // or -1 reads all cycles.
                int iCycles = (maxCycles > 0) ? System.Math.Min(maxCycles, _nCycleNumb) : _nCycleNumb;
                if (readY && iCycles > 0)
                {   // Loop through all measures
                    for (int i = 0; i < iCycles; i++)
                    {   // Read single measure
                        getCycle(i, AspectReadMeasureValues(br, i));
                    }
                }
                valuesZ = readZ ? AspectReadCycleArray(br) : null;
            }
        }
        /// <summary>
        /// Checks the whole requested Y range before allocating, so a truncated file throws before
        /// any cycle is read.
        /// </summary>
        private void AspectRead(System.IO.Stream stream, bool readX, out double[] valuesX, bool readY, out double[][] valuesY, bool readZ, out double[] valuesZ, int maxCycles = -1)
        {
            using (BinaryReader br = new BinaryReader(stream, Enc, true))
            {   // more memory allocation but reduced I/O
                valuesX = readX ? AspectReadWavelengthArray(br) : null;
                // valuesY is null when Y was not requested or NCYCL is 0.
                if (readY && _nCycleNumb > 0)
                {   // Loop through all measures
                    int iCycles = (maxCycles > 0) ? System.Math.Min(maxCycles, _nCycleNumb) : _nCycleNumb;
                    if (this._dataPosY >= 0 && this._nMeasNumb > 0)
                        CheckValuesAvailable(br, this._dataPosY, (long)iCycles * this._nMeasNumb);
                    valuesY = new double[iCycles][];
                    for (int i = 0; i < iCycles; i++)
                    {
                        valuesY[i] = AspectReadMeasureValues(br, i);
                    }
                }
                else
                {
                    valuesY = null;
                }
                valuesZ = readZ ? AspectReadCycleArray(br) : null;
            }
        }
        /// <summary>
        /// Writes GENERAL first, then MESS, USER and EXTERN when they have content, then DATA. Each
        /// block in DATA is a keyword line, the raw floats and a bare CR LF. AppendedDataY leaves
        /// out the units, FIRSTX/LASTX, ZStartTime, MESS, USER and the XDATA block.
        /// </summary>
        private void AspectWrite(Stream stream, double[] valuesX, double[][] valuesY, double[] valuesZ, Encoding enc)
        {
            // A supplied encoding replaces Enc for this parser, so it also applies to later Parse
            // and read calls.
            if (enc != null)
            {
                this.Enc = enc;
            }
            string sDateTime;
            int iColPerRow = 5;
            // The point count comes from the first Y row and the cycle count from the number of
            // rows. An empty valuesY throws, and each row is taken to have this length, because
            // readers step through the block by NPOINTS.
            int iNumPoints = valuesY.First().Length;
            int iNumCycles = valuesY.GetLength(0);

            using (BinaryWriter bw = new BinaryWriter(stream, Enc, true))
            {

                // Must be set before the first WriteLine, which appends it to every line.
                this._encodedCrLfForWriteLine = Enc.GetBytes(this._lineSeparator);

                //Preamble (BOM - IEF File UTF-8 only):
                if (Enc.Equals(Encoding.UTF8))
                {
                    byte[] preamble = new byte[] { 0xef, 0xbb, 0xbf };
                    bw.Write(preamble);
                    // An empty line separates the byte-order mark from the first section header.
                    bw.Write(_encodedCrLfForWriteLine);  //no cost to optimize this line!!
                }

                this.WriteLine(bw, $"[{sectionGeneral}]", false);
                this.WriteLine(bw, $"{entryTitle}=" + _spectralMetaDataBase.InfoShort, false);
                this.WriteLine(bw, $"{entryTyp}={(int)_spectralMetaDataBase.SubFormat}", false);
                // TimeStamp is converted to local time before formatting; ZStartTime reuses the
                // same string.
                sDateTime = this._spectralMetaDataBase.TimeStamp.ToLocalTime().ToString(GetTimeFormatString(this.ExportTimeFormat));
                this.WriteLine(bw, $"{entryTime}=" + sDateTime, false);

                if (_spectralMetaDataBase.SubFormat != AspectSubFormat.AppendedDataY)
                {
                    this.WriteLine(bw, $"{entryXUnits}=" + _spectralMetaDataBase.XType, false);
                    // A recognized Normalization is written as its canonical unit label; otherwise
                    // the original YUNITS text is kept.
                    if (_spectralMetaDataBase.Normalization == SpectrumType.Unknown)
                        this.WriteLine(bw, $"{entryYUnits}=" + _spectralMetaDataBase.YType, false);
                    else
                        this.WriteLine(bw, $"{entryYUnits}=" + _spectralMetaDataBase.Normalization.GetUnitLabel(), false);

                    this.WriteLine(bw, $"{entryZUnits}=" + _spectralMetaDataBase.ZType, false);
                    this.WriteLine(bw, $"{entryFirstX}=" + valuesX[0].ToString(System.Globalization.CultureInfo.InvariantCulture), false);
                    // LASTX indexes valuesX by the Y row length, so outside AppendedDataY valuesX
                    // needs at least iNumPoints entries.
                    this.WriteLine(bw, $"{entryLastX}=" + valuesX[iNumPoints - 1].ToString(System.Globalization.CultureInfo.InvariantCulture), false);
                }
                this.WriteLine(bw, $"{entryNPoints}={iNumPoints}", false);
                this.WriteLine(bw, $"{entryNCycle}={iNumCycles}", false);
                if (_spectralMetaDataBase.SubFormat != AspectSubFormat.AppendedDataY)
                {
                    // ZStartTime is written only for multi-cycle data whose Z unit is 'sec' in any
                    // letter case.
                    if ((iNumCycles > 1) && (String.Compare(_spectralMetaDataBase.ZType, "sec", StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        this.WriteLine(bw, $"{entryZStartTime}=" + sDateTime, false);
                    }

                    bool bOrigin = !string.IsNullOrWhiteSpace(_spectralMetaDataBase.Origin);
                    bool bIntTime = _spectralMetaDataBase.SampleIntTime > 0;
                    bool bModule = !string.IsNullOrWhiteSpace(_spectralMetaDataBase.ModuleNumber);
                    bool bSerial = !string.IsNullOrWhiteSpace(_spectralMetaDataBase.SerialNumber);
                    bool bValidity = !string.IsNullOrWhiteSpace(_spectralMetaDataBase.ValidityInfoShort);
                    // MESS is written only if at least one of these five values is set; otherwise
                    // the *_ALL entries below are dropped even when non-empty.
                    if (bIntTime | bOrigin | bModule | bSerial | bValidity)
                    {
                        this.WriteLine(bw, $"[{sectionMeasurement}]", false);
                        if (bOrigin)
                            this.WriteLine(bw, $"{entryOrigin}={_spectralMetaDataBase.Origin}");
                        if (bIntTime)
                        {
                            // Integration times are written with two decimals in invariant
                            // culture, so 12.5 becomes 12.50.
                            this.WriteLine(bw, $"{entryMeasInteg}={_spectralMetaDataBase.SampleIntTime.ToString("F2", CultureInfo.InvariantCulture)}");
                            this.WriteLine(bw, $"{entryMeasAkk}={_spectralMetaDataBase.SampleAverage}");
                            // Bypass values are written only together with a positive sample
                            // integration time.
                            if (_spectralMetaDataBase.BypassIntTime > 0)
                            {
                                this.WriteLine(bw, $"{entryMeasIntegBypass}={_spectralMetaDataBase.BypassIntTime.ToString("F2", CultureInfo.InvariantCulture)}");
                                this.WriteLine(bw, $"{entryMeasAkkBypass}={_spectralMetaDataBase.BypassAverage}");
                            }
                        }
                        if (bModule)
                            this.WriteLine(bw, $"{entryModuleNr}={_spectralMetaDataBase.ModuleNumber}");
                        if (bSerial)
                            this.WriteLine(bw, $"{entrySerialNr}={_spectralMetaDataBase.SerialNumber}");
                        if (bValidity)
                        {
                            this.WriteLine(bw, $"{entryValidityInfoShort}={_spectralMetaDataBase.ValidityInfoShort}", false);
                            this.WriteLine(bw, $"{entryValidityInfoLong}={_spectralMetaDataBase.ValidityInfoLong}", false);
                        }
                        if (!string.IsNullOrWhiteSpace(_spectralMetaDataBase.ModuleNumberAll))
                            this.WriteLine(bw, $"{entryModuleAllNr}={_spectralMetaDataBase.ModuleNumberAll}", false);

                        if (!string.IsNullOrWhiteSpace(_spectralMetaDataBase.IntTimeAll))
                            this.WriteLine(bw, $"{entryMeasIntegAll}={_spectralMetaDataBase.IntTimeAll}", false);

                        if (!string.IsNullOrWhiteSpace(_spectralMetaDataBase.AverageAll))
                            this.WriteLine(bw, $"{entryMeasAkkAll}={_spectralMetaDataBase.AverageAll}", false);

                        if (!string.IsNullOrWhiteSpace(_spectralMetaDataBase.FlashNumberAll))
                            this.WriteLine(bw, $"{entryMeasFlashAll}={_spectralMetaDataBase.FlashNumberAll}");
                    }
                    // InfoLong, and MetaDataJson below, must be non-null here because their Length
                    // is read directly.
                    if (_spectralMetaDataBase.InfoLong.Length > 0)
                    {
                        this.WriteLine(bw, $"[{sectionUser}]", false);
                        // convertCrLf turns embedded CR LF pairs into 0xff pairs so the note stays
                        // on one header line; Parse turns them back into line breaks.
                        this.WriteLine(bw, $"{entryNote}=" + _spectralMetaDataBase.InfoLong, true);
                    }
                }

                // EXTERN is written for both subformats.
                if (_spectralMetaDataBase.MetaDataJson.Length > 0)
                {
                    this.WriteLine(bw, $"[{sectionExtern}]", false);
                    this.WriteLine(bw, $"{entryMetaData}=" + _spectralMetaDataBase.MetaDataJson, true);
                }

                this.WriteLine(bw, $"[{sectionData}]", false);

                if (_spectralMetaDataBase.SubFormat != AspectSubFormat.AppendedDataY)
                {
                    this.WriteLine(bw, $"{entryXData}=", false);
                    WriteArray(bw, valuesX);
                    // The empty WriteLine emits only CR LF after the raw floats.
                    this.WriteLine(bw, "", false);
                }

                this.WriteLine(bw, $"{entryYData}=", false);
                // Cycles are concatenated without separators; AspectReadMeasureValues relies on
                // this to find cycle i at i times NPOINTS times 4 bytes.
                for (int i = 0; i < iNumCycles; i++)
                {
                    WriteArray(bw, valuesY[i]);
                }
                this.WriteLine(bw, "", false);

                // A null or empty valuesZ omits ZDATA, and readers then return the cycle numbers 0
                // to NCYCL-1 as Z values.
                if (valuesZ?.Length > 0)
                {   // Not all file formats rely on a valid ZData section
                    this.WriteLine(bw, $"{entryZData}=", false);
                    WriteArray(bw, valuesZ);
                    this.WriteLine(bw, "", false);
                }
                bw.Flush();
            }
        }


        /// <summary>
        /// Returns null when no XDATA block was found or NPOINTS is not positive; otherwise it
        /// reads NPOINTS floats from the stored offset.
        /// </summary>
        private double[] AspectReadWavelengthArray(BinaryReader br)
        {
            if ((this._dataPosX < 0) || (this._nMeasNumb <= 0))
                return null;
            CheckValuesAvailable(br, this._dataPosX, this._nMeasNumb);
            double[] result = new double[this._nMeasNumb];
            long lPos = this._dataPosX;
            GetAspectValues(br, ref lPos, result.Length, ref result);
            return result;
        }

        private double[] AspectReadCycleArray(BinaryReader br)
        {
            // With no ZDATA block the cycle indices are returned, for example 0, 1 and 2 for NCYCL
            // 3.
            if (_nCycleNumb <= 0) return null;
            // For a single cycle the bounds check is skipped, so a short or missing Z value falls
            // into the catch below and becomes 0 instead of failing.
            if (this._dataPosZ >= 0 && _nCycleNumb > 1)
                CheckValuesAvailable(br, this._dataPosZ, _nCycleNumb);
            double[] result = new double[_nCycleNumb];
            if (this._dataPosZ < 0)
            {   // ZDATA section is missed for this format (i.e. single trace measurement)
                for (int i = 0; i < _nCycleNumb; i++) result[i] = i;    // simulate trace numbering
            }
            else
            {
                long lPos = this._dataPosZ;
                try
                {
                    GetAspectValues(br, ref lPos, result.Length, ref result);
                }
                catch (Exception)
                {
                    if (_nCycleNumb == 1)
                        result[0] = 0;      // single time value for single trace measurement, inconsisten file format
                    else throw;
                }
            }
            return result;
        }

        /// <summary>
        /// Cycle i starts i times NPOINTS floats after the Y offset; with NPOINTS 512, cycle 2
        /// starts 4096 bytes in. An out-of-range cycle throws, while missing Y data or zero counts
        /// return null.
        /// </summary>
        private double[] AspectReadMeasureValues(BinaryReader br, int cycle)
        {
            if (this._dataPosY < 0 || this._nCycleNumb < 1 || this._nMeasNumb < 1)
                return null;
            if (cycle < 0 || cycle >= this._nCycleNumb)
                throw new Exception("invalid cycle number");
            long lPos = this._dataPosY + (long)cycle * this._nMeasNumb * 4;
            CheckValuesAvailable(br, lPos, this._nMeasNumb);
            double[] result = new double[this._nMeasNumb];
            GetAspectValues(br, ref lPos, result.Length, ref result);
            return result;
        }

        /// <summary>
        /// numb counts floats, not bytes: position 100 with numb 512 needs a stream of at least
        /// 2148 bytes.
        /// </summary>
        private static void CheckValuesAvailable(BinaryReader br, long position, long numb)
        {
            if (position < 0 || numb < 0 || position + numb * 4 > br.BaseStream.Length)
                throw new EndOfStreamException("Data block exceeds the end of the stream.");
        }

        /// <summary>
        /// Narrows each double to a 4-byte float, losing precision, and packs the bytes
        /// consecutively in BitConverter's byte order.
        /// </summary>
        public static byte[] GetFloatBytes(double[] values)
        {   // seems to be double as fast as primitive for loop to cast double to float and BitConverter.GetBytes
            int iByteLength = 4;
            byte[] result = new byte[values.Length * iByteLength];
            int iSource = 0;
            for (int i = 0; i < values.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes((float)values[i]), 0, result, iSource, iByteLength);
                iSource += iByteLength;
            }
            return result;
        }

        private static void WriteArray(BinaryWriter br, double[] values)
        {   // ~ 7.130.000 bytes:
            //  7760ms .. 10304ms via StreamWriter        (with format strings)
            //  1836ms .. 5170ms  via BinaryWriter.Write  (with format strings)
            //  0,7ms  .. 0,7ms   via GetFloatBytes       (i.e. BitConverter.GetBytes ..)
            br.Write(GetFloatBytes(values));
        }

        [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "<Ausstehend>")]
        private void WriteLine(BinaryWriter br, string value = "", bool convertCrLf = false)
        {
            byte[] encoded = Enc.GetBytes(value.Replace("ÿÿ", "\r\n"));

            if (convertCrLf)
            {
                for (int i = 0; i < encoded.Length - 2; )
                    if (encoded[i++] == '\r')
                        if (encoded[i++] == '\n')
                        {
                            encoded[i - 2] = 0xff;
                            encoded[i - 1] = 0xff;
                        }
            }
            br.Write(encoded);
            br.Write(this._encodedCrLfForWriteLine);
        }

        /// <summary>
        /// Seeks to an absolute offset, widens each float to double and advances position by numb
        /// times 4 bytes.
        /// </summary>
        private static void GetAspectValues(BinaryReader br, ref long position, int numb, ref double[] values)
        {
            br.SetActualPosition(position);
            for (int i = 0; i < numb; i++)
            {
                values[i] = (double)br.ReadSingle();
            }
            position += numb * 4;
        }

        /// <summary>
        /// Unknown enum values fall back to the standard Aspect pattern.
        /// </summary>
        private string GetTimeFormatString(AspectExportTimeFormat format)
        {
            switch (format)
            {
                case AspectExportTimeFormat.Standard:
                    return AspectDatetimeFormat;
                case AspectExportTimeFormat.WithMilliSeconds:
                    return AspectDatetimeFormatWithMs;
                case AspectExportTimeFormat.Iso8601:
                    return Iso8601DatetimeFormat;
                default:
                    return AspectDatetimeFormat;
            }
        }

        /// <summary>
        /// Acts only on the DATA header. GENERAL must already be parsed, looked up by its lowercase
        /// key, and its NPOINTS and NCYCL, defaulting to 0, size every later read. Returns false
        /// for any other section.
        /// </summary>
        protected override bool SpecialSectionHandling(System.IO.StreamReader sr, string section)
        {
            if (0 != String.Compare(section, sectionData, StringComparison.OrdinalIgnoreCase)) return false;
            string sSection = sectionGeneral;
            if (!Dict.ContainsKey(sSection.ToLower()))
            {
                // The file name is added to the message only when parsing from a path.
                if (!string.IsNullOrEmpty(this.FilePath))
                    throw new Exception($"Section {sectionGeneral} not found before section {sectionData} in {System.IO.Path.GetFileName(this.FilePath)}");
                throw new Exception($"Section '{sectionGeneral}' not found before section '{sectionData}'");
            }
            _nMeasNumb = GetProfileInt(sSection, entryNPoints, 0);
            _nCycleNumb = GetProfileInt(sSection, entryNCycle, 0);
            this._dataSectionFound = true;
            return true;
        }
    }
}
