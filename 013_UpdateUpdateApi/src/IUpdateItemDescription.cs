/*
 * Describes an update item by name, display name and integer version.
 */
namespace Update.UpdateApi
{
    public interface IUpdateItemDescription
    {
        string Name { get; }

        string DisplayName { get; }

        int Version { get; }
    }
}
