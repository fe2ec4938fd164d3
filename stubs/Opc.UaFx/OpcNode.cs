// Stand-in for the OPC UA framework (not served): the node tree a server holds in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.UaFx
{
	[Flags]
	public enum OpcNodeCategory
	{
		Object = 1,
		Variable = 2,
		Method = 4
	}

	[Flags]
	public enum OpcAccessLevel
	{
		None = 0,
		CurrentRead = 1,
		CurrentWrite = 2
	}

	public enum OpcAttribute
	{
		Value,
		DataType,
		ArrayDimensions,
		AccessLevel
	}

	/// <summary>
	/// Built-in data types, numbered as their standard data type node ids.
	/// </summary>
	public enum OpcDataType
	{
		Null = 0,
		Boolean = 1,
		SByte = 2,
		Byte = 3,
		Int16 = 4,
		UInt16 = 5,
		Int32 = 6,
		UInt32 = 7,
		Int64 = 8,
		UInt64 = 9,
		Float = 10,
		Double = 11,
		String = 12,
		DateTime = 13,
		Guid = 14,
		ByteString = 15,
		XmlElement = 16,
		NodeId = 17,
		ExpandedNodeId = 18,
		StatusCode = 19,
		QualifiedName = 20,
		LocalizedText = 21,
		ExtensionObject = 22,
		DataValue = 23,
		Variant = 24,
		DiagnosticInfo = 25,
		Number = 26,
		Integer = 27,
		UInteger = 28,
		Enumeration = 29
	}

	/// <summary>
	/// These codes are numbered 0 to 4 here. The standard codes are 32-bit values that carry
	/// severity bits, so converting a code to a number gives other results than in the framework.
	/// </summary>
	public enum OpcStatusCode
	{
		Good = 0,
		BadNodeIdUnknown,
		BadNodeIdExists,
		BadNodeIdRejected,
		BadNotWritable
	}

	public sealed class OpcStatus
	{
		public OpcStatus(OpcStatusCode code, string description = null)
		{
			Code = code;
			Description = description ?? code.ToString();
		}

		public OpcStatusCode Code { get; }

		public string Description { get; }

		public bool IsGood => Code == OpcStatusCode.Good;

		public bool IsBad => !IsGood;
	}

	public sealed class OpcValue
	{
		public OpcValue(object value)
		{
			Value = value;
		}

		public object Value { get; }

		public T As<T>(T defaultValue) => Value is T value ? value : defaultValue;
	}

	public class OpcContext
	{
	}

	public sealed class OpcVariableValue<T>
	{
		public OpcVariableValue(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}

	public sealed class OpcWriteVariableValueContext : OpcContext
	{
		internal OpcWriteVariableValueContext(IOpcNode node)
		{
			Node = node;
		}

		public IOpcNode Node { get; }
	}

	public delegate OpcVariableValue<object> OpcWriteVariableValueCallback(OpcWriteVariableValueContext context, OpcVariableValue<object> value);

	public interface IOpcNode
	{
		OpcNodeId Id { get; }

		OpcName Name { get; }

		OpcText DisplayName { get; }

		IOpcNode Parent { get; }

		OpcNodeCategory Category { get; }

		IEnumerable<IOpcNode> Children(OpcContext context = null);
	}

	/// <summary>
	/// A node joins its parent's children when it is made. Without an id it takes the parent's id
	/// and its own name, joined by a dot.
	/// </summary>
	public abstract class OpcNode : IOpcNode
	{
		private readonly List<IOpcNode> _children = new List<IOpcNode>();

		protected OpcNode(IOpcNode parent, OpcName name, OpcNodeId id)
		{
			Parent = parent;
			Name = name;
			DisplayName = name?.Value;
			Id = id ?? new OpcNodeId(parent == null || parent.Id == OpcObjectTypes.ObjectsFolder ? name.Value : parent.Id.ValueAsString + "." + name.Value,
				name.Namespace ?? OpcNamespace.Registered.FirstOrDefault(x => x.Index == (parent?.Id.NamespaceIndex ?? 0)));
			(parent as OpcNode)?.AddChild(this);
		}

		public OpcNodeId Id { get; }

		public OpcName Name { get; }

		public OpcText DisplayName { get; }

		public IOpcNode Parent { get; }

		public abstract OpcNodeCategory Category { get; }

		public IEnumerable<IOpcNode> Children(OpcContext context = null)
		{
			lock (_children)
			{
				return _children.ToList();
			}
		}

		internal void AddChild(IOpcNode node)
		{
			lock (_children)
			{
				if (!_children.Contains(node))
				{
					_children.Add(node);
				}
			}
		}

		internal void RemoveChild(IOpcNode node)
		{
			lock (_children)
			{
				_children.Remove(node);
			}
		}

		internal IEnumerable<IOpcNode> Descendants()
		{
			return Children().SelectMany(x => new[] { x }.Concat((x as OpcNode)?.Descendants() ?? Enumerable.Empty<IOpcNode>()));
		}

		/// <summary>
		/// Publishes the node's current state to the subscribed clients.
		/// </summary>
		public virtual void ApplyChanges(OpcContext context, bool recursive = false)
		{
			if (recursive)
			{
				foreach (var child in Children().OfType<OpcNode>())
				{
					child.ApplyChanges(context, true);
				}
			}
		}
	}

	public class OpcFolderNode : OpcNode
	{
		public OpcFolderNode(OpcName name) : base(null, name, null)
		{
		}

		public OpcFolderNode(OpcName name, OpcNodeId id) : base(null, name, id)
		{
		}

		public OpcFolderNode(IOpcNode parent, OpcName name) : base(parent, name, null)
		{
		}

		public OpcFolderNode(IOpcNode parent, OpcName name, OpcNodeId id) : base(parent, name, id)
		{
		}

		public override OpcNodeCategory Category => OpcNodeCategory.Object;
	}

	public class OpcMethodNode : OpcNode
	{
		private readonly Delegate _callback;

		public OpcMethodNode(IOpcNode parent, OpcName name, Delegate callback) : base(parent, name, null)
		{
			_callback = callback;
		}

		public override OpcNodeCategory Category => OpcNodeCategory.Method;

		internal object Invoke(params object[] arguments) => _callback.DynamicInvoke(arguments);
	}

	/// <summary>
	/// A variable; a client write passes through WriteVariableValueCallback, which decides the
	/// value stored.
	/// </summary>
	public class OpcDataVariableNode : OpcNode
	{
		public OpcDataVariableNode(IOpcNode parent, OpcName name) : base(parent, name, null)
		{
		}

		public OpcDataVariableNode(IOpcNode parent, OpcName name, OpcNodeId id) : base(parent, name, id)
		{
		}

		internal event Action<OpcDataVariableNode> Changed;

		public override OpcNodeCategory Category => OpcNodeCategory.Variable;

		public object Value { get; set; }

		public OpcDataType DataType { get; set; } = OpcDataType.Variant;

		/// <summary>
		/// -1 for a scalar, 1 for a one-dimensional array.
		/// </summary>
		public int ValueRank { get; set; } = -1;

		public OpcAccessLevel AccessLevel { get; set; } = OpcAccessLevel.CurrentRead | OpcAccessLevel.CurrentWrite;

		public OpcStatus Status { get; } = new OpcStatus(OpcStatusCode.Good);

		public OpcWriteVariableValueCallback WriteVariableValueCallback { get; set; }

		public override void ApplyChanges(OpcContext context, bool recursive = false)
		{
			Changed?.Invoke(this);
			base.ApplyChanges(context, recursive);
		}

		internal OpcStatus WriteFromClient(object value)
		{
			if (!AccessLevel.HasFlag(OpcAccessLevel.CurrentWrite))
			{
				return new OpcStatus(OpcStatusCode.BadNotWritable);
			}

			Value = WriteVariableValueCallback != null
				? WriteVariableValueCallback(new OpcWriteVariableValueContext(this), new OpcVariableValue<object>(value)).Value
				: value;
			ApplyChanges(null);
			return new OpcStatus(OpcStatusCode.Good);
		}

		internal object ReadAttribute(OpcAttribute attribute)
		{
			switch (attribute)
			{
				case OpcAttribute.DataType:
					return new OpcNodeId((uint)DataType);
				case OpcAttribute.ArrayDimensions:
					return ValueRank == 1 ? new uint[] { 0 } : null;
				case OpcAttribute.AccessLevel:
					return AccessLevel;
				default:
					return Value;
			}
		}

		/// <summary>
		/// In this stub, byte[] maps to Byte with ValueRank 1, while OPC UA and the framework treat
		/// byte[] as a ByteString scalar.
		/// </summary>
		internal static OpcDataType DataTypeOf(Type type)
		{
			var element = type.IsArray ? type.GetElementType() : type;
			if (element == typeof(bool)) return OpcDataType.Boolean;
			if (element == typeof(sbyte)) return OpcDataType.SByte;
			if (element == typeof(byte)) return OpcDataType.Byte;
			if (element == typeof(short)) return OpcDataType.Int16;
			if (element == typeof(ushort)) return OpcDataType.UInt16;
			if (element == typeof(int)) return OpcDataType.Int32;
			if (element == typeof(uint)) return OpcDataType.UInt32;
			if (element == typeof(long)) return OpcDataType.Int64;
			if (element == typeof(ulong)) return OpcDataType.UInt64;
			if (element == typeof(float)) return OpcDataType.Float;
			if (element == typeof(double)) return OpcDataType.Double;
			if (element == typeof(string)) return OpcDataType.String;
			if (element == typeof(DateTime)) return OpcDataType.DateTime;
			if (element == typeof(Guid)) return OpcDataType.Guid;
			return OpcDataType.Variant;
		}
	}

	public class OpcDataVariableNode<T> : OpcDataVariableNode
	{
		public OpcDataVariableNode(OpcName name, OpcNodeId id, T value) : this(null, name, id, value)
		{
		}

		public OpcDataVariableNode(IOpcNode parent, OpcName name) : this(parent, name, null, default(T))
		{
		}

		public OpcDataVariableNode(IOpcNode parent, OpcName name, T value) : this(parent, name, null, value)
		{
		}

		public OpcDataVariableNode(IOpcNode parent, OpcName name, OpcNodeId id, T value) : base(parent, name, id)
		{
			Value = value;
			DataType = DataTypeOf(typeof(T));
			ValueRank = typeof(T).IsArray ? 1 : -1;
		}
	}

	public class OpcAnalogItemNode : OpcDataVariableNode
	{
		public OpcAnalogItemNode(IOpcNode parent, OpcName name) : base(parent, name)
		{
		}

		/// <summary>
		/// The unit is only stored on the node here and no EngineeringUnits property child is
		/// created, so browsing the item shows none, unlike an analog item in the framework.
		/// </summary>
		public OpcEngineeringUnitInfo EngineeringUnit { get; set; }
	}

	public sealed class OpcEngineeringUnitInfo
	{
		public OpcEngineeringUnitInfo(int unitId, string displayName, string description)
		{
			UnitId = unitId;
			DisplayName = displayName;
			Description = description;
		}

		public int UnitId { get; }

		public string DisplayName { get; }

		public string Description { get; }
	}

	public class OpcPropertyNode : OpcDataVariableNode
	{
		public OpcPropertyNode(IOpcNode parent, OpcName name) : base(parent, name)
		{
		}

		public OpcPropertyNode(IOpcNode parent, OpcName name, object value) : base(parent, name)
		{
			Value = value;
		}
	}

	public class OpcPropertyNode<T> : OpcPropertyNode
	{
		public OpcPropertyNode(IOpcNode parent, OpcName name) : this(parent, name, default(T))
		{
		}

		public OpcPropertyNode(IOpcNode parent, OpcName name, T value) : base(parent, name, value)
		{
			DataType = DataTypeOf(typeof(T));
			ValueRank = typeof(T).IsArray ? 1 : -1;
		}
	}

	public sealed class OpcNodeReference
	{
		private OpcNodeReference(OpcNodeId targetId)
		{
			TargetId = targetId;
		}

		public OpcNodeId TargetId { get; }

		public static OpcNodeReference To(OpcNodeId targetId) => new OpcNodeReference(targetId);
	}

	/// <summary>
	/// The nodes a node manager hands over at start, each with the id of its parent.
	/// </summary>
	public sealed class OpcNodeReferenceCollection
	{
		internal List<(IOpcNode Node, OpcNodeId ParentId)> Items { get; } = new List<(IOpcNode, OpcNodeId)>();

		public void Add(IOpcNode node, OpcNodeId parentId)
		{
			Items.Add((node, parentId));
		}
	}

	public sealed class OpcAttributeInfo
	{
		internal OpcAttributeInfo(object value)
		{
			Value = new OpcValue(value);
		}

		public OpcValue Value { get; }
	}

	/// <summary>
	/// A client's view of a server node.
	/// </summary>
	public sealed class OpcNodeInfo
	{
		private readonly IOpcNode _node;

		internal OpcNodeInfo(IOpcNode node)
		{
			_node = node;
		}

		public OpcNodeId NodeId => _node.Id;

		public OpcName Name => _node.Name;

		public OpcText DisplayName => _node.DisplayName;

		public OpcNodeCategory Category => _node.Category;

		public OpcAttributeInfo Attribute(OpcAttribute attribute)
		{
			return _node is OpcDataVariableNode variable ? new OpcAttributeInfo(variable.ReadAttribute(attribute)) : null;
		}

		public IEnumerable<OpcNodeInfo> Children() => _node.Children().Select(x => new OpcNodeInfo(x));

		public IEnumerable<OpcNodeInfo> Parents() => _node.Parent == null ? Enumerable.Empty<OpcNodeInfo>() : new[] { new OpcNodeInfo(_node.Parent) };
	}
}
