/*
 * Serializes a MetaDataSpectrumCollection into the bytes of a Grams file. The first spectrum's
 * metadata supplies the header, GroupInfo and log-block values, while each spectrum contributes
 * the first row of its data. SpectrumData2GramsData fixes the order: GroupInfo is derived, the
 * flags follow from it, and the log block offset is computed from pixel and scan counts. After
 * that, the header, the subheaders with float data and finally the log block are appended to the
 * byte list of one WriteGramsElements instance. Several spectra must share bitwise identical x
 * values, otherwise a NotImplementedException is thrown.
 */
using System;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.IO.Grams.Low;
using static CALREFEN.IO.Grams.Low.LogBlock;

namespace CALREFEN.IO.Grams
{
    internal static class ConvertSpectrumCollection2Grams
    {
        internal static byte[] SpectrumData2GramsData(MetaDataSpectrumCollection spectra)
        {
            // An empty collection makes First() throw InvalidOperationException, so at least one
            // spectrum is required. All header and log values come from this first item.
            var metaSpectrumFirst = spectra.First();
            var metaData = metaSpectrumFirst.MetaDataBase;
            // This is called before the validity fields below are read from metaData.
            spectra.UpdateValidityInfo(metaData);
            var data = new LogBlockData
            {
                Integtime = metaData.SampleIntTime,
                Average = metaData.SampleAverage,
                IntegtimeBypass = metaData.BypassIntTime,
                AverageBypass = metaData.BypassAverage,
                ModuleNr = metaData.ModuleNumber,
                NumberOfPixels = metaSpectrumFirst.Spectrum.Length,
                ValidityInfoShort = metaData.ValidityInfoShort,
                ValidityInfoLong = metaData.ValidityInfoLong,
                SerialNr = metaData.SerialNumber,
                Origin = metaData.Origin,
                MetaDataJson = metaData.MetaDataJson,
                IntTimeAll = metaData.IntTimeAll,
                AverageAll = metaData.AverageAll,
                ModuleNumberAll = metaData.ModuleNumberAll,
                FlashNumberAll = metaData.FlashNumberAll
            };

            // Scans is set right after SetGroupData because SetGramsFlags and SetLogBlockOffset
            // both read it.
            SetGroupData(out GroupInfo groupInfo, spectra, data);
            groupInfo.Scans = (uint)spectra.Count;
            var flags = SetGramsFlags(groupInfo);
            var elements = new WriteGramsElements(flags);
            // The offset must be known before ConvertHeader builds the header. Its formula must
            // also agree with the bytes WriteData later emits, because the log block is appended
            // right after the data.
            SetLogBlockOffset(ref groupInfo, flags, metaSpectrumFirst);
            var header = elements.ConvertHeader(groupInfo, metaSpectrumFirst);
            elements.WriteGramsHeader(header);
            WriteData(groupInfo, flags, spectra, elements);
            // The log block goes last, after all subheaders and data.
            LogBlock.WriteInLogBlock(spectra, ref elements);
            return elements.ByteList.ToArray();
        }

        /// <summary>
        /// Derives the flag set from GroupInfo. With the values SetGroupData produces, a single
        /// spectrum gets Txvals only when its x array is uneven and otherwise no flag at all.
        /// Several spectra get Tmulti, plus Txvals when uneven. Trandm, Torddr and Txyxys need
        /// Zordered false, Zequi false or Xcommon false, which the multi-spectrum branch of
        /// SetGroupData does not produce.
        /// </summary>
        private static GramsFlags SetGramsFlags(GroupInfo groupInfo)
        {
            var flags = groupInfo.Xused ? GramsFlags.Txvals : 0;
            if (groupInfo.Scans > 1)
            {
                flags |= GramsFlags.Tmulti;
                if (!groupInfo.Zordered)
                {
                    flags |= GramsFlags.Trandm;
                }
                if (groupInfo.Zordered && !groupInfo.Zequi)
                {
                    flags |= GramsFlags.Torddr;
                }
                if (!groupInfo.Xcommon && groupInfo.Xused)
                {
                    flags |= GramsFlags.Txyxys;
                }
            }
            return flags;
        }

