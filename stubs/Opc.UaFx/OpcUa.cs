// Stand-in for the OPC UA stack's encodeable types (not served), which the framework builds on.
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
	/// <summary>
	/// Only a GUID identifier can be given here; the stack's NodeId also takes numeric, string and
	/// opaque identifiers and a namespace index.
	/// </summary>
	public sealed class NodeId
	{
		public NodeId(Guid identifier)
		{
			Identifier = identifier;
		}

		private NodeId()
		{
		}

		public static NodeId Null { get; } = new NodeId();

		public object Identifier { get; }
	}

	public sealed class ExpandedNodeId
	{
		public ExpandedNodeId(NodeId nodeId)
		{
			InnerNodeId = nodeId;
		}

		public NodeId InnerNodeId { get; }

		public static implicit operator ExpandedNodeId(NodeId nodeId) => new ExpandedNodeId(nodeId);
	}

	public interface IEncoder
	{
		void WriteDateTime(string fieldName, DateTime value);

		void WriteDoubleArray(string fieldName, IList<double> values);

		void WriteString(string fieldName, string value);
	}

	public interface IDecoder
	{
		DateTime ReadDateTime(string fieldName);

		IList<double> ReadDoubleArray(string fieldName);

		string ReadString(string fieldName);
	}

	public interface IEncodeable
	{
		ExpandedNodeId TypeId { get; }

		ExpandedNodeId BinaryEncodingId { get; }

		ExpandedNodeId XmlEncodingId { get; }

		void Encode(IEncoder encoder);

		void Decode(IDecoder decoder);

		bool IsEqual(IEncodeable encodeable);
	}

	public abstract class EncodeableObject : IEncodeable
	{
		public abstract ExpandedNodeId TypeId { get; }

		public abstract ExpandedNodeId BinaryEncodingId { get; }

		public abstract ExpandedNodeId XmlEncodingId { get; }

		public abstract void Encode(IEncoder encoder);

		public abstract void Decode(IDecoder decoder);

		public abstract bool IsEqual(IEncodeable encodeable);
	}
}
