namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// A configured connection to an OPC server.
    /// </summary>
    public interface IOPCLink : IOPCNodeService
    {
    }
}