        /// <summary>
        /// The offset grows with pixel count and, for several spectra, with scan count. For 1000
        /// pixels, single evenly spaced gives 1000*4+544 = 4544 and single uneven gives 1000*8+544
        /// = 8544. With 3 scans evenly spaced it is (4000+32)*3+512 = 12608, and with a common
        /// uneven x array 12608+4000 = 16608. The pixel count is taken from the first spectrum
        /// only.
        /// </summary>
        private static void SetLogBlockOffset(ref GroupInfo groupInfo, GramsFlags flags, MetaDataSpectrum spectrum)
        {
            switch (ReadGramsElements.GetSpcType(flags))
            {
                case SpcType.SingleFileEvenlyX:
                    groupInfo.LogBlockOffset = (uint)(spectrum.Spectrum.Length * 4 + 544);
                    break;
                case SpcType.SingleFileUnevenlyX:
                    groupInfo.LogBlockOffset = (uint)(spectrum.Spectrum.Length * 8 + 544);
                    break;
                case SpcType.MultiFileEvenlyX:
                    groupInfo.LogBlockOffset = (uint)(spectrum.Spectrum.Length * 4 + 32) * groupInfo.Scans + 512u;
                    break;
                case SpcType.MultiFileUnevenlyCommonXarray:
                    groupInfo.LogBlockOffset = (uint)(spectrum.Spectrum.Length * 4 + 32) * groupInfo.Scans + 512u + (uint)(spectrum.Spectrum.Length * 4);
                    break;
                // Any other type derived from the flags is rejected.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Appends subheaders and float data in the layout the SpcType requires. An x array, when
        /// used, is written once before the first subheader, and each spectrum then gets its
        /// subheader followed by its y values. Only the first row of each spectrum's Data is
        /// written.
        /// </summary>
        private static void WriteData(GroupInfo groupInfo, GramsFlags flags, MetaDataSpectrumCollection spectra, WriteGramsElements elements)
        {
            var subHeaderList = WriteGramsElements.SetSubHeader(spectra);
            int counter = 0; //counter of current scan
            var dataArray = spectra[0].Spectrum.Data.First();
            switch (ReadGramsElements.GetSpcType(flags))
            {
                case SpcType.SingleFileEvenlyX:
                    // In the single evenly spaced case there is one subheader followed by the y
                    // values, and no x values are stored.
                    elements.WriteSubHeader(subHeaderList, counter);
                    elements.SetArrayToByteList(DoubleArrayToFloat(dataArray));
                    break;
                case SpcType.SingleFileUnevenlyX:
                    dataArray = (double[])spectra[0].Spectrum.WavelengthArray; //special array in Grams, if x-Array is uneven
                    elements.SetArrayToByteList(DoubleArrayToFloat(dataArray));
                    elements.WriteSubHeader(subHeaderList, counter);
                    dataArray = spectra[0].Spectrum.Data.First();
                    elements.SetArrayToByteList(DoubleArrayToFloat(dataArray));
                    break;
                case SpcType.MultiFileEvenlyX:
                    foreach (var spectrum in spectra)
                    {
                        elements.WriteSubHeader(subHeaderList, counter);
                        dataArray = spectrum.Spectrum.Data.First();
                        elements.SetArrayToByteList(DoubleArrayToFloat(dataArray));
                        counter++;
                    }

                    break;
                case SpcType.MultiFileUnevenlyCommonXarray:
                    foreach (var spectrum in spectra)
                    {
                        if (counter == 0) //First is array one time
                        {
                            dataArray = (double[])spectra[counter].Spectrum.WavelengthArray;
                            elements.SetArrayToByteList(DoubleArrayToFloat(dataArray));
                        }
                        // counter indexes subHeaderList by the spectrum's position in spectra.
                        elements.WriteSubHeader(subHeaderList, counter);
                        dataArray = spectrum.Spectrum.Data.First();
                        elements.SetArrayToByteList(DoubleArrayToFloat(dataArray));
                        counter++;
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Narrows each value to float, so precision drops to about seven significant digits and
        /// magnitudes beyond the float range become infinity.
        /// </summary>
        private static float[] DoubleArrayToFloat(double[] array)
        {
            var newArray = new float[array.Length];
            for (var i = 0; i < array.Length; i++)
            {
                newArray[i] = (float)array[i];
            }
            return newArray;
        }

        /// <summary>
        /// Compares two double arrays by their raw bytes, eight at a time. Because the test is
        /// bitwise, 0.0 and -0.0 count as different, and two NaNs with the same bit pattern count
        /// as equal.
        /// </summary>
        private static unsafe bool UnsafeCompare(double[] a1, double[] a2)
        {

            // The same reference, including both being null, counts as equal without scanning.
            if (a1 == a2)
            {
                return true;
            }

            if (a1 == null || a2 == null || a1.Length != a2.Length)
            {
                return false;
            }

            // fixed pins both arrays so the garbage collector cannot move them while the raw
            // pointers walk through them.
            fixed (double* p1 = a1, p2 = a2)
            {
                var x1 = (byte*)p1;
                var x2 = (byte*)p2;
                var l = a1.Length * 8;
                for (var i = 0; i < l / 8; i++, x1 += 8, x2 += 8)
                {
                    if (*(long*)x1 != *(long*)x2)
                    {
                        return false;
                    }
                }
                if ((l & 4) != 0)
                {
                    if (*(int*)x1 != *(int*)x2)
                    {
                        return false;
                    }
                    x1 += 4;
                    x2 += 4;
                }
                if ((l & 2) != 0)
                {
                    if (*(short*)x1 != *(short*)x2)
                    {
                        return false;
                    }
                    x1 += 2;
                    x2 += 2;
                }
                if ((l & 1) != 0)
                {
                    return *x1 == *x2;
                }
                return true;
            }
        }

        /// <summary>
        /// Fills GroupInfo from the first spectrum's MetaDataBase and sets the x and z aspect flags
        /// that SetGramsFlags turns into the file type.
        /// </summary>
        private static void SetGroupData(out GroupInfo groupInfo, MetaDataSpectrumCollection spectra, LogBlockData data)
        {
            var metaSpectrumFirst = spectra.First();
            groupInfo = new GroupInfo
            {
                File = metaSpectrumFirst.MetaDataBase.Path,
                DTime = metaSpectrumFirst.MetaDataBase.TimeStamp,
                AspectUnitX = metaSpectrumFirst.MetaDataBase.XType,
                Normalization = metaSpectrumFirst.MetaDataBase.Normalization,
                AspectUnitZ = metaSpectrumFirst.MetaDataBase.ZType,
                Comment = metaSpectrumFirst.MetaDataBase.InfoShort,
            };

            if (spectra.Count > 1) // multiple spectra with maybe different x-Arrays
            {
                var firstWavelengths = metaSpectrumFirst.Spectrum.WavelengthArray.Data[0];
                // Each spectrum's first wavelength row is compared bitwise with the first
                // spectrum's using UnsafeCompare, and any difference aborts the write.
                if (spectra.Select(x => x.Spectrum.WavelengthArray.Data[0]).Any(array => !UnsafeCompare(array, firstWavelengths)))
                {
                    throw new NotImplementedException("different x values are not supported until now");
                }
                //set z aspect values
                groupInfo.Zused = true;
                groupInfo.Zequi = true;
                groupInfo.Zordered = true;
                //set x aspect values
                if (ReadGramsElements.IsArrayEquidistant(firstWavelengths)) //same X-Values for all Spectra
                {
                    // Evenly spaced x values are not stored, so Xused is false. Uneven values are
                    // stored once as a common array.
                    groupInfo.Xused = false;
                    groupInfo.Xcommon = true;
                    groupInfo.Xequi = true;
                }
                else
                {
                    groupInfo.Xused = true;
                    groupInfo.Xcommon = true;
                    groupInfo.Xequi = false;
                }
            }
            else //just one spectrum
            {
                //Z-Values
                groupInfo.Zused = false;
                groupInfo.Zequi = false;//not set yet
                groupInfo.Zordered = false;//not set yet
                                           //X-Values
                if (ReadGramsElements.IsArrayEquidistant((double[])metaSpectrumFirst.Spectrum.WavelengthArray))
                {
                    // For a single spectrum, the same equidistance test decides whether its x
                    // array is written. Xcommon stays false because there is no group to share it.
                    groupInfo.Xused = false;
                    groupInfo.Xcommon = false;
                    groupInfo.Xequi = true;
                }
                else
                {
                    groupInfo.Xused = true;
                    groupInfo.Xcommon = false;
                    groupInfo.Xequi = false;
                }
            }
        }
    }
}
