using Microsoft.Win32;
using EvraFen.FileAssociation;
using System;

namespace EvraFen.Utilities
{
    /// <summary>
    /// Only static members; the class is abstract so it cannot be created. Writing under
    /// HKEY_CLASSES_ROOT usually needs administrator rights.
    /// </summary>
    public abstract class RegistrationUtility
    {
        /// <summary>
        ///     Creates the file association.
        /// </summary>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="commandString">The command string.</param>
        /// <param name="commandName">Name of the command.</param>
        /// <exception cref="Exception">
        ///     ERROR: Program association for file files not created!
        ///     or
        ///     ERROR: File association for file files not created!
        /// </exception>
        public static void CreateFileAssociation(string fileExtension, string commandString, string commandName)
        {
            // Remove any spaces from the command name because the registry really badly handles spaces...
            var fileAssociationInfo = new FileAssociationInfo(fileExtension);
            // Any existing association for the extension is removed first, so it is replaced, not
            // merged.
            if (fileAssociationInfo.Exists)
                fileAssociationInfo.Delete();

            // Spaces are removed from the name used as ProgID; the description below keeps the
            // name with spaces.
            fileAssociationInfo.Create(commandName.Replace(" ", string.Empty));
            fileAssociationInfo.ContentType = "application/myfile";
            var programAssociationInfo = new ProgramAssociationInfo(fileAssociationInfo.ProgID);
            if (programAssociationInfo.Exists)
                programAssociationInfo.Delete();

            programAssociationInfo.Create(new ProgramVerb(fileAssociationInfo.ProgID, commandString));
            programAssociationInfo.Description = commandName;

            // A fresh object reads the registry again to confirm both keys were written, and
            // throws if either is missing.
            var fileAssociationInfo2 = new FileAssociationInfo(fileExtension);
            if (fileAssociationInfo2.Exists)
            {
                var programAssociationInfo2 = new ProgramAssociationInfo(fileAssociationInfo2.ProgID);
                if (!programAssociationInfo2.Exists)
                    throw new Exception("ERROR: Program association for " + fileExtension + " files not created!");
            }
            else
            {
                throw new Exception("ERROR: File association for " + fileExtension + " files not created!");
            }
        }

        /// <summary>
        /// Creates the URL association.
        /// </summary>
        /// <param name="urlPrefix">The URL prefix.</param>
        /// <param name="commandName">Name of the command.</param>
        /// <param name="commandPath">The command path.</param>
        /// <param name="commandString">The command string.</param>
        public static void CreateUrlAssociation(string urlPrefix, string commandName, string commandPath, string commandString)
        {
            // Delete existing key if it exists
            Registry.ClassesRoot.DeleteSubKeyTree(urlPrefix, false);

            // Add basic information
            Registry.ClassesRoot.CreateSubKey(urlPrefix);
            var basePath = Registry.ClassesRoot.OpenSubKey(urlPrefix, true);
            basePath.SetValue(string.Empty, commandName);
            // An empty "URL Protocol" value is what makes Windows treat the key as a URL scheme
            // handler.
            basePath.SetValue("URL Protocol", string.Empty);

            // Add information about icon
            basePath.CreateSubKey("DefaultIcon");
            var iconPath = basePath.OpenSubKey("DefaultIcon", true);
            // ",0" picks the first icon resource in the file at commandPath.
            iconPath.SetValue(string.Empty, commandPath + ",0");

            // Add shell command
            var shellPath = Registry.ClassesRoot.OpenSubKey(urlPrefix, true);
            shellPath.CreateSubKey("shell");
            var shell = shellPath.OpenSubKey("shell", true);
            shell.CreateSubKey("open");
            var open = shell.OpenSubKey("open", true);
            open.CreateSubKey("command");
            var commandPathObj = open.OpenSubKey("command", true);
            // The default value of shell\open\command is the command line Windows runs for links
            // with this prefix.
            commandPathObj.SetValue(string.Empty, commandString);
        }

        /// <summary>
        /// Removes the file association.
        /// </summary>
        /// <param name="fileExtension">The file extension.</param>
        public static void RemoveFileAssociation(string fileExtension)
        {
            var fileAssociationInfo = new FileAssociationInfo(fileExtension);
            if (fileAssociationInfo.Exists)
            {
                // The ProgID is read after Delete; this depends on the object still holding the
                // ProgID it read earlier.
                fileAssociationInfo.Delete();
                var programAssociationInfo = new ProgramAssociationInfo(fileAssociationInfo.ProgID);
                if (programAssociationInfo.Exists)
                    programAssociationInfo.Delete();
            }
        }

        /// <summary>
        /// Removes the URL registration.
        /// </summary>
        /// <param name="urlPrefix">The URL prefix.</param>
        public static void RemoveUrlRegistration(string urlPrefix)
        {
            // Delete existing key if it exists
            Registry.ClassesRoot.DeleteSubKeyTree(urlPrefix, false);
        }

        /// <summary>
        /// Gets the URL header.
        /// </summary>
        /// <param name="urlPrefix">The URL prefix.</param>
        /// <returns>The URL header.</returns>
        public static string GetUrlHead(string urlPrefix)
        {
            return urlPrefix + "://";
        }
    }
}
