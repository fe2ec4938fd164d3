/*
 * Extension methods that read spectra out of the byte payload of a NamedByteData and hash a
 * NamedByteDataCollection. Both ReadSpectrumFromAspectFile overloads wrap the bytes in a
 * MemoryStream and hand it to LoadFromAspectStream, returning null when there is no data.
 * ExtractReference parses the payload with AspectParser, picks one of six stored reference buffers
 * by the enum's value and attaches that slot's metadata as a ModuleInformation. GenerateHash
 * returns a Base64 SHA-512 over all names and data.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.IO.Extensions
{
  public static class NamedByteDataExtensions
  {
    public static Spectrum ReadSpectrumFromAspectFile(this NamedByteData m)
    {
      if (!NamedByteData.HasData(m))
        return null;

      AspectMetaData dat;
      return new MemoryStream(m.Data).LoadFromAspectStream(out dat);
    }

    public static Spectrum ReadSpectrumFromAspectFile(this NamedByteData m, out AspectMetaData spectralMetaDataBase)
    {
      spectralMetaDataBase = null;

      if (!NamedByteData.HasData(m))
        return null;

      return new MemoryStream(m.Data).LoadFromAspectStream(out spectralMetaDataBase);
    }

    public static Spectrum ExtractReference(this NamedByteData m, ReferenceBufferIndex type, SpectralMeasurementChannelType channelType = SpectralMeasurementChannelType.Unspecified)
    {
      if (!NamedByteData.HasData(m))
        return null;

      // The payload must hold exactly six decompressed buffers and six integration times; any
      // other count returns null.
      const int count = 6;
      // The enum value is the array index, so it selects the same slot in every per-reference
      // array below.
      var index = (int)type;

      var metaInfo = new AspectMetaData();

      var aspectFile = new AspectParser(new MemoryStream(m.Data), metaInfo, null);
      aspectFile.Parse();

      double[] pixelsD;

      aspectFile.AspectRead(true, out pixelsD, true, out var decompressedData, false, out _, -1);

      if (decompressedData.Length != count)
        return null;

      var refPixD = decompressedData[index];
      // An all-zero buffer counts as an empty slot and returns null.
      if (refPixD.All(x => x == 0))
        return null;

      SpectrumSourceCompensation.GetAdditionalReferenceInfos(metaInfo.InfoLong, out var icTimes, out var averages, out var timestamps, out var sourceTypes, out var temperatures, out var unsafes, out var invalids, out var checkWavelengthCurrents, out var flashNumbers, out _, out _);

      if (icTimes.Length != count)
        return null;

      // Unspecified on either side acts as a wildcard, so only two defined and different types
      // reject the reference.
      if (channelType != SpectralMeasurementChannelType.Unspecified && sourceTypes != SpectralMeasurementChannelType.Unspecified && channelType != sourceTypes)
        return null;

      var referenceInfo = new Spectrum(refPixD, pixelsD)
      {
        Type = metaInfo.Normalization,
        ExtendedInfo =
        {
          SourceType = sourceTypes,
          TimeStamp = timestamps[index],
          IsUnsafe = unsafes[index],
          IsInvalid = invalids[index]
        }
      };
      var moduleInformation = new ModuleInformation(null, null, default(SpectralRange), sourceTypes)
      {
        IntegTimeMs = icTimes[index],
        FlashNumber = flashNumbers[index],
        Average = averages[index],
        TemperatureInC = temperatures[index],
        TimeStamp = timestamps[index],
        IsUnsafe = unsafes[index],
        IsInvalid = invalids[index],
        SerialNumber = metaInfo.InfoShort,
        CheckWavelengthCurrent = checkWavelengthCurrents == null ? (double?)null : checkWavelengthCurrents[index]
      };
      referenceInfo.ExtendedInfo.ListMetaInfoModule.Add(moduleInformation);
      var sMetaBase = SpectrumInformationExtensions.FromJson(metaInfo.MetaDataJson);
      // When FromJson yields null, DeviceSerial is set to null.
      referenceInfo.ExtendedInfo.DeviceSerial = sMetaBase?.DeviceSerial;
      return referenceInfo;
    }

    public static string GenerateHash(this NamedByteDataCollection modelFile)
    {
      using (MemoryStream memStream = new MemoryStream())
      {
        // Each item's UTF-8 name is written before its data with no separator, so the hash depends
        // on item order.
        modelFile.ForEach(x=>
          {
            var nameBytes = Encoding.UTF8.GetBytes(x.Name);
            memStream.Write(nameBytes, 0, nameBytes.Length);
            memStream.Write(x.Data, 0, x.Data.Length);
          });
        // Rewinding is required: ComputeHash reads from the current position and would otherwise
        // hash nothing.
        memStream.Seek(0, SeekOrigin.Begin);
        using (SHA512 sha = SHA512.Create())
        {
          var algoHash = sha.ComputeHash(memStream);
          return Convert.ToBase64String(algoHash);
        }
      }
    }
  }
}
