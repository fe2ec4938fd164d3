/*
 * Loads a path and, on first load, imports metadata from its .mpath file into it. After the
 * metadata is copied onto the path by reflection, the path is marked as imported and saved. The
 * .mpath file is then renamed to ._mpath, so later loads skip it. The imported flag also blocks a
 * second import if the rename fails.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Data.Positioning;
using System.IO;

namespace CALREFEN.Toolkit.Positioning
{
    public class PathEx : Path
    {
        public static new Path Load(string location)
        {
            Path path = Path.Load(location);
            path.Filename = location;

            string metaDataFilePath = location;
            // Replace swaps every occurrence, so "line.path" becomes "line.mpath". A location
            // without ".path" stays unchanged, and the existence check then tests the path file
            // itself.
            metaDataFilePath = metaDataFilePath.Replace(".path", ".mpath");
            if (path.ImportedLegacyMetaData == false && File.Exists(metaDataFilePath))
            {
                PathMetaData pathMetaData;
                try
                {
                    pathMetaData = LegacyPathMetaDataLoder.Load(metaDataFilePath);
                }
                catch (System.Exception ex)
                {
                    Logger.Warning($"PathEx: Unable to load meta data from {metaDataFilePath}: {ex.Message}");
                    return path;
                }
                // Legacy loading returns null when the file cannot be parsed; the path is then
                // returned as loaded, as when loading throws.
                if (pathMetaData == null)
                {
                    return path;
                }
                pathMetaData.CopyPropertiesByReflectionTo(path, false);
                path.ImportedLegacyMetaData = true;
                // The path is saved before the rename, so the imported flag is on disk even if the
                // rename then fails.
                path.Save(location);

                string oldFileName = metaDataFilePath.Replace(".mpath", "._mpath");
                try
                {
                    // File.Move throws when the target already exists, so any leftover ._mpath
                    // file is deleted first.
                    if (File.Exists(oldFileName))
                    {
                        File.Delete(oldFileName);
                    }
                    File.Move(metaDataFilePath, oldFileName);
                }
                catch (System.Exception)
                {
                    Logger.Warning($"PathEx: Unable to rename {metaDataFilePath} to {oldFileName}.");
                }
            }
            return path;
        }
    }
}
