/*
 * Reads and writes the text log block that goes with a Grams file, stored as KEY=value lines.
 * ReadBlock reads a 64-byte block header from a ReadGramsElements cursor, works out where the text
 * starts and returns the text split into lines, adding a Resolution entry when none is there.
 * GetMetaData then looks up fixed keys in a GroupInfo's stored log lines to fill a LogBlockData.
 * WriteInLogBlock builds the same keys from the first spectrum's metadata and passes the text to
 * WriteGramsElements.SetLogBlock, so keys written here can be read back by GetMetaData.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CALREFEN.IO.Grams.Low
{
    internal class LogBlock
    {
        /// <summary>
        /// Text offset from the most recently read block header; ReadBlock overwrites it on every
        /// call.
        /// </summary>
        private uint _logtxto;

        /// <summary>
        /// The reader's cursor must sit at the start of the log block, and fres is used only for
        /// the Resolution entry added when the text has none. Returns an empty list when the cursor
        /// is already at or past the end of the data, or when the header's text offset is zero.
        /// </summary>
        internal List<string> ReadBlock(ReadGramsElements elements, string fres)
        {
            var st = elements.GetPosition(out int fLength);
            var log = new List<string>();

            if (fLength <= st)
            {
                return log;
            }

            // Bytes left from the block start to the end of the data; used below to decide how to
            // read the text offset.
            var logRemain = fLength - st;

            // The five 32-bit values and the 44-byte string make up a 64-byte header. They are
            // read in this order to move the cursor past the whole header, matching the layout
            // SetLogBlock writes.
            var logblo = elements.GetU32();
            var logdsz = elements.GetU32();
            _logtxto = elements.GetU32();
            var logtxsz = elements.GetU32();
            var logspar = elements.GetU32();
            var logsprr = elements.GetString(44);

            if (_logtxto == 0)
            {
                return log;
            }

            int logStart;

            // An offset larger than what remains after the block start cannot be relative to it,
            // so it is taken as an absolute position in the data. Example: with the block at 1000
            // in a 1200-byte array, an offset of 64 gives a start of 1064, while an offset of 1064
            // is used as 1064 directly.
            if (_logtxto > logRemain)
            {
                log = elements.GetLogBlock((int)_logtxto);
                logStart = (int)_logtxto;
            }
            else
            {
                logStart = (int)_logtxto + st;
                log = elements.GetLogBlock(logStart);
            }

            log = AddResolutionTag(log, fres);

            return log;
        }

        /// <summary>
        /// Each key is matched as a line prefix that includes the '=', so "INTEGTIME=" does not
        /// pick up an "INTEGTIME_BYPASS=" line. Keys missing from the log leave strings empty and
        /// numbers zero. FlashNumber and NumberOfPixels are never set here and keep their defaults.
        /// </summary>
        internal static LogBlockData GetMetaData(GroupInfo groupInfo)
        {
            LogBlockData meta = new LogBlockData();
            GetGroupLog(groupInfo, "INTEGTIME=", out meta.Integtime);
            // AVERAGE is parsed as an int and then cast, so a negative logged value wraps around
            // when converted to uint.
            GetGroupLog(groupInfo, "AVERAGE=", out int avg);
            meta.Average = (uint)avg;
            GetGroupLog(groupInfo, "MODULE_NR=", out meta.ModuleNr);

            GetGroupLog(groupInfo, "INTEGTIME_BYPASS=", out meta.IntegtimeBypass);
            GetGroupLog(groupInfo, "AVERAGE_BYPASS=", out avg);
            meta.AverageBypass = (uint)avg;
            meta.Comment = groupInfo.Comment;
            meta.Path = groupInfo.File;
            meta.Time = groupInfo.DTime;
            GetGroupLog(groupInfo, "ValidityInfoShort=", out meta.ValidityInfoShort);
            GetGroupLog(groupInfo, "ValidityInfoLong=", out meta.ValidityInfoLong);
            GetGroupLog(groupInfo, "SERIAL_NR=", out meta.SerialNr);
            GetGroupLog(groupInfo, "ORIGIN=", out meta.Origin);
            GetGroupLog(groupInfo, "METADATA=", out meta.MetaDataJson);

            GetGroupLog(groupInfo, "INTEGTIME_ALL=", out meta.IntTimeAll);
            GetGroupLog(groupInfo, "FLASHNUMBER_ALL=", out meta.FlashNumberAll);
            GetGroupLog(groupInfo, "AVERAGE_ALL=", out meta.AverageAll);
            GetGroupLog(groupInfo, "MODULE_NR_ALL=", out meta.ModuleNumberAll);

            return meta;
        }

        /// <summary>
        /// Only the first spectrum's metadata is used. A stored Grams log text takes priority and
        /// is written unchanged. Otherwise lines are built from single fields, each ending in
        /// Environment.NewLine, which GetLogBlock splits at the line feed after dropping a trailing
        /// carriage return.
        /// </summary>
        internal static void WriteInLogBlock(MetaDataSpectrumCollection spectra, ref WriteGramsElements elements)
        {
            var meta = spectra[0].MetaDataBase;
            var integTime = meta.SampleIntTime;
            var avg = meta.SampleAverage;
            var entry = string.Empty;

            if (!string.IsNullOrEmpty(meta.GramsLogBlock))
            {
                //back to Grams sourced data
                WriteGramsElements.SetLogBlock(elements, meta.GramsLogBlock);
                return;
            }

            // INTEGTIME and AVERAGE are written together, and only for a nonzero average. Example:
            // average 10 and time 2.5 give "INTEGTIME=2.5" and "AVERAGE=10", formatted with the
            // invariant culture so the decimal separator is a dot.
            if (avg != 0)
            {
                entry = "INTEGTIME=" + integTime.ToString(CultureInfo.InvariantCulture) + System.Environment.NewLine;
                entry += "AVERAGE=" + avg.ToString(CultureInfo.InvariantCulture) + System.Environment.NewLine;
            }

            var logEntries = new StringBuilder(entry);

            // Text fields are written only when they are neither null nor empty, so an absent
            // field leaves no KEY= line and GetMetaData reads it back as an empty string.
            if ((meta.ModuleNumber?.Length??0) > 0)
            {
                entry = "MODULE_NR=" + meta.ModuleNumber + System.Environment.NewLine;
                logEntries.Append(entry);
            }

            if ((meta.SerialNumber?.Length??0) > 0)
            {
                entry = "SERIAL_NR=" + meta.SerialNumber + System.Environment.NewLine;
                logEntries.Append(entry);
            }

            if ((meta.Origin?.Length??0) > 0)
            {
                entry = "ORIGIN=" + meta.Origin + System.Environment.NewLine;
                logEntries.Append(entry);
            }

            // Bypass values need both a positive bypass average and an integration time above
            // 0.01; otherwise neither bypass line is written.
            avg = meta.BypassAverage;
            if (avg > 0)
            {
                integTime = meta.BypassIntTime;
                if (integTime > 0.01)
                {
                    entry = "INTEGTIME_BYPASS=" + integTime.ToString(CultureInfo.InvariantCulture) + System.Environment.NewLine;
                    entry += "AVERAGE_BYPASS=" + avg.ToString(CultureInfo.InvariantCulture) + System.Environment.NewLine;
                    logEntries.Append(entry);
                }
            }

            if ((meta.IntTimeAll?.Length??0) > 0)
            {
                entry = "INTEGTIME_ALL=" + meta.IntTimeAll + System.Environment.NewLine;
                logEntries.Append(entry);
            }

            if ((meta.FlashNumberAll?.Length??0) > 0)
            {
                entry = "FLASHNUMBER_ALL=" + meta.FlashNumberAll + System.Environment.NewLine;
                logEntries.Append(entry);
            }

            if ((meta.AverageAll?.Length??0) > 0)
            {
                entry = "AVERAGE_ALL=" + meta.AverageAll + System.Environment.NewLine;
                logEntries.Append(entry);
            }

            if ((meta.ModuleNumberAll?.Length??0) > 0)
            {
                entry = "MODULE_NR_ALL=" + meta.ModuleNumberAll + System.Environment.NewLine;
                logEntries.Append(entry);
            }

            // The validity lines are written as a pair, and only when ParseValidityInfoShort
            // reports pixel or radiometric calibration in the short validity text.
            SpectralMetaDataBase.ParseValidityInfoShort(meta.ValidityInfoShort, out bool pixCalibrated, out bool radCalibrated);
            if (radCalibrated | pixCalibrated)
            {
                logEntries.Append("ValidityInfoShort=" + meta.ValidityInfoShort + System.Environment.NewLine);
                logEntries.Append("ValidityInfoLong=" + meta.ValidityInfoLong + System.Environment.NewLine);
            }

            if (meta.MetaDataJson.Length>0)
            {
                logEntries.Append("METADATA=" + meta.MetaDataJson + System.Environment.NewLine);
            }

            WriteGramsElements.SetLogBlock(elements, logEntries.ToString());
        }

        /// <summary>
        /// A line that contains "Resolution" anywhere counts as present. Otherwise "Resolution="
        /// plus fres is appended; the given list is changed in place and returned.
        /// </summary>
        private static List<string> AddResolutionTag(List<string> logBlock, string fres)
        {
            bool found = false;

            foreach (var line in logBlock)
            {
                if (line.IndexOf("Resolution") >= 0)
                {
                    found = true;
                }
            }

            if (found)
            {
                return logBlock;
            }

            var entry = "Resolution=" + fres;
            logBlock.Add(entry);

            return logBlock;
        }

        /// <summary>
        /// Scans the lines in order and stops at the first one that starts with search, returning
        /// the text after the prefix. With no match, value is empty and the result is false.
        /// </summary>
        private static bool GetGroupLog(GroupInfo groupInfo, string search, out string value)
        {
            var found = false;
            value = string.Empty;

            for (int k = 0; k < groupInfo.LogBlock.Count; k++)
            {
                var line = groupInfo.LogBlock[k];
                if (line.StartsWith(search))
                {
                    value = line.Substring(search.Length);
                    found = true;
                    break;
                }
            }
            return found;
        }

        private static bool GetGroupLog(GroupInfo groupInfo, string search, out double value)
        {
            value = 0;
            if (GetGroupLog(groupInfo, search, out string val))
            {
                value = val.ToDouble(0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException on text that is not a whole number, such as "2.5"
        /// or an empty value after the '='.
        /// </summary>
        private static bool GetGroupLog(GroupInfo groupInfo, string search, out int value)
        {
            value = 0;
            if (GetGroupLog(groupInfo, search, out string val))
            {
                value = Convert.ToInt32(val);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filled by GetMetaData; because this is a struct held in a local, its fields can be
        /// passed there directly as out arguments.
        /// </summary>
        internal struct LogBlockData
        {
            internal double Integtime;
            internal uint FlashNumber;
            internal uint Average;
            internal double IntegtimeBypass;
            internal uint AverageBypass;
            internal string Comment;
            internal string ModuleNr;
            internal int NumberOfPixels;
            internal string Path;
            internal DateTime Time;

            internal string ValidityInfoShort;

            internal string ValidityInfoLong;

            internal string SerialNr;

            internal string Origin;

            internal string MetaDataJson;

            internal string IntTimeAll;

            internal string FlashNumberAll;

            internal string AverageAll;

            internal string ModuleNumberAll;
        }
    }
}
