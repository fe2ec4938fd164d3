namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// Represents an unregister action
    /// </summary>
    public class OPCUnregisterAction : OPCAction
    {
        /// <inheritdoc />
        public OPCUnregisterAction(string tagName) : base(tagName) { }
    }

    
}
