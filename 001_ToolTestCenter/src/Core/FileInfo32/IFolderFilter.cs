/*
 * Decides, for one folder, whether a file search should enter it.
 */
namespace Tool.TestCenter.Core.FileInfo32
{
    public interface IFolderFilter
    {
        bool SearchFolder(FastFileInfo folder);
    }
}
