namespace CALREFEN.Toolkit.Services.DataHistory
{
    /// <summary>
    /// The settings of a service that keeps its data in a database.
    /// </summary>
    public interface IDatabaseServiceProperties : IServiceProperties
    {
        string ConnectionString { get; set; }
    }
}
