/*
 * A directory repository rooted either at a given path or at a folder, named by the application's
 * GetDirectoryName, under the shared application data folder.
 */
using System.IO;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Storage
{
    public class ApplicationDataRepository : FileSystemDirectoryRepository
    {
        public ApplicationDataRepository(string path)
            : base(path)
        {
        }

        public ApplicationDataRepository(ApplicationInfo applicationInfo)
            : this(Path.Combine(FileSystemUtility.CalraLinAppDataFolder, applicationInfo.GetDirectoryName()))
        {
        }
    }
}
