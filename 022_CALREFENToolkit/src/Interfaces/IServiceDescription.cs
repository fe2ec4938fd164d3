using Update.UpdateApi;

namespace CALREFEN.Toolkit.Interfaces
{
    /// <summary>
    /// Describes a service instance the user interface can connect to.
    /// </summary>
    public interface IServiceDescription
    {
        string Name { get; }

        string Description { get; }

        string ComputerName { get; }

        VersionInfo Version { get; }

        int ProtocolVersion { get; }

        bool IsInUse { get; }
    }
}
