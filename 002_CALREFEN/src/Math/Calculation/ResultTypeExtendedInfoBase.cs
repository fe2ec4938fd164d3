/*
 * Extra per-result-type details for complex and scalar results. They can be stored by data
 * contract and by XML, and both subclasses are registered on the base so a base-typed member
 * round-trips. They can also be stored in a hand-written binary form. In that form each subclass
 * writes a UInt32 format version first and then its fields in a fixed order. Its static Load reads
 * the version, reads the same fields in the same order, and throws for any other version. Clone
 * returns a new instance with the same property values.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Math.Calculation
{
	[Serializable]
	[DataContract]
	[KnownType(typeof(ResultTypeScalarExtendedInfo)), KnownType(typeof(ResultTypeComplexExtendedInfo))]
	[XmlInclude(typeof(ResultTypeScalarExtendedInfo)), XmlInclude(typeof(ResultTypeComplexExtendedInfo))]
	public abstract class ResultTypeExtendedInfoBase : ICloneable<ResultTypeExtendedInfoBase>
	{
		/// <summary>
		/// Implementations must write their version number first, because the matching static Load
		/// decides what to do from that leading UInt32.
		/// </summary>
		public abstract void Save(BinaryWriter writer);
		public abstract ResultTypeExtendedInfoBase Clone();
		object ICloneable.Clone() => Clone();
	}

	[Serializable]
	[DataContract]
	public class ResultTypeComplexExtendedInfo: ResultTypeExtendedInfoBase
	{
		/// <summary>
		/// Written as the first value by Save and compared by Load. If the field layout changes,
		/// this number must change with it, or older files would be read with the wrong layout.
		/// </summary>
		public const UInt32 BinaryFileVersion = 1;

		[DataMember(Name = nameof(RealLabel))]
		[XmlAttribute(nameof(RealLabel))]
		public String RealLabel { get; set; }

		[DataMember(Name = nameof(ImaginaryLabel))]
		[XmlAttribute(nameof(ImaginaryLabel))]
		public String ImaginaryLabel { get; set; }

		[DataMember(Name = nameof(MagnitudeLabel))]
		[XmlAttribute(nameof(MagnitudeLabel))]
		public String MagnitudeLabel { get; set; }

		[DataMember(Name = nameof(PhaseLabel))]
		[XmlAttribute(nameof(PhaseLabel))]
		public String PhaseLabel { get; set; }

		[DataMember(Name = nameof(IsPrimarilyPolar))]
		[XmlAttribute(nameof(IsPrimarilyPolar))]
		public Boolean IsPrimarilyPolar { get; set; }

		public override void Save(BinaryWriter writer)
		{
			writer.Write(BinaryFileVersion);
			// BinaryWriter.Write(string) throws on null, so all four labels must be set before
			// saving. Unlike the scalar variant, no empty-string fallback is applied here.
			writer.Write(RealLabel);
			writer.Write(ImaginaryLabel);
			writer.Write(MagnitudeLabel);
			writer.Write(PhaseLabel);
			writer.Write(IsPrimarilyPolar);
		}

		public static ResultTypeComplexExtendedInfo Load(BinaryReader reader)
		{
			// The reads must stay in exactly the order Save writes them, because the binary stream
			// has no field names. Any version other than 1 skips the reads and falls through to
			// the exception.
			if (reader.ReadUInt32() == BinaryFileVersion)
				return new ResultTypeComplexExtendedInfo
				{
					RealLabel = reader.ReadString(),
					ImaginaryLabel = reader.ReadString(),
					MagnitudeLabel = reader.ReadString(),
					PhaseLabel = reader.ReadString(),
					IsPrimarilyPolar = reader.ReadBoolean()
				};

			throw new InvalidDataException("Unsupported BinaryFileVersion of ComplexExtendedResultTypeInfo.");
		}

		/// <summary>
		/// A property-by-property copy. The labels are immutable strings and the flag is a value,
		/// so sharing them with the original is harmless.
		/// </summary>
		public override ResultTypeExtendedInfoBase Clone() => new ResultTypeComplexExtendedInfo
		{
			RealLabel = RealLabel,
			ImaginaryLabel = ImaginaryLabel,
			MagnitudeLabel = MagnitudeLabel,
			PhaseLabel = PhaseLabel,
			IsPrimarilyPolar = IsPrimarilyPolar
		};
	}

	[Serializable]
	[DataContract]
	public class ResultTypeScalarExtendedInfo: ResultTypeExtendedInfoBase
	{
		public const UInt32 BinaryFileVersion = 1;

		[DataMember(Name = nameof(SpectrumAnnotation))]
		[XmlAttribute(nameof(SpectrumAnnotation))]
		public SpectrumAnnotationFlags SpectrumAnnotation { get; set; }

		[DataMember(Name = nameof(AnnotatedSpectrum))]
		[XmlAttribute(nameof(AnnotatedSpectrum))]
		public String AnnotatedSpectrum { get; set; }

		public override void Save(BinaryWriter writer)
		{
			writer.Write(BinaryFileVersion);
			// The flags enum is stored as its Int32 value, and Load casts it back. Combined flags
			// survive the round trip as their summed bits.
			writer.Write((Int32)SpectrumAnnotation);
			// A null annotation is written as an empty string, so after a Save/Load round trip the
			// property reads "" rather than null.
			writer.Write(AnnotatedSpectrum ?? String.Empty);
		}

		public static ResultTypeScalarExtendedInfo Load(BinaryReader reader)
		{
			if (reader.ReadUInt32() == BinaryFileVersion)
				return new ResultTypeScalarExtendedInfo
				{
					SpectrumAnnotation = (SpectrumAnnotationFlags)reader.ReadInt32(),
					AnnotatedSpectrum = reader.ReadString()
				};
			throw new InvalidDataException("Unsupported BinaryFileVersion of ScalarExtendedResultTypeInfo.");
		}

		public override ResultTypeExtendedInfoBase Clone() => new ResultTypeScalarExtendedInfo
		{
			SpectrumAnnotation = SpectrumAnnotation,
			AnnotatedSpectrum = AnnotatedSpectrum
		};
	}
}
