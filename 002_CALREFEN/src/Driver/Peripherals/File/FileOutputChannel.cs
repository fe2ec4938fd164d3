using System;
using System.IO;
using System.Text.RegularExpressions;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Peripherals.File
{
    [ComposableType(ComposableKind.TextualOutputChannel, "File.Output")]
    public class FileOutputChannel : DuplexMeasurementChannelBase<string, TextualChannelData>, ITextualOutputChannel
    {
        #region Nested type: PropertyNames

        private static class PropertyNames
        {
            public const string FileName = "File";
            public const string SetFileByValueName = "SetFileByValue";
            public const string SecureWrite = "SecureWrite";
        }

        #endregion

        private string _filePath;

        private string _value;
        private bool _validFileAccess;

        #region Properties

        [Property(PropertyNames.FileName, "File", "General", "FileOutputChannel_File_Description")]
        public string FilePath { get; set; }

        [Property(
            PropertyNames.SetFileByValueName,
            "Set file by value",
            "General",
            "FileOutputChannel_SetFileByValue_Description",
            DefaultValue = false)]
        public bool SetFileByValue { get; set; }

        [Property(
            PropertyNames.SecureWrite,
            "Secure write",
            "General",
            "FileOutputChannel_SecureWrite_Description",
            DefaultValue = false)]
        public bool SecureWrite { get; set; }

        #endregion

        #region Init

        public override bool PostSubcomponentsInit()
        {
            var filePath = FilePath;
            // The path is passed by reference so a trimmed version is kept in _filePath.
            _validFileAccess = IsFilePathAccessible(ref filePath);

            // Without a valid file, init only succeeds when the file path can still arrive later
            // as a written value.
            if (!SetFileByValue && !_validFileAccess)
                throw new DataServiceException(UniqueID, "No valid file.",
                    Name, null);

            if (_validFileAccess)
                _filePath = filePath;

            return true;
        }

        #endregion

        #region Overrides

        protected override TextualChannelData OnReading()
        {
            return new TextualChannelData(UniqueID, Name, CalrefenDateTime.Now, _value);
        }

        /// <summary>
        /// Stores the raw value for OnReading before any unescaping.
        /// </summary>
        protected override void OnWriting(string data)
        {
            _value = data;

            var filePath = data;
            // With SetFileByValue, a value that is an accessible path switches the target file and
            // is not written as text.
            if (SetFileByValue && IsFilePathAccessible(ref filePath))
            {
                _validFileAccess = true;
                _filePath = filePath;
                return;
            }

            try
            {
                // Turns escapes such as "\n" into real characters; when unescaping fails the value
                // is written as it was.
                data = Regex.Unescape(data);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            // Appends directly when secure write is off or the target already exists, so the
            // temp-file route is only used to create a new file.
            if (!SecureWrite || CalrefenFile.Exists(_filePath))
            {
                CalrefenFile.AppendAllText(_filePath, data);
            }
            else
            {
                // When Secure Write is true it means that we should try to minimize the risk of file corruption
                // in case multiple processes are trying to write to the file at the same time. To do that we write
                // to a temporary file and do a file move afterwards.
                var tempFile = FileSystemUtility.GetTempFileName();
                CalrefenFile.AppendAllText(tempFile, data);
                // The move only succeeds while the target does not exist yet, which the branch
                // above ensures.
                CalrefenFile.Move(tempFile, _filePath);
            }
        }

        #endregion

        public TextualChannelParameter GetTextualChannelParameter()
        {
            return new TextualChannelParameter(
                Name,
                IsInitialized,
                false,
                !CanRead,
                ExtendedChannelType.None);
        }

        /// <summary>
        /// Validates whether a file path is non-null, not empty and belongs to an existing drive.
        /// It does not assert whether the given file path represents an existing file,
        /// nor does it raise an exception if the path does not comply with naming conventions.
        /// https://stackoverflow.com/questions/1091205/validating-a-filename-on-a-unix-filesystem
        /// </summary>
        /// <param name="filePath">Given file path</param>
        protected bool IsFilePathAccessible(ref string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                    return false;

                filePath = filePath.Trim();

                if (filePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                    return false;

                if (!Path.IsPathRooted(filePath))
                    return false;

                // Rejects paths that GetFullPath would change, such as ones with "." or ".."
                // segments.
                if (!filePath.Equals(Path.GetFullPath(filePath)))
                    return false;

                if (!IsDirectoryPathAccessible(Path.GetDirectoryName(filePath)))
                    return false;

                // Under secure write the file is not created here, so OnWriting can create it by
                // moving the temp file.
                if (!CalrefenFile.Exists(filePath) && !SecureWrite)
                {
                    CalrefenFile.Create(filePath).Close();
                }

                if (!SecureWrite)
                {
                    // Touching the file also checks that it can be written to, because a failure
                    // is caught below and returns false.
                    CalrefenFile.SetLastWriteTimeUtc(filePath, CalrefenDateTime.UtcNow);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Validates whether a folder path is valid.
        /// Does not check whether the folder exists or is accessible,
        /// and will create a directory with the given path if it doesn't already exist.
        /// Doesn't check the characters used in the thing before the first '\' on *nix
        /// </summary>
        protected static bool IsDirectoryPathAccessible(string directoryPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(directoryPath))
                    return false;

                directoryPath = directoryPath.Trim();

                if (directoryPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                    return false;

                if (!Path.IsPathRooted(directoryPath))
                    return false;

                if (!directoryPath.Equals(Path.GetFullPath(directoryPath)))
                    return false;

                if (!Directory.Exists(directoryPath))
                {
                    // Creates missing directories, so validating the path also changes the file
                    // system.
                    Directory.CreateDirectory(directoryPath);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }
    }
}
