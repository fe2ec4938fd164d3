using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace CALREFEN.Babel
{
    /// <summary>
    /// Class LocalizableText.
    /// Implements the <see cref="System.IEquatable{T}" />
    /// </summary>
    /// <seealso cref="System.IEquatable{T}" />
    [Serializable]
    [DataContract]
    public class LocalizableText : IEquatable<LocalizableText>
    {
#pragma warning disable SA1401 // Fields should be private
#pragma warning disable CA2211 // Non-constant fields should not be visible
        /// <summary>
        /// The encoding prefix
        /// </summary>
        public static readonly string EncodingPrefix = "://L/";

        /// <summary>
        /// The serializer
        /// </summary>
        private static DataContractSerializer _serializer;

        /// <summary>
        /// The parameters serializer
        /// </summary>
        private static DataContractSerializer _parametersSerializer;

        /// <summary>
        /// The security lock
        /// </summary>
        private static readonly object SecurityLock = new object();
#pragma warning restore CA2211 // Non-constant fields should not be visible
#pragma warning restore SA1401 // Fields should be private

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        [DataMember]
        public object[] Parameters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [localize message].
        /// </summary>
        /// <value><c>true</c> if [localize message]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool LocalizeMessage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableText" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LocalizableText(string message = null)
            : this(true, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableText" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="parameters">The parameters.</param>
        public LocalizableText(string message, params object[] parameters)
            : this(true, message, parameters)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableText" /> class.
        /// </summary>
        /// <param name="localizeMessage">if set to <c>true</c> [localize message].</param>
        /// <param name="message">The message.</param>
        public LocalizableText(bool localizeMessage, string message = null)
            : this(localizeMessage, message, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableText" /> class.
        /// </summary>
        /// <param name="localizeMessage">if set to <c>true</c> [localize message].</param>
        /// <param name="message">The message.</param>
        /// <param name="parameters">The parameters.</param>
        public LocalizableText(bool localizeMessage, string message, params object[] parameters)
        {
            Message = message;
            Parameters = parameters;
            LocalizeMessage = localizeMessage;
        }

        /// <summary>
        /// Localizes this instance.
        /// </summary>
        /// <returns>System.String.</returns>
        public string Localize()
        {
            // Translates with the library's current culture rather than the thread culture.
            return LocalizeSpecific(Babel.CurrentCulture);
        }

        /// <summary>
        /// Localizes the invariant.
        /// </summary>
        /// <returns>System.String.</returns>
        public string LocalizeInvariant()
        {
            return LocalizeSpecific(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Localizes the specific.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>System.String.</returns>
        public string LocalizeSpecific(CultureInfo culture)
        {
            // A null message yields null even when parameters exist.
            if (Message == null)
            {
                return null;
            }

            if ((Parameters == null) || (Parameters.Length == 0))
            {
                // Without parameters no string.Format runs, so literal braces in the message are
                // left as is.
                return LocalizeMessage ? Message.LocalizeSpecific(culture) : Message;
            }

            // Nested LocalizableText values and encoded strings are translated into the same
            // culture before formatting; other parameters pass through unchanged.
            if (Parameters.OfType<LocalizableText>().Any() ||
                Parameters.OfType<string>().Any(x => x.IsEncodedLocalizableText()))
            {
                var parameters = Parameters.Select(x =>
                {
                    if (x is LocalizableText t)
                    {
                        return t.LocalizeSpecific(culture);
                    }

                    if (x is string s && s.IsEncodedLocalizableText())
                    {
                        return Decode(s).LocalizeSpecific(culture);
                    }

                    return x;
                }).ToArray();

                // The format string is translated first, then filled, so translations must keep
                // the same placeholder indices.
                return string.Format(culture, LocalizeMessage ? Message.LocalizeSpecific(culture) : Message, parameters);
            }

            return string.Format(culture, LocalizeMessage ? Message.LocalizeSpecific(culture) : Message, Parameters);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            return Localize();
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="LocalizableText" /> to <see cref="string" />.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator string(LocalizableText text)
        {
            // Converting to string yields the encoded form, not the translated text; use Localize
            // for display.
            return text?.Encode();
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="LocalizableText" /> to <see cref="LazyLocalizationString" />.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator LazyLocalizationString(LocalizableText text)
        {
            return text == null ? null : new LazyLocalizationString(text);
        }

        /// <summary>
        /// Gets the serializer known types.
        /// </summary>
        /// <returns>IEnumerable&lt;Type&gt;.</returns>
        /// <exception cref="System.MissingMemberException"></exception>
        private static IEnumerable<Type> GetSerializerKnownTypes()
        {
            yield return typeof(LocalizableText);
            yield return typeof(ArgumentException);

            // Extra known types are added only when both assemblies are loaded; otherwise only the
            // two base types are registered.
            var calrefenAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == "CALREFEN");
            var calrefenCommonAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == "CALREFEN.Common");

            if ((calrefenAssembly == null) || (calrefenCommonAssembly == null))
            {
                yield break;
            }

            // Please do not simplify any expressions here, since we are using
            // reflection, leaving the statements as is for static analyzers.
            yield return calrefenAssembly.GetType("CALREFEN.Referencing.ReferenceMeasurementType") ??
                         throw new MissingMemberException("CALREFEN.Referencing.ReferenceMeasurementType not found.");
            // If an assembly is present but one type is missing, enumeration throws while the
            // serializer is being built.
            yield return calrefenAssembly.GetType("CALREFEN.Driver.Constants.ReferenceStatusFlags") ??
                         throw new MissingMemberException("CALREFEN.Driver.Constants.ReferenceStatusFlags not found.");
            yield return calrefenCommonAssembly.GetType("CALREFEN.Common.Constants.SpectralMeasurementChannelType") ??
                         throw new MissingMemberException("CALREFEN.Common.Constants.SpectralMeasurementChannelType not found.");
        }

        /// <summary>
        /// Encodes this instance.
        /// </summary>
        /// <returns>System.String.</returns>
        public string Encode()
        {
            // The lock guards lazy creation of the shared serializers, which are used by both
            // Encode and Decode.
            lock (SecurityLock)
            {
                if ((Message != null) && ((Parameters == null) || (Parameters.Length == 0)))
                {
                    // Short form: prefix, S or s for the localize flag, then the raw message, for
                    // example "://L/SHello".
                    return EncodingPrefix + (LocalizeMessage ? "S" : "s") + Message;
                }

                if (Message != null)
                {
                    if (_parametersSerializer == null)
                    {
                        _parametersSerializer = new DataContractSerializer(typeof(object[]), GetSerializerKnownTypes());
                    }

                    using (var stream = new MemoryStream())
                    {
                        _parametersSerializer.WriteObject(stream, Parameters);
                        stream.Seek(0, SeekOrigin.Begin);

                        // Message length in hex lets Decode find where the XML starts: two digits
                        // up to 255, for example 12 gives "0C"; longer messages use "x" and eight
                        // digits, for example 300 gives "x0000012C".
                        var length = Message.Length > 255 ? "x" + Message.Length.ToString("X8", CultureInfo.InvariantCulture) : Message.Length.ToString("X2", CultureInfo.InvariantCulture);

                        using (var reader = new StreamReader(stream))
                        {
                            // Layout is prefix, M or m, length, one space, message, then the
                            // parameter XML.
                            return EncodingPrefix + (LocalizeMessage ? "M" : "m") + length + " " + Message + reader.ReadToEnd();
                        }
                    }
                }

                // A null Message falls through to full XML serialization of the whole object.
                if (_serializer == null)
                {
                    _serializer = new DataContractSerializer(typeof(LocalizableText), GetSerializerKnownTypes());
                }

                using (var stream = new MemoryStream())
                {
                    _serializer.WriteObject(stream, this);
                    stream.Seek(0, SeekOrigin.Begin);

                    using (var reader = new StreamReader(stream))
                    {
                        return EncodingPrefix + reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>LocalizableText.</returns>
        /// <exception cref="ArgumentNullException">s</exception>
        public static LocalizableText Decode(string s)
        {
            lock (SecurityLock)
            {
                if (s == null)
                {
                    throw new ArgumentNullException(nameof(s));
                }

                // A '<' right after the prefix means the full XML form; anything else is a short
                // form handled below.
                if ((s.Length > EncodingPrefix.Length) && (s[EncodingPrefix.Length] != '<'))
                {
                    switch (s[EncodingPrefix.Length])
                    {
                        case 'S':
                        case 's':
                            return new LocalizableText(s[EncodingPrefix.Length] == 'S', s.Substring(EncodingPrefix.Length + 1));
                        case 'M':
                        case 'm':
                            if (_parametersSerializer == null)
                            {
                                _parametersSerializer = new DataContractSerializer(typeof(object[]), GetSerializerKnownTypes());
                            }

                            try
                            {
                                int messageStart;
                                int messageLength;
                                if (s[EncodingPrefix.Length + 1] != 'x')
                                {
                                    const int l = 2;
                                    // Message starts after the flag, two length digits and the
                                    // space.
                                    messageStart = EncodingPrefix.Length + 1 + l + 1;
                                    messageLength = int.Parse(s.Substring(EncodingPrefix.Length + 1, l), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    const int l = 8;
                                    // Long form skips the flag, the "x" marker, eight digits and
                                    // the space.
                                    messageStart = EncodingPrefix.Length + 2 + l + 1;
                                    messageLength = int.Parse(s.Substring(EncodingPrefix.Length + 2, l), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                                }

                                // Parameter XML begins right after the message, whose length
                                // was read from the header.
                                using (var sr = new StringReader(s.Substring(messageStart + messageLength)))
                                {
                                    using (var xr = XmlReader.Create(sr))
                                    {
                                        return new LocalizableText(s[EncodingPrefix.Length] == 'M', s.Substring(messageStart, messageLength), (object[])_parametersSerializer.ReadObject(xr));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Babel.LogErrorDelegate2?.Invoke(ex);
                                // Malformed input is logged and yields an empty LocalizableText
                                // instead of throwing.
                                return new LocalizableText();
                            }
                    }
                }

                if (_serializer == null)
                {
                    _serializer = new DataContractSerializer(typeof(LocalizableText), GetSerializerKnownTypes());
                }

                try
                {
                    // An unknown flag character after the prefix also lands here and is parsed as
                    // XML, which then fails and is logged.
                    using (var sr = new StringReader(s.Substring(EncodingPrefix.Length)))
                    {
                        using (var xr = XmlReader.Create(sr))
                        {
                            return (LocalizableText)_serializer.ReadObject(xr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Babel.LogErrorDelegate2?.Invoke(ex);
                    // Same fallback as the short form: errors are logged and an empty text is
                    // returned.
                    return new LocalizableText();
                }
            }
        }

        /// <summary>
        /// Equalses the parameter.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <returns><c>true</c> if the specified a equals the parameter, <c>false</c> otherwise.</returns>
        private static bool EqualsParameter(IEnumerable<object> p1, IEnumerable<object> p2)
        {
            if ((p1 == null) && (p2 == null))
            {
                return true;
            }

            if ((p1 == null) || (p2 == null))
            {
                return false;
            }

            // Parameters compare element by element with Equals, so nested LocalizableText values
            // compare by content.
            return p1.SequenceEqual(p2);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns><c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.</returns>
        public bool Equals(LocalizableText other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(Message, other.Message, StringComparison.Ordinal) &&
                   EqualsParameter(Parameters, other.Parameters) && LocalizeMessage.Equals(other.LocalizeMessage);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((LocalizableText)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // Parameters are hashed element by element, as EqualsParameter compares them.
            return (((((Message != null ? Message.GetHashCode() : 0) * 397) ^ (Parameters != null ? Parameters.Aggregate(0, (h, p) => (h * 397) ^ (p != null ? p.GetHashCode() : 0)) : 0)) * 397) ^ LocalizeMessage.GetHashCode());
        }

        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(LocalizableText left, LocalizableText right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(LocalizableText left, LocalizableText right)
        {
            return !Equals(left, right);
        }
    }
}
