// Stand-in for the OPC UA framework (not served): names, namespaces and node ids.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Opc.UaFx
{
	public sealed class OpcNamespace
	{
		/// <summary>
		/// One static table serves the whole process, so every stub server and client sees the same
		/// namespaces and indexes, whereas an OPC UA server keeps its own namespace table.
		/// </summary>
		private static readonly List<OpcNamespace> All = new List<OpcNamespace> { new OpcNamespace("http://opcfoundation.org/UA/", 0) };

		private OpcNamespace(string uri, int index)
		{
			Uri = uri;
			Index = index;
		}

		public string Uri { get; }

		public int Index { get; }

		internal static IEnumerable<OpcNamespace> Registered
		{
			get { lock (All) return All.ToList(); }
		}

		/// <summary>
		/// The first namespace registered gets index 2; index 1 is left to the server.
		/// </summary>
		public static OpcNamespace Get(string uri)
		{
			lock (All)
			{
				var found = All.FirstOrDefault(x => x.Uri == uri);
				if (found == null)
				{
					found = new OpcNamespace(uri, All.Count + 1);
					All.Add(found);
				}

				return found;
			}
		}
	}

	public sealed class OpcName
	{
		public OpcName(string value) : this(value, null)
		{
		}

		public OpcName(string value, OpcNamespace ns)
		{
			Value = value;
			Namespace = ns;
		}

		public string Value { get; }

		public OpcNamespace Namespace { get; }

		public bool IsNull => Value == null;

		public static implicit operator OpcName(string value) => new OpcName(value);

		public override string ToString() => Value;
	}

	public sealed class OpcText
	{
		public OpcText(string value)
		{
			Value = value;
		}

		public string Value { get; }

		public static implicit operator OpcText(string value) => new OpcText(value);

		public static implicit operator string(OpcText text) => text?.Value;

		public override string ToString() => Value;
	}

	public enum OpcNodeIdFormat
	{
		Identifier,
		NsiFormat,
		Path
	}

	/// <summary>
	/// A node id: a namespace index with a numeric, string or GUID identifier.
	/// </summary>
	public sealed class OpcNodeId : IEquatable<OpcNodeId>
	{
		/// <summary>
		/// Only the i, s and g identifier kinds match. An opaque id such as "b=..." or "ns=2;b=..."
		/// fails both patterns, so Parse keeps the whole text as a string identifier in namespace
		/// 0.
		/// </summary>
		private static readonly Regex NsiPattern = new Regex("^(?:ns=(\\d+);)?([isg])=(.*)$");
		private static readonly Regex PrefixPattern = new Regex("^(\\d+):(.*)$");

		private OpcNodeId(object value, int namespaceIndex, string originalString)
		{
			Value = value;
			NamespaceIndex = namespaceIndex;
			OriginalString = originalString ?? ToString();
		}

		public OpcNodeId(string value, OpcNamespace ns = null) : this(value, ns?.Index ?? 0, null)
		{
		}

		public OpcNodeId(uint value, OpcNamespace ns = null) : this(value, ns?.Index ?? 0, null)
		{
		}

		public object Value { get; }

		public int NamespaceIndex { get; }

		public string ValueAsString => Convert.ToString(Value, CultureInfo.InvariantCulture);

		/// <summary>
		/// The text the id was parsed from, else its default text.
		/// </summary>
		public string OriginalString { get; }

		/// <summary>
		/// Reads "ns=2;s=Name", "ns=0;i=85", "i=85", "2:Name" or a plain name (namespace 0).
		/// </summary>
		public static OpcNodeId Parse(string text)
		{
			var nsi = NsiPattern.Match(text);
			if (nsi.Success)
			{
				var index = nsi.Groups[1].Success ? int.Parse(nsi.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
				object value = nsi.Groups[2].Value switch
				{
					"i" => uint.Parse(nsi.Groups[3].Value, CultureInfo.InvariantCulture),
					"g" => Guid.Parse(nsi.Groups[3].Value),
					_ => nsi.Groups[3].Value
				};
				return new OpcNodeId(value, index, text);
			}

			var prefix = PrefixPattern.Match(text);
			return prefix.Success
				? new OpcNodeId(prefix.Groups[2].Value, int.Parse(prefix.Groups[1].Value, CultureInfo.InvariantCulture), text)
				: new OpcNodeId(text, 0, text);
		}

		public static implicit operator OpcNodeId(string text) => text == null ? null : Parse(text);

		public string ToString(OpcNodeIdFormat format)
		{
			switch (format)
			{
				case OpcNodeIdFormat.Identifier:
					return ValueAsString;
				case OpcNodeIdFormat.Path:
					return $"{NamespaceIndex}:{ValueAsString}";
				default:
					var kind = Value is uint ? "i" : Value is Guid ? "g" : "s";
					return $"ns={NamespaceIndex};{kind}={ValueAsString}";
			}
		}

		public override string ToString() => ToString(OpcNodeIdFormat.NsiFormat);

		public bool Equals(OpcNodeId other) => other is not null && other.NamespaceIndex == NamespaceIndex && Equals(other.Value, Value);

		public override bool Equals(object obj) => Equals(obj as OpcNodeId);

		public override int GetHashCode() => HashCode.Combine(NamespaceIndex, Value);

		public static bool operator ==(OpcNodeId first, OpcNodeId second) => first is null ? second is null : first.Equals(second);

		public static bool operator !=(OpcNodeId first, OpcNodeId second) => !(first == second);
	}

	public static class OpcObjectTypes
	{
		/// <summary>
		/// The standard Objects folder, i=85.
		/// </summary>
		public static OpcNodeId ObjectsFolder { get; } = new OpcNodeId(85u);
	}
}
