using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CALREFEN.IO.Aspect
{
    /// <summary>
    /// Implementation of the ISpectraFile interface for .asp/.dat file format.
    /// This file format supports multiple cycles/spectra per single file.
    /// </summary>
    public class AspectFilePersistence : ISpectralFilePersistence
    {
        #region public members

        /// <summary>
        /// Access MetaData of the dat file
        /// </summary>
        public SpectralMetaDataBase MetaDataBase => _metaData;

        /// <summary>
        /// Access Shared wavelength array of all spectra in the dat file
        /// </summary>
        public SpectralArgument WavelengthArray => _wavelengthArray;

        /// <summary>
        /// Access cycle array of all spectra in the dat file
        /// </summary>
        public SpectralArgument CycleArray => _cycleArray;

        /// <summary>
        /// List of spectral lines of all spectra in the dat file
        /// </summary>
        public List<SpectralArgument> Data
        {
            get => _spectralLines;
            private set => _spectralLines = value;
        }

        /// <summary>
        /// List of spectra inside the dat file.
        /// </summary>
        public IEnumerable<Spectrum> Spectra
        {
            get { return MetaSpectra?.Select(x => x.Spectrum).ToList(); }
        }

        /// <summary>
        /// List of spectra with meta data inside the dat file.
        /// </summary>
        public MetaDataSpectrumCollection MetaSpectra { get; private set; }

        /// <summary>
        /// Filename of the dat file. Is part of the aspect filename meta data. Setter
        /// only overrides the Path part of this information.
        /// </summary>
        public string Filename
        {
            get { return _metaData.Path; }
            set { _metaData.Path = value; }
        }

        /// <summary>
        /// If set to true, the extended information and checking will not be performed
        /// reading data
        /// </summary>
        public bool CheapExtendedInfoInitialization { get; set; }

        /// <summary>
        /// Allows to override the wavelength array that is read from the file with a user defined
        /// array which is globally used for all spectra inside the file.
        /// </summary>
        public double[] WavelengthArrayOverride { get; set; }

        #endregion public members

        #region private members

        #region local storage

        // Aspect meta data storage
        private readonly AspectMetaData _metaData = new AspectMetaData();

        // Spectral data storage
        private List<SpectralArgument> _spectralLines = new List<SpectralArgument>();

        // Wavelength data storage
        private SpectralArgument _wavelengthArray = new SpectralArgument();

        // Cycle Array storage
        private SpectralArgument _cycleArray = new SpectralArgument();

        #endregion local storage

        private void ReadAllData(Stream stream = null)
        {
            // Reading from a stream needs no path. Without a stream, a path must be set and the
            // file must exist.
            if (stream == null && string.IsNullOrEmpty(_metaData.Path))
                throw new ArgumentException("Unable to read Aspect file. No filename set yet.");
            if (stream == null && !File.Exists(_metaData.Path))
                throw new FileNotFoundException(_metaData.Path + " does not exist.");

            // Empty any previous spectra
            Data.Clear();

            // Handle spectral data
            var p = stream != null ? new AspectParser(stream, _metaData, null) : new AspectParser(_metaData.Path, _metaData, null);
            p.Parse();

            // A file with zero scans, or with scans of zero length, is treated as a format error
            // rather than as an empty result.
            if (p.ScanCount == 0 || p.ScanLength == 0)
                throw new FormatException($"{_metaData.Path} does not contain any spectra");

            // Data is replaced after the parse. GetAspCycle, called from AspectRead, adds one line
            // per cycle to this new list.
            Data = new List<SpectralArgument>();

            // The wavelength array is only read from the file when no override is set. An override
            // wins for every spectrum in the file.
            p.AspectRead(WavelengthArrayOverride == null, out var wlArray, true, GetAspCycle, true,
                out var cycleArray);
            // Capacity is set after AspectRead has already filled the list. Setting it below the
            // current count would throw.
            Data.Capacity = p.ScanCount;

            // Store wavelength array for all spectra
            _wavelengthArray = new SpectralArgument(WavelengthArrayOverride ?? wlArray);
            _cycleArray = new SpectralArgument(cycleArray);
        }

        // Asp cycle callback
        private void GetAspCycle(int index, double[] values)
        {
            Data.Add(new SpectralArgument(values));
        }

        // Write .dat file
        private void Write(AspectMetaData spectralMetaDataBase, double[] valuesX, double[][] valuesY, double[] valuesZ)
        {
            var p = new AspectParser(_metaData.Path, spectralMetaDataBase, null);
            p.AspectWrite(valuesX, valuesY, valuesZ, System.Text.Encoding.UTF8);
        }

        #endregion private members

        #region Interfaces

        #region ISpectralFile

        /// <inheritdoc />
        public SpectralFileType FileType => SpectralFileType.Aspect;

        /// <inheritdoc />
        public void Read()
        {
            Read(null);
        }

        /// <summary>
        /// Reads aspect data from a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <exception cref="FileNotFoundException">if the file that has been provided can not be found</exception>
        public void Read(Stream stream)
        {
            ReadAllData(stream);

            // Validity flags come from the file-wide meta data, so every spectrum shares this one
            // ExtendedInfo instance.
            var info = new SpectrumInformation();
            info.ImportFlagsFromValidityInfo(MetaDataBase.ValidityInfoShort, MetaDataBase.ValidityInfoLong);
            MetaSpectra = new MetaDataSpectrumCollection(_spectralLines.Count);
            for (var i = 0; i < _spectralLines.Count; i++)
            {
                // Each spectrum gets the same wavelength array, and the line at the same index as
                // its cycle value.
                var s = new Spectrum(_spectralLines[i], _wavelengthArray.Data)
                {
                    Type = MetaDataBase.Normalization,
                    ExtendedInfo = info
                };

                AspectMetaData meta;
                // clone base and fill data for one spectrum
                meta = new AspectMetaData(MetaDataBase.Clone()) { ZData = new[] { CycleArray[i] } };

                // The cycle value comes from CycleArray at the same index, so the cycle array must
                // have at least as many entries as there are spectral lines.
                MetaSpectra.Add(new MetaDataSpectrum(s, meta, CycleArray[i], CheapExtendedInfoInitialization));
            }
        }

        /// <inheritdoc />
        public void Write(MetaDataSpectrum spectrum, bool overwrite = false)
        {
            var col = new MetaDataSpectrumCollection { spectrum };
            Write(col, overwrite);
        }

        /// <inheritdoc />
        public void Write(MetaDataSpectrumCollection spectra, bool overwrite = false)
        {
            var numSpectra = spectra.Count;
            // An empty collection writes nothing. An existing file is left as it is, even when
            // overwrite is set.
            if (numSpectra <= 0)
                return;

            if (CalrefenFile.Exists(_metaData.Path) && overwrite)
                CalrefenFile.Delete(_metaData.Path);

            var s0 = spectra[0];
            // The x values are taken from the first spectrum only. All spectra are written against
            // that one wavelength row.
            var valuesX = s0.Spectrum.WavelengthArray.Data[0];
            double[][] valuesY;
            double[] valuesZ;
            var hasOutOfBoundValues = false;

            AspectMetaData meta;

            // A single entry may hold several rows. Each row becomes its own scan, and the z
            // values are taken directly from that entry's meta data, which may be null.
            if (numSpectra == 1)
            {
                numSpectra = spectra[0].Spectrum.Data.Length;
                valuesY = new double[numSpectra][];
                valuesZ = (s0.MetaDataBase as AspectMetaData)?.ZData;
                for (var i = 0; i < numSpectra; i++)
                    valuesY[i] = spectra[0].Spectrum.Data[i];
            }
            else
            {
                valuesY = new double[numSpectra][];
                valuesZ = new double[numSpectra];
                for (var i = 0; i < numSpectra; ++i)
                {
                    // Only the first row of each entry is used when there are several entries.
                    valuesY[i] = spectra[i].Spectrum.Data[0];

                    if (hasOutOfBoundValues)
                        continue;

                    // If any entry lacks z data, all z values are dropped. Example: three spectra
                    // where the second has no ZData means nothing is written for z.
                    var zValue = (spectra[i].MetaDataBase as AspectMetaData)?.ZData;
                    if (zValue == null)
                    {
                        hasOutOfBoundValues = true;
                        continue;
                    }

                    valuesZ[i] = zValue.FirstOrDefault();
                }
            }

            // adapt validity info
            meta = spectra[0].MetaDataBase as AspectMetaData ?? new AspectMetaData(spectra[0].MetaDataBase);
            spectra.UpdateValidityInfo(meta);

            Write(meta, valuesX, valuesY, hasOutOfBoundValues ? null : valuesZ);
        }

        #endregion ISpectralFile

        #region IDisposable

        /// <summary>
        /// There are currently no resources requiring disposal (when the stream interface is used, the stream itself must be disposed manually)
        /// </summary>
        public void Dispose()
        { }

        #endregion IDisposable

        #endregion Interfaces
    }
}
