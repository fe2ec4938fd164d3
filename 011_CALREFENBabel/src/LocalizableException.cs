using System;
using System.Runtime.Serialization;

namespace CALREFEN.Babel
{
    /// <summary>
    /// Class LocalizableException.
    /// Implements the <see cref="System.Exception" />
    /// </summary>
    /// <seealso cref="System.Exception" />
    [Serializable]
    [KnownType(typeof(LocalizableText))]
    public class LocalizableException : Exception
    {
        /// <summary>
        /// The localizable text
        /// </summary>
        private readonly LocalizableText _localizableText;

        /// <summary>
        /// Gets the localized message.
        /// </summary>
        /// <value>The localized message.</value>
        public LazyLocalizationString LocalizedMessage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LocalizableException(string message)
            : this(message.IsEncodedLocalizableText() ? new LocalizableText(message) : new LocalizableText(false, "{0}", message))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableException"/> class.
        /// </summary>
        /// <param name="localizableText">The localizable text.</param>
        public LocalizableException(LocalizableText localizableText)
            : this(localizableText, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableException"/> class.
        /// </summary>
        /// <param name="localizableText">The localizable text.</param>
        /// <param name="innerException">The inner exception.</param>
        public LocalizableException(LocalizableText localizableText, Exception innerException)
            : base((localizableText ?? throw new ArgumentNullException(nameof(localizableText))).LocalizeInvariant(), innerException)
        {
            // Kept separately so GetObjectData can serialize the text and the serialization
            // constructor can rebuild LocalizedMessage.
            _localizableText = localizableText;
            // Exception.Message keeps the invariant text, while LocalizedMessage translates on
            // demand into the caller's culture.
            LocalizedMessage = new LazyLocalizationString(_localizableText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableException"/> class.
        /// </summary>
        /// <param name="localizedMessageFormat">The localized message format.</param>
        /// <param name="localizedMessageParameters">The localized message parameters.</param>
        public LocalizableException(string localizedMessageFormat, params object[] localizedMessageParameters)
            : this(new LocalizableText(localizedMessageFormat, localizedMessageParameters).LocalizeInvariant(), null, localizedMessageFormat, localizedMessageParameters)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="localizedMessageFormat">The localized message format.</param>
        /// <param name="localizedMessageParameters">The localized message parameters.</param>
        public LocalizableException(Exception innerException, string localizedMessageFormat, params object[] localizedMessageParameters)
            : this(new LocalizableText(localizedMessageFormat, localizedMessageParameters).LocalizeInvariant(), innerException, localizedMessageFormat, localizedMessageParameters)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableException"/> class.
        /// </summary>
        /// <param name="nonLocalizedMessage">The non localized message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="localizedMessageFormat">The localized message format.</param>
        /// <param name="localizedMessageParameters">The localized message parameters.</param>
        public LocalizableException(string nonLocalizedMessage, Exception innerException, string localizedMessageFormat, params object[] localizedMessageParameters)
            : base(nonLocalizedMessage, innerException)
        {
            // Here Exception.Message is the caller's own text and may differ from the localizable
            // one.
            _localizableText = new LocalizableText(localizedMessageFormat, localizedMessageParameters);
            LocalizedMessage = new LazyLocalizationString(_localizableText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Exception" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info" /> parameter is <see langword="null" />.</exception>
        /// <exception cref="SerializationException">The class name is <see langword="null" /> or <see cref="HResult" /> is zero (0).</exception>
        protected LocalizableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the name written in GetObjectData; renaming the field breaks
            // deserializing older payloads.
            _localizableText = (LocalizableText)info.GetValue(nameof(_localizableText), typeof(LocalizableText));
            LocalizedMessage = new LazyLocalizationString(_localizableText);
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info" /> parameter is <see langword="null" />.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Must be written before the base call only by convention; base and derived keys share
            // one SerializationInfo, so names must not collide.
            info.AddValue(nameof(_localizableText), _localizableText);

            base.GetObjectData(info, context);
        }
    }
}
