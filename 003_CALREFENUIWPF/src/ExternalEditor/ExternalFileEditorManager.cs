using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.ExternalEditor
{
    /// <summary>
    /// Manager for various external file editors.
    /// </summary>
    public static class ExternalFileEditorManager
    {
        /// <summary>
        /// Registers an editor for the given file type.
        /// </summary>
        public static void RegisterEditor(string fileType, IExternalFileEditor editor)
            => _registeredEditors[fileType] = editor;

        /// <summary>
        /// Unregisters the editor for the given file type.
        /// </summary>
        public static bool UnregisterEditor(string fileType)
            => _registeredEditors.Remove(fileType);

        /// <summary>
        /// Gets the editor for the specified file type, or <see langword="null"/> if no editor is registered for this file type.
        /// </summary>
        public static IExternalFileEditor GetEditor(string fileType)
        {
            return _registeredEditors.TryGetValue(fileType, out var editor) ? editor : null;
        }

        /// <summary>
        /// Returns a value indicating whether an editor is registered for the file type and supports returning new file data.
        /// </summary>
        public static bool CanFileNew(string fileType)
        {
            // A second request is refused while an editor session is open, because only one
            // completion source is kept for the whole manager.
            return !_isEditorOpen && fileType != null && _registeredEditors.TryGetValue(fileType, out var editor) && editor.SupportsGetNewFileData();
        }

        /// <summary>
        /// Returns a value indicating whether an editor is registered for the file type and can open an existing file.
        /// </summary>
        public static bool CanEditFile(string fileType)
        {
            return !_isEditorOpen && fileType != null && _registeredEditors.TryGetValue(fileType, out var editor) && editor.CanOpen();
        }

        /// <summary>
        /// Creates a new file by using the editor for the given file type and returns a task that provides either the created <see cref="NamedByteData"/>, or <see langword="null"/> if the user cancelled.
        /// </summary>
        /// <param name="fileType">the file type</param>
        /// <param name="dialogHost">the dialog host to use for dialog presentation</param>
        /// <param name="role">the role to use for dialog presentation oriented towards a generic file</param>
        public static Task<NamedByteData> FileNew(string fileType, MessageDialogHostViewModel dialogHost, string role)
        {
            // The open flag and the completion source are set only after this check, so a refused
            // call leaves an active session untouched.
            if (!CanFileNew(fileType))
                throw new InvalidOperationException("Cannot create new file.");
            _isEditorOpen = true;
            _taskCompletionSource = new TaskCompletionSource<NamedByteData>();
            dialogHost.ShowAddNewNameInputDialog(
                MessageDialogCommonSymbol.New,
                $"New{role}Dialog_Caption".ToLocalizableText(),
                $"New{role}Dialog_Message".ToLocalizableText(),
                name =>
                    {
                        // This runs after the user confirms a name; a cancelled name dialog
                        // completes the task with null through the cancel callback instead.
                        GetEditor(fileType).GetNewFileData(out var content, out var fileExtension);
                        name = FileSystemUtility.RemoveInvalidFilePathCharacters(name, "");
                        // The extension is appended only when the sanitized name does not already
                        // end with it, ignoring case. For example, "Report" with extension "txt"
                        // becomes "Report.txt", while "report.TXT" stays as it is.
                        if (fileExtension != null && !name.EndsWith(fileExtension, StringComparison.InvariantCultureIgnoreCase))
                            name = name + "." + fileExtension;
                        EditFileInternal(fileType, dialogHost, new NamedByteData(name, content));
                    },
                $"New{role}Dialog_SuggestedName".Localize(),
                Enumerable.Empty<string>(),
                allowEmptyName: false,
                cancelAction: () => FinishNewOrEdit(null));
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Edits the specified file by using the editor for the given file type and returns a task that provides either the created <see cref="NamedByteData"/> when the user saved, or <see langword="null"/> if the file was not changed or the user cancelled.
        /// </summary>
        /// <param name="fileType">the file type</param>
        /// <param name="dialogHost">the dialog host to use for dialog presentation</param>
        /// <param name="data">the original file data</param>
        public static Task<NamedByteData> EditFile(string fileType, MessageDialogHostViewModel dialogHost, NamedByteData data)
        {
            if (!CanEditFile(fileType))
                throw new InvalidOperationException("Cannot edit file.");
            _isEditorOpen = true;
            _taskCompletionSource = new TaskCompletionSource<NamedByteData>();
            // The task returned below completes only when FinishNewOrEdit runs, either after the
            // editor exits or when an error occurs.
            EditFileInternal(fileType, dialogHost, data);
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// This writes the data to a fresh temporary folder, blocks in the busy dialog until the
        /// editor returns, and reports changed content only when the file's write time moved.
        /// </summary>
        private static void EditFileInternal(string fileType, MessageDialogHostViewModel dialogHost, NamedByteData data)
        {
            var editor = GetEditor(fileType);
            // This is set by the busy dialog's cancel action, which may run while Open is still
            // blocking, so a cancelled session reports null even if the file changed.
            bool cancelled = false;
            dialogHost.ShowBusyDialog(
                "ExternalFileEditorManager_BusyDialog_Caption".ToLocalizableText(),
                "ExternalFileEditorManager_BusyDialog_Message".ToLocalizableText(),
                () =>
                    {
                        try
                        {
                            // A GUID gives each session its own folder name. Base64 of 16 bytes
                            // ends in "==", which is trimmed off.
                            var directoryName = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
                            var tempPath = Path.Combine(FileSystemUtility.GetTempDir(), directoryName);
                            Directory.CreateDirectory(tempPath);
                            // The file keeps its own name inside the folder so the editor sees a
                            // familiar file name; invalid path characters are replaced with "_".
                            var filePath = Path.Combine(tempPath, FileSystemUtility.RemoveInvalidFilePathCharacters(data.Name, "_"));
                            CalrefenFile.WriteAllBytes(filePath, data.GetData());
                            // Change detection depends only on the last write time, so saving
                            // identical bytes still counts as a change, while an edit that keeps
                            // the timestamp does not.
                            var originalLastWriteTimeUtc = new FileInfo(filePath).LastWriteTimeUtc;
                            try
                            {
                                editor.Open(filePath);
                                var newLastWriteTimeUtc = new FileInfo(filePath).LastWriteTimeUtc;
                                FinishNewOrEdit(
                                    !cancelled && originalLastWriteTimeUtc != newLastWriteTimeUtc ?
                                    new NamedByteData(data.Name, CalrefenFile.ReadAllBytes(filePath)) : null);
                            }
                            finally
                            {
                                // The temporary folder is deleted whether or not the editor
                                // succeeded; a failure while deleting reaches the catch below
                                // after the result has already been set.
                                Directory.Delete(tempPath, recursive: true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The task is completed with null before the error dialog appears, so
                            // callers are not left waiting. TrySetResult avoids a second
                            // completion if the result was already set.
                            FinishNewOrEdit(null);
                            Logger.Error(ex);
                            dialogHost.ShowDialog(
                                MessageDialogStyle.Affirmative,
                                "ExternalFileEditorManager_ErrorDialog_Caption".ToLocalizableText(),
                                new LocalizableText("ExternalFileEditorManager_ErrorDialog_Message {0:Exception}", ex.Message),
                                new[]{new MessageDialogButtonViewModel("OK".Localize(), isDefault: true, isCancel: true)});
                        }
                        return cancelled;
                    },
                () =>
                    {
                        cancelled = true;
                        editor.ForceClose();
                    });
        }

        /// <summary>
        /// This clears the open flag and the stored source so a new session can start. The result
        /// always goes to the source that is current at this moment.
        /// </summary>
        private static void FinishNewOrEdit(NamedByteData result)
        {
            _isEditorOpen = false;
            _taskCompletionSource?.TrySetResult(result);
            _taskCompletionSource = null;
        }

        private static readonly Dictionary<string, IExternalFileEditor> _registeredEditors = new();
        private static bool _isEditorOpen;
        private static TaskCompletionSource<NamedByteData> _taskCompletionSource;
    }
}
