/*
 * Shows the native Windows open or save file dialog through Comdlg32, returns the chosen path, and
 * exposes the foreground window handle. SelectFile fills a marshalled OPENFILENAME structure from
 * a combined start path, a pipe-separated filter and a default extension. The structure's field
 * order and size must match the native layout.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.IO;

namespace CALREFEN.UI
{
    public class Win32UiExtensions : IWin32UiExtensions
    {
        #region Imports
        [ DllImport ("Comdlg32.dll", CharSet = CharSet.Auto)]
        // ReSharper disable once InconsistentNaming
        private static extern bool GetOpenFileName ([In, Out] OpenFileName ofn);
        [ DllImport ( "Comdlg32.dll", CharSet=CharSet.Auto)]
        // ReSharper disable once InconsistentNaming
        private static extern bool GetSaveFileName ([ In, Out ] OpenFileName ofn);
        
        [DllImport("user32.dll")]
        private static extern int MessageBox(IntPtr hWnd, string text, string caption, int type);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr GetParent(IntPtr hWnd);
 
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        #endregion Imports

        #region Public methods

        public string SelectFile(string title, string filter, string startDirAndDefaultName, string defExt, bool open, IntPtr parent)
        {
            var openFileName = new OpenFileName();
            // The dialog functions use structSize to recognise the structure layout, so it must
            // equal the marshalled size of the class.
            openFileName.structSize = Marshal.SizeOf (openFileName);
            openFileName.dlgOwner = parent;

            var startDir = !string.IsNullOrEmpty (startDirAndDefaultName) ? Path.GetDirectoryName (startDirAndDefaultName) : null;
            if (!string.IsNullOrEmpty (startDir))
            {
                openFileName.initialDir = startDir;
            }
            
            var defaultFileName = !string.IsNullOrEmpty(startDirAndDefaultName) ? Path.GetFileName(startDirAndDefaultName) : null;
            // The dialog writes the chosen path into this 260-character buffer, and maxFile tells
            // it the capacity. A default name longer than 260 characters is not cut, so the buffer
            // grows to that length.
            openFileName.file = string.IsNullOrEmpty (defaultFileName) ? new string ( new char[260] ) : defaultFileName.PadRight (260, '\0');
            // Pipes become NULs, so "Text|*.txt|All|*.*" becomes "Text\0*.txt\0All\0*.*\0". The
            // marshaller's own terminator then supplies the double NUL the API expects.
            openFileName.filter = filter != null ? filter.Replace ('|', '\0') + "\0" : null;
            openFileName.title = title;
            openFileName.defExt = defExt;
            openFileName.maxFile = openFileName.file.Length;
            // OFN_EXPLORER is always set; opening adds OFN_FILEMUSTEXIST and OFN_PATHMUSTEXIST,
            // and saving adds OFN_OVERWRITEPROMPT.
            openFileName.flags = 0x00800000 + (open ? (0x00001000 + 0x00000800) : (0x00000002));
            // Both functions return false when the user cancels or the dialog fails, which
            // SelectFile reports as null.
            if (!(open ? GetOpenFileName (openFileName) : GetSaveFileName (openFileName)))
            {
                return null;
            }
          
            return openFileName.file;
        }

        IntPtr IWin32UiExtensions.GetForegroundWindow()
        {
            return GetForegroundWindow();
        }
        #endregion Public methods

        #region Private classes

        /// <summary>
        /// Sequential layout with the Auto charset mirrors OPENFILENAME field for field.
        /// Reordering, removing or retyping any field, including the reserved trailing ones, breaks
        /// the native call.
        /// </summary>
        [ StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class OpenFileName
        {
// ReSharper disable FieldCanBeMadeReadOnly.Local
            public int structSize = 0;
            public IntPtr dlgOwner = IntPtr.Zero;
            public IntPtr instance = IntPtr.Zero;
            public string filter = null;
            public string customFilter = null;
            public int maxCustFilter = 0;
            public int filterIndex = 0;
            public string file = null;
            public int maxFile = 0;
            public string fileTitle = null;
            public int maxFileTitle = 0;
            public string initialDir = null;
            public string title = null;
            public int flags = 0;
            public short fileOffset = 0;
            public short fileExtension = 0;
            public string defExt = null;
            public IntPtr custData = IntPtr.Zero;
            public IntPtr hook = IntPtr.Zero;
            public string templateName = null;
            public IntPtr reservedPtr = IntPtr.Zero;
            public int reservedInt = 0;
            public int flagsEx = 0;
        // ReSharper restore FieldCanBeMadeReadOnly.Local
        }
        #endregion Private classes
    }
    
}
