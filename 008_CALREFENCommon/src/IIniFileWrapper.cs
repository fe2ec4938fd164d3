using System.Collections.Generic;
using CALREFEN.Common;
using System.Text;

namespace CALREFEN.Common
{
    /// <summary>
    /// Wrapper interface for ini file class.
    /// </summary>
    public interface IIniFileWrapper
    {
        /// <summary>
        /// Get value from ini file.
        /// </summary>
        /// <param name="section">section name</param>
        /// <param name="key">key name</param>
        /// <param name="sDefault">default value</param>
        /// <returns>string value from the ini file or default value</returns>
        string GetIniValue(string section, string key, string sDefault);

        /// <summary>
        /// Writes a value to the ini file.
        /// </summary>
        /// <param name="section">section name</param>
        /// <param name="key">key name</param>
        /// <param name="value">value to write</param>
        /// <returns>true if the value could be written succefull, otherwise false</returns>
        bool WriteIniValue(string section, string key, string value);

        /// <summary>
        /// Writes a value to the ini file with specific encoding.
        /// </summary>
        /// <param name="section">section name</param>
        /// <param name="key">key name</param>
        /// <param name="value">value to write</param>
        /// <param name="fileEncoding">text encoding of ini file</param>
        /// <returns>true if the value could be written succefull, otherwise false</returns>
        bool WriteIniValue(string section, string key, string value, Encoding fileEncoding);

        /// <summary>
        /// Get all sections from ini file.
        /// </summary>
        /// <returns>List of sections</returns>
        List<string> GetSections();

        /// <summary>
        /// Get all keys from a section in ini file.
        /// </summary>
        /// <param name="section">section name</param>
        /// <returns>List of keys</returns>
        List<string> GetKeys(string section);
    }
}
