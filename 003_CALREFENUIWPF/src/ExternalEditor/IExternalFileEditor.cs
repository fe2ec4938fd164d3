/*
 * Contract for opening files in an outside editor, force-closing it and optionally retrieving new
 * content with an extension.
 */
namespace CALREFEN.UI.WPF.ExternalEditor;

public interface IExternalFileEditor
{
    bool CanOpen();
    void Open(string file);
    void ForceClose();
    bool SupportsGetNewFileData();
    void GetNewFileData(out byte[]? content, out string? fileExtension);
}
