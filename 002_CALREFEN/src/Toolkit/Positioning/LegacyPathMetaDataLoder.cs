/*
 * Reads path metadata from an INI file and maps keys of its SPTrav section onto a new
 * PathMetaData. Each key is converted in its own try block, so a missing or unparsable key is
 * logged as a warning and leaves that property at its default while the other keys still load.
 * Only a failure outside those blocks, such as the file failing to load, makes the method return
 * null instead of throwing.
 */
using System;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.IO.INI;

namespace CALREFEN.Toolkit.Positioning
{
    public class LegacyPathMetaDataLoder : PathMetaData
    {
        public static PathMetaData Load(string location)
        {
            try
            {
                FileIniDataParser parser = new FileIniDataParser();
                IniData iniData = parser.LoadFile(location);
                PathMetaData g = new PathMetaData();
                try { g.Width = iniData["SPTrav"]["Width"].ToDouble(); }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"Width\"] from legacy metadata file: {location}"); }
                try { g.Length = iniData["SPTrav"]["Length"].ToDouble(); }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"Length\"] from legacy metadata file: {location}"); }
                try { g.Points = iniData["SPTrav"]["Points"].ToInteger(); }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"Points\"] from legacy metadata file: {location}"); }
                try { g.Center = iniData["SPTrav"]["Center"].ToDouble(); }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"Center\"] from legacy metadata file: {location}"); }
                try { g.UpdateLineSpeed = iniData["SPTrav"]["ReadLS"].ToBoolean(); }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"ReadLS\"] from legacy metadata file: {location}"); }
                try { g.LineSpeed = iniData["SPTrav"]["Linespeed"].ToDouble(); }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"Linespeed\"] from legacy metadata file: {location}"); }
                try
                {
                    int scanMode = iniData["SPTrav"]["ScanMode"].ToInteger();
                    // The integer is cast straight to the ScanMode enum, and a value with no
                    // matching member still casts without an error.
                    g.ScanMode = (ScanMode)scanMode;
                }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"ScanMode\"] from legacy metadata file: {location}"); }
                try
                {
                    int repeatCount = iniData["SPTrav"]["NoOfScans"].ToInteger();
                    // RepeatCount is one less than NoOfScans: 3 gives 2, 1 gives 0, and 0 gives
                    // -1.
                    g.RepeatCount = repeatCount - 1;
                }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"NoOfScans\"] from legacy metadata file: {location}"); }
                try
                {
                    int noOfAir = iniData["SPTrav"]["NoOfAir"].ToInteger();
                    g.NoOfAir = noOfAir;
                }
                catch (Exception) { Logger.Warning($"Unable to load [\"SPTrav\"][\"NoOfAir\"] from legacy metadata file: {location}"); }
                return g;
            }
            catch (Exception)
            {
                // PathEx checks for this null and then keeps the path as it was loaded.
                return null;
            }
        }
    }
}
