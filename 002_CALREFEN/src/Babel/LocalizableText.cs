/*
 * Carries a message and its format arguments as data so they can be translated later. Localize
 * formats the message for a culture, translating the message only when LocalizeMessage is set, and
 * translating any argument that is itself a LocalizableText or an encoded string. Encode turns an
 * instance into a string starting with EncodingPrefix, using a short letter form or DataContract
 * XML; Decode reverses it. The implicit string conversion uses Encode, so an instance can travel
 * as a string and still be recognised as an argument. Encode and Decode share two lazily created
 * serializers under one static lock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;

namespace CALREFEN.Babel
{
	/// <summary>
	/// These known types let the serializers write and read argument values of these two types
	/// inside the object-typed Parameters array.
	/// </summary>
	[DataContract]
	[KnownType(typeof(Toolkit.ReferenceMeasurementType))]
	[KnownType(typeof(Driver.Constants.ReferenceStatusFlags))]
	[Serializable]
	public class LocalizableText : IEquatable<LocalizableText>
	{
		/// <summary>
		/// Every encoded form starts with these five characters. Decode does not compare them; it
		/// reads the marker at index 5, directly after them.
		/// </summary>
		public static readonly string EncodingPrefix = "://L/";
		/// <summary>
		/// Guards the lazy creation and use of both static serializers. Encode and Decode hold it
		/// for their whole body, so only one encode or decode runs at a time.
		/// </summary>
		static readonly object SecurityLock = new object();

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public object[] Parameters { get; set; }

		[DataMember]
		public bool LocalizeMessage { get; set; }

		public LocalizableText(string message = null) : this(true, message, null) { }
		public LocalizableText(string message, params object[] parameters) : this(true, message, parameters) { }
		public LocalizableText(bool localizeMessage, string message = null) : this(localizeMessage, message, null) { }
		public LocalizableText(bool localizeMessage, string message, params object[] parameters)
		{
			Message = message;
			Parameters = parameters;
			LocalizeMessage = localizeMessage;
		}

		public string Localize()
		{
			return Localize(Babel.CurrentCulture);
		}

		// ReSharper disable once MemberCanBePrivate.Global
		public string Localize(CultureInfo culture)
		{
			// Because of this check, the failure result of Decode, which has a null message,
			// localizes to null.
			if (Message == null)
				return null;

			if (Parameters == null || Parameters.Length == 0)
			{
				// No parameters, plain translation.
				return LocalizeMessage ? Message.Localize(culture) : Message;
			}

			// Has parameters, translate them first.
			bool hasLocalizables = Parameters.OfType<LocalizableText>().Any();
			// If neither kind of translatable argument is present, the original array goes
			// straight to string.Format. Otherwise a copy is built: nested instances and encoded
			// strings are localized recursively with the same culture, and all other values pass
			// through unchanged.
			bool hasEncodedLocalizables = Parameters.OfType<string>().Any(x => x.IsEncodedLocalizableText());
			if (!hasLocalizables && !hasEncodedLocalizables)
			{
				// No localizable parameters, pass them directly to string.Format
				// ReSharper disable once UseStringInterpolation
				return string.Format(LocalizeMessage ? Message.Localize(culture) : Message, Parameters);
			}

			// Create new array with translated parameters and pass to string.Format
			// ReSharper disable once SuggestVarOrType_Elsewhere
			var pars = Parameters.Select(x => x is LocalizableText text ?
				text.Localize(culture) :
				x is string s && s.IsEncodedLocalizableText() ?
					Decode(s).Localize(culture) : x).ToArray();
			// ReSharper disable once UseStringInterpolation
			return string.Format(LocalizeMessage ? Message.Localize(culture) : Message, pars);
		}

		/// <summary>
		/// Gives translated text for Babel.CurrentCulture. The implicit string conversion below
		/// gives the encoded form instead.
		/// </summary>
		public override string ToString()
		{
			return Localize();
		}

		/// <summary>
		/// Assigning an instance to a string yields Encode output, for example "://L/SHello" for a
		/// plain translatable message, not translated text. Null stays null.
		/// </summary>
		public static implicit operator string(LocalizableText text)
		{
			return text?.Encode();
		}

		public static implicit operator LazyLocalizationString(LocalizableText text)
		{
			return text != null
				? new LazyLocalizationString(text)
				// ReSharper disable once RedundantCast
				: (LazyLocalizationString)null;
		}

		static DataContractSerializer _serializer;
		static DataContractSerializer _parametersSerializer;
		public string Encode()
		{
			// ReSharper disable once InconsistentlySynchronizedField
			lock (SecurityLock)
			{
				// Optimization for plain strings.
				if (Message != null && (Parameters == null || Parameters.Length == 0))
				{
					// S means translate and s means do not, followed by the raw message; for
					// example, "Hi" with LocalizeMessage false becomes "://L/sHi".
					return EncodingPrefix + (LocalizeMessage ? "S" : "s") + Message;
				}

				if (Message != null)
				{
					// Text with format parameters.
					if (_parametersSerializer == null)
						_parametersSerializer = new DataContractSerializer(typeof(object[]), new[] { typeof(LocalizableText) });
					using (MemoryStream stream = new MemoryStream())
					{
						_parametersSerializer.WriteObject(stream, Parameters);
						stream.Seek(0, System.IO.SeekOrigin.Begin);
						// ReSharper disable once SimplifyConditionalTernaryExpression
						string length = Message.Length > 255 ? "x" + Message.Length.ToString("X8") : Message.Length.ToString("X2");
						using (StreamReader reader = new StreamReader(stream))
						{
							return EncodingPrefix + (LocalizeMessage ? "M" : "m") + length + " " + Message + reader.ReadToEnd();
						}
					}
				}

				// DataContractSerializer is thread safe.
				if (_serializer == null)
					_serializer = new DataContractSerializer(typeof(LocalizableText));
				using (MemoryStream stream = new MemoryStream())
				{
					_serializer.WriteObject(stream, this);
					stream.Seek(0, System.IO.SeekOrigin.Begin);
					using (StreamReader reader = new StreamReader(stream))
					{
						// Reached only when Message is null. The XML follows the prefix directly,
						// and its leading '<' is how Decode tells this form apart from the letter
						// forms.
						return EncodingPrefix + reader.ReadToEnd();
					}
				}
			}
		}

		// ReSharper disable once CyclomaticComplexity
		public static LocalizableText Decode(string s)
		{
			// ReSharper disable once InconsistentlySynchronizedField
			lock (SecurityLock)
			{
				// s must not be null. A '<', a string no longer than the prefix, or an unknown
				// letter falls through to the XML path below; for an unknown letter, that parse
				// fails.
				if (s.Length > EncodingPrefix.Length && s[EncodingPrefix.Length] != '<')
				{
					switch (s[EncodingPrefix.Length])
					{
						case 'S':
						case 's':
							// Plain string.
							return new LocalizableText(s[EncodingPrefix.Length] == 'S', s.Substring(EncodingPrefix.Length + 1));
						case 'M':
						case 'm':
							// String with parameters.
							if (_parametersSerializer == null)
								_parametersSerializer = new DataContractSerializer(typeof(object[]), new[] { typeof(LocalizableText) });
							try
							{
								int offset;
								int length;
								
								if (s[EncodingPrefix.Length + 1] == 'x')
								{
									// 32 bit length.
									offset = EncodingPrefix.Length + 2 + 8 + 1;
									length = int.Parse(s.Substring(EncodingPrefix.Length + 2, 8), NumberStyles.HexNumber);
								}
								else
								{
									// 8 bit length.
									offset = EncodingPrefix.Length + 1 + 2 + 1;
									length = int.Parse(s.Substring(EncodingPrefix.Length + 1, 2), NumberStyles.HexNumber);
								}

								using (StringReader stringReader = new StringReader(s.Substring(offset + length)))
								using (XmlReader xmlReader = XmlReader.Create(stringReader))
								{
									return new LocalizableText(s[EncodingPrefix.Length] == 'M', s.Substring(offset, length), (object[])_parametersSerializer.ReadObject(xmlReader));
								}
							}
							catch (Exception ex)
							{
								// A bad length, a short string or malformed XML is logged rather
								// than thrown, and yields an instance whose Localize returns null.
								Logger.Error(ex);
								return new LocalizableText(null);
							}
					}
				}

				// Regular encoded string.
				if (_serializer == null)
					_serializer = new DataContractSerializer(typeof(LocalizableText));
				try
				{
					using (StringReader stringReader = new StringReader(s.Substring(EncodingPrefix.Length)))
					using (XmlReader xmlReader = XmlReader.Create(stringReader))
					{
						return (LocalizableText)_serializer.ReadObject(xmlReader);
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
					return new LocalizableText(null);
				}
			}
		}

		static bool EqualsParameter(object[] p1, object[] p2)
		{
			if (p1 == null && p2 == null)
				return true;
			if (p1 == null || p2 == null)
				return false;
			// Elements are compared in order with their own Equals. A null array equals only
			// another null array, not an empty one.
			return p1.SequenceEqual(p2);
		}

		public bool Equals(LocalizableText other)
		{
			if (other is null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return string.Equals(Message, other.Message) && EqualsParameter(Parameters, other.Parameters) && LocalizeMessage.Equals(other.LocalizeMessage);
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			return obj.GetType() == GetType() && Equals((LocalizableText)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = (Message != null ? Message.GetHashCode() : 0);
				// Arguments are folded in order with the same multiplier. A null array and an
				// empty array both contribute 0, which is allowed because unequal values may share
				// a hash.
				hashCode = (hashCode * 397) ^ (Parameters != null ? Parameters.Aggregate(0, (h, p) => (h * 397) ^ (p != null ? p.GetHashCode() : 0)) : 0);
				hashCode = (hashCode * 397) ^ LocalizeMessage.GetHashCode();
				return hashCode;
			}
		}

		public static bool operator ==(LocalizableText left, LocalizableText right)
		{
			// The static object.Equals is true for two nulls, false when only one is null, and
			// otherwise calls the override above, which requires identical runtime types.
			return Equals(left, right);
		}

		public static bool operator !=(LocalizableText left, LocalizableText right)
		{
			return !Equals(left, right);
		}
	}
}
