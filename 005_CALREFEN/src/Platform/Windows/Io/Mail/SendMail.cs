using CALREFEN.Common.Logging;
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace CALREFEN.Platform.Windows.Io.Mail
{
    /// <summary>
    /// Windows only: MAPI32.DLL must be present, and strings are marshaled as ANSI, so characters
    /// outside the current code page may not survive.
    /// </summary>
    public static class SendMail
    {
        #region Structs, etc. Plus the external MAPI API call

        // Convenience values

        private const int MapiTo = 1;

        [DllImport("MAPI32.DLL", EntryPoint = "MAPISendMail", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(
          IntPtr session,
          IntPtr hwnd,
          MapiMessage message,
          int flags,
          int reserved);

        /// <summary>
        /// A class rather than a struct, so the marshaler passes it by reference, matching the
        /// pointer the native call takes. Field order and types must stay as declared to match the
        /// native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string Text;
            public string MessageType;
            public string DateReceived;
            public string ConversationID;
            public int Flags;
            public IntPtr Originator;
            public int RecipientsCount;
            public IntPtr Recipients;
            public int FileCount;
            public IntPtr Files;
        }
        [StructLayout(LayoutKind.Sequential)]
        private class MapiFileDesc
        {
            public int Reserved;
            public int Flags;
            public int Position = -1;
            public string Path;
            public string Name;
            public IntPtr Type;
        }
        [StructLayout(LayoutKind.Sequential)]
        private class MapiRecipDesc
        {
            public int Reserved;
            public int RecipClass;
            public string Name;
            public string Address;
            public int EIDSize;
            public IntPtr EntryID;
        }
        #endregion

        /// <summary>
        /// Send a mail, interactively (i.e. displaying a mail UI window with the message embedded)
        /// IN:
        ///     o (string) recipientName: display name of the recipient
        ///     o (string) recipientAddress: mail address of the recipient
        ///     o (string) subject: subject line of the mail
        ///     o (string) text: body text of the mail
        ///     o (string) fileName: optional path of a file to attach
        /// OUT:
        ///     o int   the result code of the MAPI call (0 on success)
        /// </summary>
        public static int SendInteractive(string recipientName, string recipientAddress, 
            string subject, string text, string fileName = null)
        {
            MapiMessage m = new MapiMessage();
            m.Subject = subject;
            m.Text = text;
            // Files and FileCount must agree: a null fileName gives IntPtr.Zero and a count of 0,
            // while any other value, even an empty string, gives one descriptor.
            m.Files = PrepareAttachment(fileName);
            m.FileCount = fileName != null ? 1 : 0;
            m.Recipients = PrepareRecipient(recipientName, recipientAddress);
            // PrepareRecipient builds exactly one descriptor, so this count must stay 1.
            m.RecipientsCount = 1;

            // MAPI_LOGON_UI | MAPI_DIALOG - show the UI  with values filled
            int r = MAPISendMail(IntPtr.Zero, IntPtr.Zero, m, (0x1 | 0x8), 0);

            // Results 0 and 1 are not logged; any other code is.
            if (r != 0 && r != MapiTo)
            {
                // The interactive mail function create its own error messages, so 
                // there is no need to repeat it. However, we do want it to show up
                // in the logging. (That is: when we're not sending this mail as part
                // of a log call (because this would cause us to go into an exception))

                Logger.Warning(nameof(SendMail), $"{nameof(SendInteractive)} failed with code {r}.\r\n" +
                                                 $"{nameof(recipientName)}    : '{recipientName}'\r\n" +
                                                 $"{nameof(recipientAddress)} : '{recipientAddress}'\r\n" +
                                                 $"{nameof(subject)}          : '{subject}\r\n" +
                                                 $"filename         : '{fileName}\r\n" +
                                                 $"text:\r\n{text}");
            }
            
            // Freed only after MAPISendMail returns, since the call reads these blocks.
            // FreeHGlobal on IntPtr.Zero does nothing, so the no-attachment case needs no check.
            Marshal.FreeHGlobal(m.Files);
            Marshal.FreeHGlobal(m.Recipients);

            return r;
        }
        #region Private helper functions
        private static IntPtr PrepareAttachment(string fileName)
        {
            if (fileName == null) return IntPtr.Zero;
            MapiFileDesc fileDesc = new MapiFileDesc();
            // Name is the bare file name shown for the attachment, while Path keeps the full path
            // the file is read from.
            fileDesc.Name = Path.GetFileName(fileName);
            fileDesc.Path = fileName;

            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
            Marshal.StructureToPtr(fileDesc, buffer, false);

            return buffer;
        }
        private static IntPtr PrepareRecipient(string recipientName, string recipientAddress)
        {
            MapiRecipDesc recipient = new MapiRecipDesc();
            recipient.Name = recipientName;
            recipient.Address = recipientAddress;
            recipient.RecipClass = MapiTo;

            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiRecipDesc)));
            Marshal.StructureToPtr(recipient, pointer, false);

            return pointer;
        }
        #endregion
    }
}
