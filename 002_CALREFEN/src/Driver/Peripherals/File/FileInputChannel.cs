/*
 * Provides a textual input channel that returns the whole content of a configured file as each
 * reading. An empty path yields no reading. When errors are suppressed, a failed read returns the
 * configured fallback text instead of throwing. The fallback property is shown in configuration
 * only while error suppression is on.
 */
using System;
using System.Text;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver.Peripherals.File
{
    [ComposableType(ComposableKind.TextualInputChannel, "File.Input")]
    public class FileInputChannel : MeasurementChannelBase<TextualChannelData>, ITextualInputChannel
    {
        #region Nested type: PropertyNames

        /// <summary>
        /// Holds the keys that tie the Property attributes to the configuration-visibility call.
        /// </summary>
        private static class PropertyNames
        {
            public const string FileName = "File";
            public const string SuppressErrors = "SuppressErrors";
            public const string FallbackValue = "FallbackValue";
        }

        #endregion

        #region GeneralView Properties

        [Property(PropertyNames.FileName, "FileInputChannel_File", "General", "FileInputChannel_File_Description",
            EditorType = EditorType.FilePath, SortOrder = 1000)]
        public string FilePath { get; set; }

        [Property(PropertyNames.SuppressErrors, "FileInputChannel_SuppressErrors", "General", "FileInputChannel_SuppressErrors_Description",
            MayAffectOtherProperties = true, SortOrder = 1001)]
        public bool SuppressErrors { get; set; }

        [Property(PropertyNames.FallbackValue, "FileInputChannel_FallbackValue", "General", "FileInputChannel_FallbackValue_Description",
            DefaultValue = "", SortOrder = 1002)]
        public string FallbackValue { get; set; }

        #endregion

        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();

            // Ties the visibility of FallbackValue to the current SuppressErrors value.
            ComposableBase.ShowConfigurationProperty(((IComposable)this).ComposableProperties, PropertyNames.FallbackValue, SuppressErrors);

            return true;
        }

        #region Overrides

        protected override TextualChannelData OnReading()
        {
            // A null or empty path returns null instead of a data object.
            if (string.IsNullOrEmpty(FilePath))
                return null;

            try
            {
                // Reads the entire file as UTF-8 on every call.
                return new TextualChannelData(UniqueID, Name, CalrefenDateTime.Now,
                    CalrefenFile.ReadAllText(FilePath, Encoding.UTF8));
            }
            catch (Exception) when (SuppressErrors)
            {
                return new TextualChannelData(UniqueID, Name, CalrefenDateTime.Now, FallbackValue);
            }
        }

        #endregion

        public TextualChannelParameter GetTextualChannelParameter()
        {
            return new TextualChannelParameter(Name, IsInitialized, true, false, ExtendedChannelType.None);
        }
    }
}
