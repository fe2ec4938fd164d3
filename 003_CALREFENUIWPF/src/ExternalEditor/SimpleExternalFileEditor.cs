using System.Diagnostics;
using System.IO;
using CALREFEN.Common.IO;

namespace CALREFEN.UI.WPF.ExternalEditor
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Implementation of <see cref="IExternalFileEditor"/> which can be used for a simple external editor application (e.g. Notepad).
    /// </summary>
    public class SimpleExternalFileEditor : IExternalFileEditor
    {
        /// <summary>
        /// Initializes a new instance of <see cref="SimpleExternalFileEditor"/>.
        /// </summary>
        /// <param name="editorPath">the full path to the editor application (an .exe file)</param>
        /// <param name="newFileContent">optional, the content of a new file</param>
        /// <param name="newFileExtension">optional, the file extension that should be used for a new file (without the leading '.' and without trailing '#')</param>
        public SimpleExternalFileEditor(string editorPath, byte[] newFileContent = null, string newFileExtension = null)
        {
            _editorPath = editorPath;
            _newFileContent = newFileContent;
            _newFileExtension = newFileExtension;
        }
        
        #region IExternalFileEditor
        /// <inheritdoc />
        public bool CanOpen()
        {
            return CalrefenFile.Exists(_editorPath);
        }

        /// <inheritdoc />
        public void Open(string file)
        {
            try
            {
                // The process is stored in a field so that ForceClose, called from another
                // callback, can reach it while WaitForExit blocks.
                _process = new Process();
                _process.StartInfo.FileName = _editorPath;
                // The path is quoted so that spaces in the temporary path stay a single argument.
                _process.StartInfo.Arguments = "\"" + file + "\"";
                _process.StartInfo.WorkingDirectory = Path.GetDirectoryName(_editorPath);
                _process.StartInfo.UseShellExecute = false;
                if (!_process.Start())
                    throw new System.Exception($"Could not start process '{_editorPath}'.");
                // This blocks until the editor exits; the manager reads the file only after this
                // returns.
                _process.WaitForExit();
            }
            finally
            {
                _process.Dispose();
                _process = null;
            }
        }

        /// <inheritdoc />
        public void ForceClose()
        {
            try
            {
                var process = _process;
                // The process is copied to a local first because Open may clear the field at any
                // moment. Any exception while closing it is swallowed.
                if (process == null || process.HasExited)
                    return;
                process.CloseMainWindow();
                // The process gets 250 ms to close its main window, for example to prompt for
                // saving, before it is killed.
                if (!process.WaitForExit(250))
                    process.Kill();
            }
            catch { }
        }

        /// <inheritdoc />
        public bool SupportsGetNewFileData()
        {
            // New files are supported only when content was given; the extension may still be
            // null, and then no extension is appended.
            return _newFileContent is not null;
        }

        /// <inheritdoc />
        public void GetNewFileData(out byte[] content, out string fileExtension)
        {
            content = _newFileContent;
            fileExtension = _newFileExtension;
        }
        #endregion

        private readonly string _editorPath;
        private readonly byte[] _newFileContent;
        private readonly string _newFileExtension;
        private Process _process;
    }
}
