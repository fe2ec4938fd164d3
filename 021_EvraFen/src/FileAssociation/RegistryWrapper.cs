using System;

using Microsoft.Win32;

namespace EvraFen.FileAssociation
{

    /// <summary>
    /// This class is a wrapper around .net registry access.
    /// 
    /// Note that keys are always relative to HKEY_CLASSES_ROOT.
    /// </summary>
    class RegistryWrapper
    {
        /// <summary>
        /// Read a value from the registry.
        /// </summary>
        /// <param name="path">Registry path.</param>
        /// <param name="valueName">Value name, or null for unnamed value.</param>
        /// <returns>Value read.</returns>
        public object Read(string path, string valueName)
        {
            RegistryKey hkResult = Registry.ClassesRoot;
            // Splitting on a backslash gives one segment per subkey, so "txtfile\\shell\\open" is
            // walked as three nested opens below HKEY_CLASSES_ROOT.
            string[] rgs = path.Split(new char[] { '\\' });
            if (rgs == null || rgs.Length == 0)
            {
                return null;
            }
            else
            {
                for (int i = 0; i < rgs.Length; i++)
                {
                    // Each intermediate key is opened read-only and is never closed explicitly, so
                    // these handles stay open until they are finalized.
                    hkResult = hkResult.OpenSubKey(rgs[i]);
                    if (hkResult == null)
                        return null;
                    else
                        if (i == rgs.Length - 1)
                        return hkResult.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                }
            }

            // should never be reached
            return null;
        }

        /// <summary>
        /// Write a value to the registry.
        /// </summary>
        /// <param name="path">Registry path.</param>
        /// <param name="valueName">Value name, or null for unnamed value.</param>
        /// <param name="value">Value to be written.</param>
        public void Write(string path, string valueName, object value)
        {
            RegistryKey hkResult = Registry.ClassesRoot;
            RegistryKey hkPrevious = hkResult;

            string[] rgs = path.Split(new char[] { '\\' });
            if (rgs == null || rgs.Length == 0)
            {
                return;
            }
            else
            {
                for (int i = 0; i < rgs.Length; i++)
                {
                    // see if it already exists
                    hkResult = hkResult.OpenSubKey(rgs[i], true);
                    if (hkResult == null)
                    {
                        // did not exist, so create it
                        hkResult = hkPrevious.CreateSubKey(rgs[i]);
                    }

                    // reached the end of it, so store the value here.
                    if (i == rgs.Length - 1)
                    {
                        // Only string, uint, enum and Guid values are stored; any other type
                        // passes through the chain without a write.
                        if (value is string)
                        {
                            // REG_SZ -- default simple string value
                            hkResult.SetValue(valueName, value.ToString());
                        }
                        else if (value is uint || value.GetType().IsEnum)
                        {
                            // REG_DWORD -- typically used for flags in Windows // Check if the actual registryKey doesn't exist
                            if (hkResult.GetValue(valueName) == null)
                            {
                                hkResult.SetValue(valueName, value, RegistryValueKind.DWord);
                            }
                            else
                            {
                                // keep the type of the preexisting value
                                RegistryValueKind originalValueType = hkResult.GetValueKind(valueName);
                                // A preexisting value of any other kind, such as REG_MULTI_SZ, is
                                // left untouched for a numeric write.
                                if (originalValueType == RegistryValueKind.DWord)
                                {
                                    hkResult.SetValue(valueName, value, RegistryValueKind.DWord);
                                }
                                else if (originalValueType == RegistryValueKind.Binary)
                                {
                                    // This unboxing cast only succeeds for a boxed uint, so an
                                    // enum value that reaches this branch throws
                                    // InvalidCastException.
                                    uint data = (uint)value;
                                    // BitConverter follows the machine byte order, which is
                                    // little-endian on Windows, so 0x00000010 is stored as 10 00
                                    // 00 00.
                                    var hexData = BitConverter.GetBytes(data);
                                    hkResult.SetValue(valueName, hexData, RegistryValueKind.Binary);
                                }
                                else if (originalValueType == RegistryValueKind.String)
                                {
                                    // convert the uint value into a string, padded to 8 hexadecimal digits
                                    hkResult.SetValue(valueName, "x" + ((uint)value).ToString("X8"));
                                }
                            }
                        }
                        else if (value is Guid)
                        {
                            // Specifically allow the person to set the {} form
                            // in case they are setting a non-CLSID GUID or 
                            // the curly-braced-form is super-convenient
                            hkResult.SetValue(valueName, ((Guid)value).ToString("B"));
                        }
                    }

                    // remember where we were in case we need to create the subkey.
                    hkPrevious = hkResult;
                }
            }

            // Only the final key is closed here; the intermediate keys are left open.
            if (hkResult != null)
            {
                hkResult.Close();
            }
        }

        /// <summary>
        /// Delete a registry value.
        /// </summary>
        /// <param name="path">Registry path.</param>
        /// <param name="valueName">Value to delete.</param>
        public void Delete(string path, string valueName)
        {
            RegistryKey hkResult = Registry.ClassesRoot;

            string[] rgs = path.Split(new char[] { '\\' });
            if (rgs == null || rgs.Length == 0)
            {
                return;
            }
            else
            {
                for (int i = 0; i < rgs.Length; i++)
                {
                    // A missing segment ends the call without an error, so deleting under a path
                    // that does not exist is a no-op.
                    hkResult = hkResult.OpenSubKey(rgs[i], true);
                    if (hkResult == null)
                        return;
                    else if (i == rgs.Length - 1)
                        hkResult.DeleteValue(valueName, false);
                }
            }
        }
    }
}
