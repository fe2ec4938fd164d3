/*
 * Extension methods that choose a file persistence from a path or name through ToSpectralFileType
 * and GetFilePersistence, run one read or write on it and dispose it. Reads return MetaSpectra or
 * Spectra from the persistence, and the single-spectrum write wraps its argument in a collection.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.IO.Aspect;

namespace CALREFEN.IO.Extensions
{
  public static class SpectralFileReadWriteExtensions
  {
    public static MetaDataSpectrumCollection ReadFileAsMetaData(this string path)
    {
      using (var p = path.ToSpectralFileType().GetFilePersistence())
      {
        p.Filename = path;
        p.Read();

        return p.MetaSpectra;
      }
    }

    public static MetaDataSpectrumCollection ReadNbdAsMetaData(this NamedByteData nbd)
    {
      using (var p = nbd.Name.ToSpectralFileType().GetFilePersistence())
      {
        // Aspect persistences read straight from the payload stream; every other type needs a file
        // path, so the bytes go to a temporary file first.
        if (p is AspectFilePersistence)
        {
          using (var stream = nbd.GetStream())
          {
            var aspPers = (AspectFilePersistence) p;

            aspPers.Read(stream);

            return aspPers.MetaSpectra;
          }
        }
        
        var tempPathWithFile = nbd.SaveToTempDir();
        try
        {
          p.Filename = tempPathWithFile;
          p.Read();
          return p.MetaSpectra;
        }
        finally
        {
          // Runs even when Read throws, so the temporary file does not outlive the call.
          CalrefenFile.Delete(tempPathWithFile);
        }
      }
    }


    public static IEnumerable<Spectrum> LoadSpectraFromFile(this string filePath)
    {
      using (var p = filePath.ToSpectralFileType().GetFilePersistence())
      {
        p.Filename = filePath;
        p.Read();

        return p.Spectra;
      }
    }

    public static Spectrum LoadFirstSpectrumFromFile(this string filePath)
    {
      using (var p = filePath.ToSpectralFileType().GetFilePersistence())
      {
        p.Filename = filePath;
        p.Read();

        // Null when the file holds no spectra.
        return p.Spectra.FirstOrDefault();
      }
    }

    public static void WriteSpectrumFile(this string path, MetaDataSpectrum spectrum)
    {
      WriteSpectrumFile(path, new MetaDataSpectrumCollection{spectrum});
    }

    public static void WriteSpectrumFile(this string path, MetaDataSpectrumCollection spectra)
    {
      using (var p = path.ToSpectralFileType().GetFilePersistence())
      {
        p.Filename = path;
        p.Write(spectra, false);
      }
    }
  }
}
