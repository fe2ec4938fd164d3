/*
 * Reads and writes string values by section and key, and lists the sections and each section's
 * keys; reads take a fallback value.
 */
using System.Collections.Generic;

namespace CALREFEN.Common
{
    public interface IIniFileWrapper
    {
        string GetIniValue(string section, string key, string sDefault);
        bool WriteIniValue(string section, string key, string value);
        List<string> GetSections();
        List<string> GetKeys(string section);
    }
}
