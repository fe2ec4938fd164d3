/*
 * Exception carrying a LocalizableText so its message can be localized later. The base Message
 * receives the result of Localize with the invariant culture, while LocalizedMessage wraps the
 * stored text in a LazyLocalizationString. Serialization writes the text under the name
 * _localizableText, and the serialization constructor reads it back and rebuilds LocalizedMessage.
 */
namespace CALREFEN.Babel
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.Serialization;

    [Serializable]
    [KnownType(typeof(LocalizableText))]
    public class LocalizableException : Exception
    {
        public LazyLocalizationString LocalizedMessage { get; private set; }

        #region Constructors

        public LocalizableException(LocalizableText localizableText) : this(localizableText, null) { }

        public LocalizableException(LocalizableText localizableText, Exception innerException)
            : base(localizableText.Localize(CultureInfo.InvariantCulture), innerException)
        {
            _localizableText = localizableText;
            LocalizedMessage = new LazyLocalizationString(_localizableText);
        }

        /// <summary>
        /// Builds the LocalizableText twice: once here for the invariant base message, and once in
        /// the four-argument constructor, which keeps it.
        /// </summary>
        public LocalizableException(string localizedMessageFormat, params object[] localizedMessageParameters)
            : this(new LocalizableText(localizedMessageFormat, localizedMessageParameters).Localize(CultureInfo.InvariantCulture), null, localizedMessageFormat, localizedMessageParameters) { }

        public LocalizableException(Exception innerException, string localizedMessageFormat, params object[] localizedMessageParameters)
            : this(new LocalizableText(localizedMessageFormat, localizedMessageParameters).Localize(CultureInfo.InvariantCulture), innerException, localizedMessageFormat, localizedMessageParameters) { }

        /// <summary>
        /// The base message is taken as given and can differ from the localized format.
        /// </summary>
        public LocalizableException(string unlocalizedMessage, Exception innerException, string localizedMessageFormat, params object[] localizedMessageParameters)
            : base(unlocalizedMessage, innerException)
        {
            _localizableText = new LocalizableText(localizedMessageFormat, localizedMessageParameters);
            LocalizedMessage = new LazyLocalizationString(_localizableText);
        }

        #endregion

        #region Serializable Boilerplate

        #region Private Fields

        private readonly LocalizableText _localizableText;

        #endregion

        #region Serializer Ctor

        /// <summary>
        /// Restores the field written by GetObjectData; the name must match the one used there.
        /// </summary>
        protected LocalizableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _localizableText = (LocalizableText)info.GetValue("_localizableText", typeof(LocalizableText));
            LocalizedMessage = new LazyLocalizationString(_localizableText);
        }

        #endregion

        #region Serialization

        [SuppressMessage("Microsoft.Usage", "CA2236:CallBaseClassMethodsOnISerializableTypes", Justification = "Method does not exist in base type.")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null info is rejected before anything is written.
            if (info == null)
                throw new ArgumentNullException("info");
            info.AddValue("_localizableText", _localizableText);
            base.GetObjectData(info, context);
        }

        #endregion

        #endregion
    }
}
