/*
 * Searches a folder of .sdat files for certificates that match a given equipment number, subtype
 * and material number and are still valid now. Each file's metadata comes from the additional
 * properties of its first spectrum and is checked in a fixed order. A file is either added to the
 * output list or turned into a line of the result message saying why it was passed over. Expired
 * files are also logged as errors and files close to expiry as warnings, and the message is
 * cleared once at least one file is accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Core.MaterialNumber;

namespace Tool.TestCenter.Core.Certificate
{
	public class CertificateManager
	{
		public const string TestEquipmentNumberKey = "TestEquipmentNumber";
		public const string SubTypeKey = "SubType";
		public const string MaterialNumberKey = "MaterialNumber";
		public const string ValidityDateKey = "ValidityDate";
		
		public string PathToSDatFiles { get; }

		public CertificateManager(string pathToSDatFiles)
		{
			PathToSDatFiles = pathToSDatFiles;
		}

		/// <summary>
		/// IsError is true only when the folder is missing or holds no .sdat files. Otherwise it
		/// stays false even if no file matched, so the caller has to check sDatFilesFound. Files
		/// with a different equipment number are skipped without a message.
		/// </summary>
		public SearchResultInfo FindSDat(MaterialNumberModel equipmentNumber, string subType, MaterialNumberModel verifyMaterialNumber, out List<string> sDatFilesFound)
		{
			sDatFilesFound = new List<string>();

			if (!Directory.Exists(PathToSDatFiles))
			{
				return new SearchResultInfo(true, $"'{PathToSDatFiles}' not found.");
			}

			var dirInfo = new DirectoryInfo(PathToSDatFiles);
			var searchPattern = "*.sdat";
			var filesFound = dirInfo.GetFiles(searchPattern);

			if (filesFound.Length == 0)
			{
				var isError = true;
				return new SearchResultInfo(isError, $"Did not find any files for '{searchPattern}' in '{PathToSDatFiles}'.");
			}

			var result = new SearchResultInfo();
			// Taken once so that every file is judged against the same instant.
			var timeNow = DateTime.Now;
			foreach (var file in filesFound)
			{
				ISpectralFilePersistence filePersistence = Path.GetExtension(file.FullName).Equals(".sdat", StringComparison.InvariantCultureIgnoreCase) 
					? new SerialAspectFilePersistence() 
					: new AspectFilePersistence();
				filePersistence.Filename = file.FullName;
				filePersistence.Read();
				filePersistence.Dispose();
				var additionalProperties = filePersistence.Spectra?.FirstOrDefault()?.ExtendedInfo?.AdditionalProperties;
				var info = additionalProperties.ToDictionary(item => item.Name, item => (object)item.Value);

				var fileEquipmentNumberString = info[TestEquipmentNumberKey] as string;
				var fileSubType = info[SubTypeKey] as string;
				var fileMaterialNumberString = info[MaterialNumberKey] as string;
				// A date that does not parse becomes DateTime.MaxValue, so such a file never
				// counts as expired or near expiry.
				var fileValidity = DateTime.TryParse(info[ValidityDateKey] as string, out var validityDate) ? validityDate : DateTime.MaxValue;
				var fileName = Path.GetFileName(file.FullName);

				if (fileEquipmentNumberString == null)
				{
					if (!string.IsNullOrEmpty(result.Message))
					{
						result.Message += Environment.NewLine;
					}

					result.Message += $"'{fileName}': Equipment number not available";
					continue;
				}

				// Hyphens are stripped before FillZeros, so 12-345 and 12345 are brought into the
				// same form before the comparison.
				var fileEquipmentNumber = new MaterialNumberModel(MaterialNumberModel.FillZeros(fileEquipmentNumberString.Replace("-", string.Empty)));
				var fileMaterialNumber = new MaterialNumberModel(MaterialNumberModel.FillZeros(fileMaterialNumberString.Replace("-", string.Empty)));

				if (equipmentNumber != fileEquipmentNumber) continue;

				if (fileMaterialNumber != verifyMaterialNumber)
				{
					if (!string.IsNullOrEmpty(result.Message))
					{
						result.Message += Environment.NewLine;
					}
					result.Message += $"'{fileName}': Material number does not match ({fileMaterialNumber} != {verifyMaterialNumber})";
					continue;
				}

				if (!subType.Equals(fileSubType))
				{
					if (!string.IsNullOrEmpty(result.Message))
					{
						result.Message += Environment.NewLine;
					}

					result.Message += $"'{fileName}': Subtype does not match ({fileSubType} != {subType})";
					continue;
				}

				if (timeNow > fileValidity)
				{
					if (!string.IsNullOrEmpty(result.Message))
					{
						result.Message += Environment.NewLine;
					}

					// F0 rounds the day count to a whole number, so 5.6 days overdue prints as 6.
					var error = $"'{fileName}': Not valid since {(timeNow - fileValidity).TotalDays:F0} days";
					result.Message += error;
					LogError(error);
					continue;
				}

				// Files that expire within 30 days are still returned. With a validity 12 days
				// ahead, the warning reads expires in 12 days.
				const int expirationWarningThresholdInDays = 30;
				if (fileValidity - timeNow < TimeSpan.FromDays(expirationWarningThresholdInDays))
				{
					LogWarn($"'{fileName}' expires in {(fileValidity - timeNow).TotalDays:F0} days");
				}

				sDatFilesFound.Add(file.FullName);
			}

			if (sDatFilesFound.Count > 0)
			{
				// Rejection notes are dropped once any file has matched. With one expired file and
				// one valid file, the caller gets an empty message and one path.
				result.Message = string.Empty;
			}

			return result;
		}

		private static void LogWarn(string message, string context = null)
		{
			context ??= DefaultContext;
			TcLog4NetWrapper.LogWarn(message, context);
		}

		private static void LogError(string message, string context = null)
		{
			context ??= DefaultContext;
			TcLog4NetWrapper.LogError(message, context);
		}

		private static string DefaultContext => nameof(CertificateManager);

		public class SearchResultInfo
		{
			public bool IsError { get; set; }
			public string Message { get; set; }

			public SearchResultInfo()
			{
				IsError = false;
				Message = string.Empty;
			}

			public SearchResultInfo(bool isError, string message)
			{
				IsError = isError;
				Message = message;
			}

			public override string ToString()
			{
				return $"isError={IsError}, message={Message}";
			}
		}
	}
}
