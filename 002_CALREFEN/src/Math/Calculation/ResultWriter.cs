/*
 * Writes a single spectrum result or an array of spectra to an Aspect, CSV, GRAMS or serial Aspect
 * file. ExportSpectrum and ExportSpectrumArray dispatch on the file type to one Save method per
 * format. Their overloads that take a wavelength range first resample each spectrum by cubic
 * interpolation, store the resampled data back into the passed result, and then dispatch. Each
 * Save method builds metadata with PrepareMetaDataSpectrum or PrepareMetaDataSpectrumCollection
 * and hands it to a format-specific persistence object, which is disposed after writing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Utility;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using CALREFEN.IO.Csv;
using CALREFEN.IO.Grams;
using CALREFEN.Math.Interpolation;
using ToleranceLevel = CALREFEN.Common.Constants.ToleranceLevel;
using FilePersistence = CALREFEN.IO.ISpectralFilePersistence;
namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// Führt die Speicherung von Spektren (im gewünschtem Format) aus.
	/// </summary>
	public static class ResultWriter
	{
		#region Public methods

		/// <summary>
		/// Erzeugt ein .aspect/.csv/.grams File aus dem Input.
		/// </summary>
		/// <param name="result">Das zu speichernde Spektrum.</param>
		/// <param name="fileName">Der gewünschte Dateiname (clientseitig muss dieser ermittelt werden).</param>
		/// <param name="format">Die Exportformat-Liste.</param>
		public static void ExportSpectrum (ISpectrumResult result, String fileName, SpectralFileType format, ResultValidityPersistenceMode validityPersistence = ResultValidityPersistenceMode.SaveResultAsReceived, Boolean useLocalTime = false)
		{
			// Any SpectralFileType value without a case here, including values added to the enum
			// later, ends in the ArgumentException below.
			switch (format)
			{
				case SpectralFileType.Aspect:
					SaveAspect(result, fileName, validityPersistence, useLocalTime: useLocalTime);
					break;

				case SpectralFileType.CSV:
					SaveCSV(result, fileName, validityPersistence, useLocalTime);
					break;

				case SpectralFileType.GRAMS:
					SaveGrams(result, fileName, validityPersistence, useLocalTime);
					break;

				case SpectralFileType.SerialAspect:
					// The serial Aspect format is handled by SaveBlob, which writes through
					// SerialAspectFilePersistence.
					SaveBlob(result, fileName, validityPersistence, useLocalTime: useLocalTime);
					break;

				default:
					throw new ArgumentException("SpectralFileType is not supported!");
			}
		}

		/// <summary>
		/// Erzeugt ein .aspect/.csv/.grams File aus dem Input.
		/// </summary>
		/// <param name="result">Das zu speichernde Spektrum.</param>
		/// <param name="fileName">Der gewünschte Dateiname (clientseitig muss dieser ermittelt werden).</param>
		/// <param name="format">Der Typ des Exportformats aus der Exportformat-Liste.</param>
		/// <param name="interpolationStart">Beginn des gewünschten Wellenlängenbereichs.</param>
		/// <param name="interpolationEnd">Ende des gewünschten Wellenlängenbereichs.</param>
		/// <param name="interpolationStep">Wellenlängenauflösung des gewünschten Wellenlängenbereichs.</param>
		public static void ExportSpectrum (ISpectrumResult result, String fileName, SpectralFileType format, ResultValidityPersistenceMode validityPersistence, Double interpolationStart, Double interpolationEnd, Double interpolationStep)
		{
			// Verarbeiten
			PrepareSpectrumAlgorithm interpolator =
				   new PrepareSpectrumAlgorithm(result.Value, interpolationStart, interpolationEnd, interpolationStep, InterpolationType.Cubic);
			// Calculate must run before OutputSpectrum and OutputWavelengthArray are read, since
			// those outputs are produced by this call.
			interpolator.Calculate();

			// The new spectrum takes the source's Type and a clone of its ExtendedInfo. This keeps
			// the normalization and module information when the values and wavelengths are
			// replaced.
			Spectrum outSpectrum = new Spectrum(interpolator.OutputSpectrum, interpolator.OutputWavelengthArray)
			{
				Type = result.Value.Type,
				ExtendedInfo = result.Value.ExtendedInfo?.Clone()
			};
			// This overwrites Value on the caller's result object. After the export returns, the
			// caller's result holds the interpolated spectrum, not the original.
			result.SetPropertyValue(nameof(ISpectrumResult.Value), outSpectrum);

			// Timestamps from this overload are always written in UTC, because useLocalTime is
			// fixed to false.
			ExportSpectrum(result, fileName, format, validityPersistence, useLocalTime: false);
		}

		/// <summary>
		/// Erzeugt ein .aspect/.csv/.grams File aus den Inputs.
		/// </summary>
		/// <param name="result">Die zu speichernden Spektren.</param>
		/// <param name="fileName">Der gewünschte Dateiname (clientseitig muss dieser ermittelt werden).</param>
		/// <param name="format">Der Typ des Exportformats aus der Exportformat-Liste.</param>
		public static void ExportSpectrumArray (ISpectrumArrayResult result, String fileName, SpectralFileType format, ResultValidityPersistenceMode validityPersistence)
		{
			switch (format)
			{
				case SpectralFileType.Aspect:
					SaveAspect(result, fileName, validityPersistence);
					break;

				case SpectralFileType.CSV:
					SaveCSV(result, fileName, validityPersistence);
					break;

				case SpectralFileType.GRAMS:
					SaveGrams(result, fileName, validityPersistence);
					break;

				case SpectralFileType.SerialAspect:
					SaveBlob(result, fileName, validityPersistence);
					break;

				default:
					throw new ArgumentException("SpectralFileType is not supported!");
			}
		}

		/// <summary>
		/// Erzeugt ein .aspect/.csv/.grams File aus den Inputs.
		/// </summary>
		/// <param name="result">Die zu speichernden Spektren.</param>
		/// <param name="fileName">Der gewünschte Dateiname (clientseitig muss dieser ermittelt werden).</param>
		/// <param name="format">Der Typ des Exportformats aus der Exportformat-Liste.</param>
		/// <param name="interpolationStart">Beginn des gewünschten Wellenlängenbereichs.</param>
		/// <param name="interpolationEnd">Ende des gewünschten Wellenlängenbereichs.</param>
		/// <param name="interpolationStep">Wellenlängenauflösung des gewünschten Wellenlängenbereichs.</param>
		public static void ExportSpectrumArray(ISpectrumArrayResult result, String fileName, SpectralFileType format, ResultValidityPersistenceMode validityPersistence, Double interpolationStart, Double interpolationEnd, Double interpolationStep)
		{
			// Verarbeiten
			SpectrumCollection outSpectrumCollection = new SpectrumCollection();
			// Each spectrum is interpolated on its own onto the same start, end and step. As a
			// result, all spectra in the output share one wavelength grid.
			foreach (var spectrum in result.Value)
			{
				PrepareSpectrumAlgorithm interpolator = new PrepareSpectrumAlgorithm(spectrum, interpolationStart, interpolationEnd, interpolationStep, InterpolationType.Cubic);
				interpolator.Calculate();

				outSpectrumCollection.Add(new Spectrum(interpolator.OutputSpectrum, interpolator.OutputWavelengthArray)
				{
					Type = spectrum.Type,
					ExtendedInfo = spectrum.ExtendedInfo?.Clone()
				});
			}

			// As in the single-spectrum overload, this replaces the caller's Value with the
			// interpolated collection before export.
			result.SetPropertyValue(nameof(ISpectrumArrayResult.Value), outSpectrumCollection);

			ExportSpectrumArray(result, fileName, format, validityPersistence);
		}

		/// <summary>
		/// SaveAspect
		/// </summary>
		public static void SaveAspect (ISpectrumResult result, String filename, ResultValidityPersistenceMode validityPersistence, Boolean overwrite = true, Boolean useLocalTime = false)
		{
			// Metadata is built before the file is opened. An exception while preparing it
			// therefore leaves the target file untouched.
			MetaDataSpectrum metaDataSpectrum = PrepareMetaDataSpectrum(result, validityPersistence, useLocalTime);

			// The using block disposes the persistence object even if Write throws.
			using (FilePersistence filePersistence = new AspectFilePersistence() { Filename = filename })
			{
				filePersistence.Write(metaDataSpectrum, overwrite);
			}
		}

		/// <summary>
		/// Erzeugt ein .csv File aus dem Input.
		/// </summary>
		/// <param name="result">Das Spektrum.</param>
		/// <param name="filename">Der gewünschte Dateiname.</param>
		private static void SaveCSV (ISpectrumResult result, String filename, ResultValidityPersistenceMode validityPersistence, Boolean useLocalTime)
		{
            MetaDataSpectrum metaDataSpectrum = PrepareMetaDataSpectrum(result, validityPersistence, useLocalTime);

			using (FilePersistence filePersistence = new CsvSpectralFilePersistence() { Filename = filename })
			{
				// CSV and GRAMS single-spectrum exports always overwrite. Only SaveAspect and
				// SaveBlob expose the overwrite choice.
				filePersistence.Write(metaDataSpectrum, true);
			}
		}

		/// <summary>
		/// Erzeugt ein .grams File aus dem Input.
		/// </summary>
		/// <param name="result">Das Spektrum.</param>
		/// <param name="filename">Der gewünschte Dateiname.</param>
		private static void SaveGrams (ISpectrumResult result, String filename, ResultValidityPersistenceMode validityPersistence, Boolean useLocalTime = false)
		{
            MetaDataSpectrum metaDataSpectrum = PrepareMetaDataSpectrum(result, validityPersistence, useLocalTime);

			using (FilePersistence filePersistence = new GramsFilePersistor() { Filename = filename })
			{
				filePersistence.Write(metaDataSpectrum, true);
			}
		}

		/// <summary>
		/// SaveBlob
		/// </summary>
		public static void SaveBlob (ISpectrumResult result, String filename, ResultValidityPersistenceMode validityPersistence, Boolean overwrite = true, Boolean useLocalTime = false)
		{
			MetaDataSpectrum metaDataSpectrum = PrepareMetaDataSpectrum(result, validityPersistence, useLocalTime);

			using (FilePersistence filePersistence = new SerialAspectFilePersistence() { Filename = filename })
			{
				filePersistence.Write(metaDataSpectrum, overwrite);
			}
		}

		/// <summary>
		/// Erzeugt ein .aspect File aus den Inputs.
		/// </summary>
		/// <param name="result">Die Spektren.</param>
		/// <param name="filename">Der gewünschte Dateiname.</param>
		private static void SaveAspect (ISpectrumArrayResult result, String filename, ResultValidityPersistenceMode validityPersistence)
		{
			// The array variants always pass overwrite = true and take their timestamps from
			// PrepareMetaDataSpectrumCollection, which uses local time.
			MetaDataSpectrumCollection metaDataSpectrumCollection = PrepareMetaDataSpectrumCollection(result, validityPersistence);

			using (FilePersistence filePersistence = new AspectFilePersistence() { Filename = filename })
			{
				filePersistence.Write(metaDataSpectrumCollection, true);
			}
		}

		/// <summary>
		/// Erzeugt ein .csv File aus den Inputs.
		/// </summary>
		/// <param name="result">Die Spektren.</param>
		/// <param name="filename">Der gewünschte Dateiname.</param>
		private static void SaveCSV (ISpectrumArrayResult result, String filename, ResultValidityPersistenceMode validityPersistence)
		{
			MetaDataSpectrumCollection metaDataSpectrumCollection = PrepareMetaDataSpectrumCollection(result, validityPersistence);

			using (FilePersistence filePersistence = new CsvSpectralFilePersistence() { Filename = filename })
			{
				filePersistence.Write(metaDataSpectrumCollection, true);
			}
		}

		/// <summary>
		/// Erzeugt ein .grams File aus den Inputs.
		/// </summary>
		/// <param name="result">Die Spektren.</param>
		/// <param name="filename">Der gewünschte Dateiname.</param>
		private static void SaveGrams (ISpectrumArrayResult result, String filename, ResultValidityPersistenceMode validityPersistence)
		{
			MetaDataSpectrumCollection metaDataSpectrumCollection = PrepareMetaDataSpectrumCollection(result, validityPersistence);

			using (FilePersistence filePersistence = new GramsFilePersistor() { Filename = filename })
			{
				filePersistence.Write(metaDataSpectrumCollection, true);
			}
		}

		/// <summary>
		/// Erzeugt ein .aspect File aus den Inputs (im binären Format).
		/// </summary>
		/// <param name="result">Die Spektren.</param>
		/// <param name="filename">Der gewünschte Dateiname.</param>
		private static void SaveBlob (ISpectrumArrayResult result, String filename, ResultValidityPersistenceMode validityPersistence)
		{
			MetaDataSpectrumCollection metaDataSpectrumCollection = PrepareMetaDataSpectrumCollection(result, validityPersistence);

			using (FilePersistence filePersistence = new SerialAspectFilePersistence() { Filename = filename })
			{
				filePersistence.Write(metaDataSpectrumCollection, true);
			}
		}

		public static MetaDataSpectrum PrepareMetaDataSpectrum(ISpectrumResult result, ResultValidityPersistenceMode validityPersistence, Boolean useLocalTime = false)
		{
            MetaDataSpectrum metaDataSpectrum = new MetaDataSpectrum { Spectrum = result.Value };
			// The metadata object is the one owned by the new MetaDataSpectrum, so every
			// assignment below ends up in what the persistence layer writes.
			SpectralMetaDataBase metaData = metaDataSpectrum.MetaDataBase;

			// useLocalTime only chooses the conversion of the result timestamp. The default false
			// stores UTC.
			metaData.TimeStamp = useLocalTime ? result.TimeStamp.ToLocalTime() : result.TimeStamp.ToUniversalTime();
			metaData.XType = "nm";
			metaData.Normalization = result.Value.Type;
			// The Y unit label is derived from the normalization type, so it must be read after
			// Normalization is assigned.
			metaData.YType = metaData.Normalization.GetUnitLabel();
			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(typeof(ResultWriter).Assembly.Location);
			metaData.InfoShort = $"CALREFEN {fvi.FileMajorPart}.{fvi.FileMinorPart}.{fvi.FileBuildPart} Build {fvi.FilePrivatePart}";
            metaData.Origin = metaData.InfoShort;

			SpectrumInformation information = result.Value.ExtendedInfo;
			if (information != null)
			{
				if (information.ListMetaInfoModule != null)
				{
					// Per-module values are joined with "/" in module order. Integration times of
					// 12.5 and 3 ms give "12.50/3.00", with a dot as the decimal separator
					// regardless of the machine culture.
					metaData.IntTimeAll = String.Join("/", information.ListMetaInfoModule.Select(x => x.IntegTimeMs.ToString("F2", CultureInfo.InvariantCulture)));
					metaData.AverageAll = String.Join("/", information.ListMetaInfoModule.Select(x => x.Average.ToString()));
                    metaData.ModuleNumberAll = String.Join("/", information.ListMetaInfoModule.Select(x => x.SerialNumber));

					// Flash numbers are written only if at least one module has a nonzero value;
					// if all are zero the field is empty. For example, modules with 0 and 7 give
					// "0/7", while 0 and 0 give "".
					Boolean bHasFlashNumber = information.ListMetaInfoModule.Any(x => x.FlashNumber != 0);
					if (bHasFlashNumber)
					{
						metaData.FlashNumberAll = String.Join("/", information.ListMetaInfoModule.Select(x => x.FlashNumber.ToString()));
					}
					else
					{
						metaData.FlashNumberAll = "";
					}
				}

				// This sets flags on the spectrum's own ExtendedInfo object, so the change is
				// visible to anyone holding that spectrum. A flag that is already set is never
				// cleared here.
				if (result.Error == ToleranceLevel.Incorrect || result.Error == ToleranceLevel.Invalid)
				{
					information.IsInvalid = true;
				}

				if (result.Error == ToleranceLevel.NotSafe)
				{
					information.IsUnsafe = true;
				}

				metaData.SerialNumber = information.DeviceSerial;
				// The validity texts are built after the flags above are updated, so an Incorrect,
				// Invalid or NotSafe error is reflected in the written file.
				metaData.ValidityInfoShort = SpectralMetaDataBase.BuildValidityInfoShort(information.IsInvalid, information.IsUnsafe);
				metaData.ValidityInfoLong = SpectrumInformationExtensions.BuildValidityInfoLong(information);
				metaData.InfoLong = information.ExecutionStep.GetCompensationsDescription();

				// Two "ÿ" characters separate the compensation description from the temperature
				// block, and two more separate the heading from the value.
				metaData.InfoLong += "ÿ";
				metaData.InfoLong += "ÿ";
				metaData.InfoLong += $"Temperature of module {metaData.ModuleNumber}:";
				metaData.InfoLong += "ÿ";
				metaData.InfoLong += "ÿ";
				// A missing device temperature is written as 0, because GetValueOrDefault returns
				// 0 for a null value.
				metaData.InfoLong += $"°C: {information.DeviceTemperature.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)}";
				// The full extended information is also stored as JSON, next to the text fields
				// derived from it.
				metaData.MetaDataJson = information.ToJson();
			}

			return metaDataSpectrum;
		}

		public static MetaDataSpectrumCollection PrepareMetaDataSpectrumCollection (ISpectrumArrayResult result, ResultValidityPersistenceMode validityPersistence)
		{
			MetaDataSpectrumCollection metaDataSpectrumCollection = new MetaDataSpectrumCollection();
			// Every spectrum in the collection gets the array result's timestamp, converted to
			// local time, rather than its own.
			DateTime timestamp = result.TimeStamp.ToLocalTime();
			foreach (Spectrum spectrum in result.Value)
			{
				// Unlike the single-spectrum path, this path does not change the IsInvalid or
				// IsUnsafe flags. The validity texts use the flags exactly as they arrive.
				AspectMetaData metaData = AspectMetaData.FromSpectrum(spectrum, AspectSubFormat.Standard);
				metaData.TimeStamp = timestamp;
				metaData.XType = "nm";
				metaData.Normalization = spectrum.Type;
				metaData.YType = metaData.Normalization.GetUnitLabel();
				metaData.ZType = "sec";
				// Each spectrum's offset from the array timestamp, in seconds. A spectrum taken
				// 1500 ms after the array timestamp gives 1500 / 1000 = 1.5, and earlier spectra
				// give negative values.
				Double diffTimeStamps = (spectrum.TimeStamp.ToLocalTime() - timestamp).TotalMilliseconds;
				diffTimeStamps /= 1000;

				// The metadata object is filled in further after this constructor call. The
				// remaining assignments reach the written file only because the same object
				// reference is shared.
				MetaDataSpectrum metaDataSpectrum = new MetaDataSpectrum(spectrum, metaData, diffTimeStamps, false);

				SpectrumInformation information = spectrum.ExtendedInfo;
				if (information != null)
				{
					if (information.ListMetaInfoModule != null)
					{
						metaData.IntTimeAll = String.Join("/", information.ListMetaInfoModule.Select(x => x.IntegTimeMs.ToString("F2", CultureInfo.InvariantCulture)));
						metaData.AverageAll = String.Join("/", information.ListMetaInfoModule.Select(x => x.Average.ToString()));
						// Flash numbers are always joined here, even when all are zero. In the
						// single-spectrum path, all-zero flash numbers become an empty string.
						metaData.FlashNumberAll = String.Join("/", information.ListMetaInfoModule.Select(x => x.FlashNumber.ToString()));
						metaData.ModuleNumberAll = String.Join("/", information.ListMetaInfoModule.Select(x => x.SerialNumber));
					}

					metaData.ValidityInfoShort = SpectralMetaDataBase.BuildValidityInfoShort(information.IsInvalid, information.IsUnsafe);
					metaData.ValidityInfoLong = SpectrumInformationExtensions.BuildValidityInfoLong(information);
				}

				metaDataSpectrumCollection.Add(metaDataSpectrum);
			}

			return metaDataSpectrumCollection;
		}
		#endregion
	}
}
