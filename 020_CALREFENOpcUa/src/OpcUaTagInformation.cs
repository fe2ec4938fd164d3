/*
 * Describes one OPC UA variable node as a selectable tag, with an identifier string, a dotted path
 * name, a CLR data type and an access type. It can be built either from browsed node info or from
 * a data variable node. Both constructors derive the data type with ToType and grant Full access
 * only when the node is writable and that type converts back to something other than Variant.
 * Static helpers split an optional leading namespace index such as "2:" off a tag name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Opc.UaFx;
using Opc.UaFx.Client;

namespace CALREFEN.Opc.Ua
{
    internal class OpcUaTagInformation : ITagInformation
    {
        /// <summary>
        /// Group 1 is an optional leading run of digits ending in a colon, and group 2 is the rest.
        /// Because group 2 may be empty, every string matches from its start. For "2:Motor.Speed"
        /// group 1 is "2:", and for "Motor" it is empty.
        /// </summary>
        private static readonly Regex NamespaceRegex = new Regex("(\\d+[:])?(.*)");

        public string Id { get; }

        public string Name { get; private set; }

        public bool CanSelect => true;

        public Type DataType { get; } = typeof(object);

        public TagAccessType AccessType { get; }

        public OpcUaNodeType NodeType { get; }

        public OpcUaTagInformation(OpcNodeInfo nodeInfo, OpcUaTagInformation parent = null)
        {
            this.Id = nodeInfo.NodeId.ToString(OpcNodeIdFormat.Identifier);
            this.Name = parent != null ? string.Format("{0}.{1}", parent.Name, nodeInfo.DisplayName) : (string)nodeInfo.DisplayName;

            var typeId = nodeInfo.Attribute(OpcAttribute.DataType)?.Value?.Value;
            // Only an ArrayDimensions value that is a uint[] with exactly one entry counts as an
            // array. A missing attribute or several dimensions leave isArray false.
            var isArray = nodeInfo.Attribute(OpcAttribute.ArrayDimensions)?.Value?.Value is uint[] lengths && lengths.Length == 1;

            if (typeId is OpcNodeId nodeId && nodeId.Value is uint nativeDataTypeId)
            {
                var nativeDataType = (OpcDataType)nativeDataTypeId;
                this.DataType = nativeDataType.ToType(isArray);
            }
            // True when the derived type has a CLR mapping. A type that stayed object maps to
            // Variant, so a ByteString node, for example, gets only Read access even if it is
            // writable.
            var isReadable = OpcUaExtensions.ToOpcDataType(this.DataType, out _) != OpcDataType.Variant;

            var accessLevel = nodeInfo.Attribute(OpcAttribute.AccessLevel)?.Value?.As(OpcAccessLevel.None);
            this.AccessType = accessLevel?.HasFlag(OpcAccessLevel.CurrentWrite) == true && isReadable
                ? TagAccessType.Full
                : TagAccessType.Read;

            this.NodeType = OpcUaNodeType.Undefined;
        }

        public OpcUaTagInformation(OpcDataVariableNode node)
        {
            this.Id = node.Id.ToString(OpcNodeIdFormat.Identifier);
            var lstNodes = new List<IOpcNode> { node };
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                lstNodes.Add(parent);
            }
            lstNodes.Reverse();
            // The loop walks parents up to the root and the list is then reversed, so the name
            // reads root first, e.g. "Objects.Machine.Speed".
            this.Name = string.Join(".", lstNodes.Select(x => x.DisplayName));

            this.DataType = node.DataType.ToType(node.ValueRank == 1);
            var isReadable = OpcUaExtensions.ToOpcDataType(this.DataType, out _) != OpcDataType.Variant;
            this.AccessType = node.AccessLevel.HasFlag(OpcAccessLevel.CurrentWrite) && isReadable 
                ? TagAccessType.Full
                : TagAccessType.Read;

            this.NodeType = OpcUaNodeType.Undefined;
        }       

        public override string ToString()
        {
            return this.Id;
        }

        public static bool HasNamespaceInName(string tagName)
        {
            if (tagName == null)
            {
                return false;
            }

            var match = NamespaceRegex.Match(tagName);
            return match.Groups[1].Length > 0;
        }

        public static bool TryGetNamespaceIndex(string tagName, out int namespaceIndex)
        {
            namespaceIndex = 0;
            if (tagName == null)
            {
                return false;
            }

            var match = NamespaceRegex.Match(tagName);
            var namespaceString = match.Groups[1].Value?.TrimEnd(':');
            // A namespace index too large for int fails to parse, so the method returns false and
            // namespaceIndex is 0.
            return !string.IsNullOrEmpty(namespaceString) && int.TryParse(namespaceString, out namespaceIndex);
        }

        public static string GetNameWithoutNamespace(string tagName)
        {
            // Unlike the two helpers above, this one has no null check, so Regex.Match throws for
            // a null tagName.
            var match = NamespaceRegex.Match(tagName);
            return match.Groups[2].Value;
        }
    }
}
