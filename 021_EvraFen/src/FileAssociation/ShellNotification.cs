/*
 * Tells the Windows shell that file associations have changed by calling SHChangeNotify in shell32
 * with the association-changed event. The two enums hold the shell's event and flag values, and
 * only one value from each is passed.
 */
using System;
using System.Runtime.InteropServices;

namespace EvraFen.FileAssociation
{
    internal class ShellNotification
    {
        /// <summary>
        /// Event identifiers for wEventId; they are marked as flags so they can be combined, though
        /// NotifyOfChange sends only SHCNE_ASSOCCHANGED.
        /// </summary>
        [Flags]
        enum ShellChangeNotificationEvents : uint
        {
            SHCNE_RENAMEITEM = 0x00000001,
            SHCNE_CREATE = 0x00000002,
            SHCNE_DELETE = 0x00000004,
            SHCNE_MKDIR = 0x00000008,
            SHCNE_RMDIR = 0x00000010,
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040,
            SHCNE_DRIVEREMOVED = 0x00000080,
            SHCNE_DRIVEADD = 0x00000100,
            SHCNE_NETSHARE = 0x00000200,
            SHCNE_NETUNSHARE = 0x00000400,
            SHCNE_ATTRIBUTES = 0x00000800,
            SHCNE_UPDATEDIR = 0x00001000,
            SHCNE_UPDATEITEM = 0x00002000,
            SHCNE_SERVERDISCONNECT = 0x00004000,
            SHCNE_UPDATEIMAGE = 0x00008000,
            SHCNE_DRIVEADDGUI = 0x00010000,
            SHCNE_RENAMEFOLDER = 0x00020000,
            SHCNE_FREESPACE = 0x00040000,
            SHCNE_EXTENDED_EVENT = 0x04000000,
            SHCNE_ASSOCCHANGED = 0x08000000,
            SHCNE_DISKEVENTS = 0x0002381F,
            SHCNE_GLOBALEVENTS = 0x0C0581E0,
            SHCNE_ALLEVENTS = 0x7FFFFFFF,
            SHCNE_INTERRUPT = 0x80000000
        }

        /// <summary>
        /// Values for uFlags: the low byte (SHCNF_TYPE mask) says how dwItem1 and dwItem2 are read,
        /// and the flush bits control whether the call waits.
        /// </summary>
        enum ShellChangeNotificationFlags
        {
            SHCNF_IDLIST = 0x0000,
            SHCNF_PATHA = 0x0001,
            SHCNF_PRINTERA = 0x0002,
            SHCNF_DWORD = 0x0003,
            SHCNF_PATHW = 0x0005,
            SHCNF_PRINTERW = 0x0006,
            SHCNF_TYPE = 0x00FF,
            SHCNF_FLUSH = 0x1000,
            SHCNF_FLUSHNOWAIT = 0x2000
        }

        /// <summary>
        /// Native shell32 entry point; both item pointers are passed as zero here.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(
                uint wEventId,
                uint uFlags,
                IntPtr dwItem1,
                IntPtr dwItem2);

        /// <summary>
        /// Sends SHCNE_ASSOCCHANGED with no items and SHCNF_FLUSHNOWAIT, so the call returns
        /// without waiting for the shell to finish processing the notification.
        /// </summary>
        public static void NotifyOfChange()
        {
            SHChangeNotify(
                (uint)ShellChangeNotificationEvents.SHCNE_ASSOCCHANGED,
                (uint)ShellChangeNotificationFlags.SHCNF_FLUSHNOWAIT,
                IntPtr.Zero,
                IntPtr.Zero);
        }
    }
}
