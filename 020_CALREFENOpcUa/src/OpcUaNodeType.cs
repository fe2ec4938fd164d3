namespace CALREFEN.Opc.Ua
{
    /// <summary>
    /// Specifies the possible types of node.
    /// </summary>
    internal enum OpcUaNodeType
    {
        /// <summary>
        /// Undefined node type.
        /// </summary>
        Undefined,

        /// <summary>
        /// Object node.
        /// </summary>
        Object,

        /// <summary>
        /// Folder node.
        /// </summary>
        Folder,

        /// <summary>
        /// Variable node.
        /// </summary>
        Variable
    }
}
