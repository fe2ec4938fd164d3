namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// Represents an action to be done using the  OPC-Server
    /// </summary>
    public abstract class OPCAction
    {
        /// <summary>
        /// TagName
        /// </summary>
        public string TagName { get; private set; }

        /// <inheritdoc />
        protected OPCAction(string tagName)
        {
            // Set once, it names the tag that every derived action targets.
            TagName = tagName;
        }
    }

    
}
