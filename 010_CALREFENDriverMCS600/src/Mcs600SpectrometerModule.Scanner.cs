/*
 * Scans the components installed in an MCS600 frame reached over Ethernet and turns them into
 * plain description objects. FrameScan holds the device handle, the last call result, the slot
 * table and the EEPROM ID records. The calls must come in order: Open, then ReadSlotInfo, then
 * ReadEeproms, then any Get*FromScan method, then Close. Each Get*FromScan method walks the eight
 * slot entries, picks boards by device type and module type, and appends one object per match to
 * the caller's list. Module wavelength ranges come from the calibration polynomial stored in each
 * module's EEPROM record.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CALREFEN.Driver.MCS600;

public class ScannedFrame
{
    public string m_sIpAddress;
    public uint m_nTypeCoronaPlus;
    public string m_sSerialIBM;
}

/// <summary>
/// One CCD module found on a slot. Its serials and wavelength range come from that module's EEPROM
/// ID record.
/// </summary>
public class ScannedModule
{
    public uint m_nSlotIndex;
    public uint m_nModuleIndex;
    public string m_sModuleSerial;
    public string m_sCassetteSerial;
    public string m_sSerialIBM;
    public double m_fWavelengthMin;
    public double m_fWavelengthMax;

    /// <summary>
    /// Evaluates the fourth-degree calibration polynomial at pixel 0 and at the last pixel, using
    /// Horner's form, and stores the lower result as the minimum. The return value is whatever
    /// GetCalibCoeffsFromEep reported, unless the pixel count is too small.
    /// </summary>
    public bool SetWavelengthRange(ref EthspecOem.eepromIDMcs600 eep)
    {
        bool ok = Mcs600SpectrometerModule.GetCalibCoeffsFromEep(out double[] coeffs, ref eep, false);
        // Index of the last pixel. For example, a 1024-pixel sensor gives 1023, and the maximum
        // becomes c0 + c1*1023 + c2*1023^2 + c3*1023^3 + c4*1023^4.
        long pixels = eep.pixels - 1;

        if (pixels > 0)
        {
            m_fWavelengthMin = coeffs[0];

            m_fWavelengthMax = coeffs[4] * pixels;
            m_fWavelengthMax = (m_fWavelengthMax + coeffs[3]) * pixels;
            m_fWavelengthMax = (m_fWavelengthMax + coeffs[2]) * pixels;
            m_fWavelengthMax = (m_fWavelengthMax + coeffs[1]) * pixels;
            m_fWavelengthMax += coeffs[0];

            // A calibration whose wavelength falls as the pixel index rises would otherwise leave
            // min above max.
            if (m_fWavelengthMin > m_fWavelengthMax)
                CALREFEN.Driver.Core.SpectralModuleBase.Swap(ref m_fWavelengthMin, ref m_fWavelengthMax);
        }
        else
        {
            // A record with zero or one pixel has no usable range, so both bounds are cleared and
            // the call reports failure.
            m_fWavelengthMin = 0;
            m_fWavelengthMax = 0;
            ok = false;
        }
        return ok;
    }
}

/// <summary>
/// Lamp entry. Only slot-table entries of type mconfw at module slot 4 produce one.
/// </summary>
public class ScannedLamp
{
    public uint m_nSlotIndex;
    public uint m_nModuleIndex;
    public bool m_bIsFlash;
    public bool m_bHasShutter;
    public bool m_bIsSwitchable;
    public string m_sSerialIBM;
}

public class ScannedMux
{
    public uint m_nSlotIndex;
    public uint m_nModuleIndex;
    public bool m_bCanDark;
    public string m_sSerialIBM;
}

public class ScannedDIO
{
    public string m_sSerialIBM;
}

public class FrameScan
{
    /// <summary>
    /// Stays INVALID_HANDLE_VALUE whenever no device is open. IsOpen and Close both test this
    /// field.
    /// </summary>
    private nint _hDev = EthspecOem.INVALID_HANDLE_VALUE;
    private EthspecOem.result_t _result;
    /// <summary>
    /// Taken from the result's var field right after eoOpenDevice.
    /// </summary>
    private uint _slotMask;
    private string _ipAddress;
    private EthspecOem.slot_information_t[] _slotInfo;
    /// <summary>
    /// Indexed by module slot 0 to 4. Module slot n belongs to slot-table entry n + 1. Records for
    /// module 0 go in A and records for module 1 go in B. An entry in B is filled only for a
    /// dual-mouse board, so the others stay default.
    /// </summary>
    private EthspecOem.eepromIDMcs600[] _eepromA;
    private EthspecOem.eepromIDMcs600[] _eepromB;

    /// <summary>
    /// Returns true on success. Every failure throws instead, with a message chosen from the result
    /// code: already initialised, an unsupported device, or the library's own description of the
    /// error.
    /// </summary>
    public bool Open(string szIpAddress)
    {
        var conf = new EthspecOem.conf_t
        {
            bufcount = 500,
            reopen = Convert.ToUInt32(false)
        };

        // The result code is set to success before the call, so a leftover code from an earlier
        // call cannot drive the checks below.
        _result.code = Convert.ToUInt32(EthspecOem.resultCode_t.resultCode_success);

        _hDev = EthspecOem.eoOpenDevice(szIpAddress, conf, ref _result);
        _slotMask = _result.var;
        if (EthspecOem.INVALID_HANDLE_VALUE != _hDev)
        {
            _ipAddress = szIpAddress;
        }
        else
        {
            _ipAddress = string.Empty;
            if (_result.code == Convert.ToUInt32(EthspecOem.resultCode_t.resultCode_eoInitializedPleaseQuit))
                throw new(CALREFEN.Babel.StringExtensions.Localize("Unable to scan components because spectrometer is already initialized. code: ") + _result.code + ", IP: " + szIpAddress);
            else if (_result.code != Convert.ToUInt32(EthspecOem.resultCode_t.resultCode_van_programmMsg))
                throw new(EthspecOem.GetDescription(_result) + ", code: " + _result.code + ", IP: " + szIpAddress);
            else
                throw new(CALREFEN.Babel.StringExtensions.Localize("PelbeVel spectrometers not supported, IP: ") + szIpAddress);
        }
        return true;
    }

    /// <summary>
    /// Can be called repeatedly. The handle is reset after closing, so later calls do nothing.
    /// </summary>
    public bool Close()
    {
        if (IsOpen())
        {
            EthspecOem.eoCloseDevice(_hDev, ref _result);
            _hDev = EthspecOem.INVALID_HANDLE_VALUE;
        }
        return true;
    }

    public bool IsOpen() { return EthspecOem.INVALID_HANDLE_VALUE != _hDev; }

    public string getIP() { return _ipAddress; }

    /// <summary>
    /// Returns false only when no device is open. A driver error throws.
    /// </summary>
    public bool ReadEccuInfo(out string info)
    {
        info = string.Empty;
        if (!IsOpen())
            return false;

        // 256 is the capacity handed to eoGetInfo for the info text.
        System.Text.StringBuilder pszInfo = new(256);

        EthspecOem.eoGetInfo(_hDev, pszInfo, ref _result);

        if (0 != _result.var)
            throw new(EthspecOem.GetDescription(_result) + ", code: " + _result.code + ", IP: " + getIP());

        info = pszInfo.ToString();
        return true;
    }

    /// <summary>
    /// Reads the identification and module information of all eight slot-table entries into
    /// _slotInfo. It throws on the first failing slot, and ReadEeproms and every Get*FromScan
    /// method depend on this table.
    /// </summary>
    public bool ReadSlotInfo()
    {
        if (!IsOpen())
            return false;

        // A delay needed for eth2 based hub
        System.Threading.Thread.Sleep(1000);

        _slotInfo = new EthspecOem.slot_information_t[8];
        for (uint p = 0; p < 8; p++)
        {
            EthspecOem.eoGetSlotInfo(_hDev, p, ref _slotInfo[p], ref _result);
            if (0 != _result.var)
                throw new(EthspecOem.GetDescription(_result) + ", code: " + _result.code + ", IP: " + getIP());
        }
        return true;
    }

    /// <summary>
    /// Needs ReadSlotInfo first, because the dual-mouse test reads _slotInfo. If the first module
    /// type of entry nslot + 1 is mcsmltmous, the second module's record is also read into
    /// _eepromB.
    /// </summary>
    public bool ReadEeproms()
    {
        if (!IsOpen())
            return false;

        _eepromA = new EthspecOem.eepromIDMcs600[5];
        _eepromB = new EthspecOem.eepromIDMcs600[5];
        for (uint nslot = 0; nslot < 5; nslot++)
        {
            var bIsDualMouse = (Convert.ToUInt32(EthspecOem.module_type_t.mcsType_mcsmltmous) == _slotInfo[nslot + 1].mcon_info.module_type1);

            GetEepInfo(nslot, 0, bIsDualMouse, ref _eepromA[nslot]);

            if (bIsDualMouse)
                GetEepInfo(nslot, 1, bDualMouse: true, ref _eepromB[nslot]);
        }
        return true;
    }

    /// <summary>
    /// Adds one frame for each mcon2_0p6 entry. Every frame gets the same IP and the same Corona
    /// type, so the EEPROM records must already be read.
    /// </summary>
    public bool GetFramesFromScan(IList<ScannedFrame> arr)
    {
        for (uint p = 0; p < 8; p++)
        {
            if (Convert.ToUInt32(EthspecOem.slot_device_type_t.devType_mcon2_0p6) == _slotInfo[p].ident_info.type)
            {
                // CID info board
                ScannedFrame data = new()
                {
                    m_sSerialIBM = EthspecOem.GetSerialIBM(_slotInfo[p]),
                    m_nTypeCoronaPlus = (uint)GetTypeCoronaPlus(),
                    m_sIpAddress = getIP()
                };

                arr.Add(data);
            }
        }
        return true;
    }

    /// <summary>
    /// For each mconfw board, both module positions are checked. Flash modules are skipped, and
    /// module types 1 to 6 are taken as CCD. For example, entry p = 3 with module 1 gives slot
    /// index 2 and uses _eepromB[2]. The EEPROM arrays have five entries, so this relies on such
    /// boards sitting at entries 1 to 5.
    /// </summary>
    public bool GetModulesFromScan(IList<ScannedModule> arr)
    {
        for (uint p = 0; p < 8; p++)
        {
            if (Convert.ToUInt32(EthspecOem.slot_device_type_t.devType_mconfw) == _slotInfo[p].ident_info.type)
            {
                // MultiCes Board
                EthspecOem.mcon_info_t mcon_info = _slotInfo[p].mcon_info;
                uint boardModuleCount = 2u;

                for (uint nmodule = 0; nmodule < boardModuleCount; nmodule++)
                {
                    if (!IsFlashLamp(mcon_info, nmodule)) // Skip flash
                    {
                        uint boardmoduletype = (nmodule == 1 ? mcon_info.module_type2 : mcon_info.module_type1);
                        if (boardmoduletype is >= 1 and <= 6) // All CCD
                        {
                            uint slotIdx = p - 1; // Base zero index of 8
                            ScannedModule data = new()
                            {
                                m_nSlotIndex = slotIdx,
                                m_nModuleIndex = nmodule
                            };

                            var eep = nmodule == 0 ? _eepromA[slotIdx] : _eepromB[slotIdx];
                            data.m_sModuleSerial = eep.module.ToString();
                            data.m_sCassetteSerial = eep.serial.ToString();
                            data.m_sSerialIBM = EthspecOem.GetSerialIBM(_slotInfo[p]);
                            // The boolean result is ignored here. A module with an unusable record
                            // is still listed, with whatever range SetWavelengthRange left.
                            data.SetWavelengthRange(ref eep);
                            arr.Add(data);
                        }
                    }
                }
            }
        }
        return true;
    }

    public bool GetLampsFromScan(IList<ScannedLamp> arr)
    {
        for (uint p = 0; p < 8; p++)
        {
            if (Convert.ToUInt32(EthspecOem.slot_device_type_t.devType_mconfw) == _slotInfo[p].ident_info.type)
            {
                // MultiCes Board
                EthspecOem.mcon_info_t mcon_info = _slotInfo[p].mcon_info;
                uint boardModuleCount = 2u;

                for (uint nmodule = 0; nmodule < boardModuleCount; nmodule++)
                {
                    bool bIsFlash = IsFlashLamp(mcon_info, nmodule);
                    uint boardmoduletype = (nmodule == 1 ? mcon_info.module_type2 : mcon_info.module_type1);
                    // A module counts as a lamp if it is a flash or its module type is 10 or
                    // higher.
                    if (bIsFlash || boardmoduletype >= 10) // Flash or Lamp
                    {
                        uint slotIdx = p - 1; // Base zero index of 8
                        // Lamps are reported only at module slot 4, which is slot-table entry 5.
                        // Lamp-like modules at any other slot are dropped.
                        if (slotIdx == 4)
                        {
                            ScannedLamp data = new()
                            {
                                m_nSlotIndex = slotIdx,
                                m_nModuleIndex = nmodule,
                                m_bIsFlash = bIsFlash,
                                m_bIsSwitchable = true,
                                m_bHasShutter = false,
                                m_sSerialIBM = EthspecOem.GetSerialIBM(_slotInfo[p])
                            };

                            arr.Add(data);
                        }
                    }
                }
            }
        }
        return true;
    }

    public bool GetMuxsFromScan(IList<ScannedMux> arr)
    {
        for (uint p = 0; p < 8; p++)
        {
            if (Convert.ToUInt32(EthspecOem.slot_device_type_t.devType_mconfw) == _slotInfo[p].ident_info.type)
            {
                // MultiCes Board
                EthspecOem.mcon_info_t mcon_info = _slotInfo[p].mcon_info;
                uint boardModuleCount = 2u;

                for (uint nmodule = 0; nmodule < boardModuleCount; nmodule++)
                {
                    uint boardmoduletype = nmodule == 1 ? mcon_info.module_type2 : mcon_info.module_type1;
                    // Dark multiplexers at module slot 4 are skipped. That slot is the one
                    // GetLampsFromScan reports lamps for.
                    if (boardmoduletype == Convert.ToUInt32(EthspecOem.module_type_t.mcsType_mcsdrkmux)) // Dark Type
                    {
                        uint slotIdx = p - 1; // Base zero index of 8
                        if (slotIdx != 4)
                        {
                            ScannedMux data = new()
                            {
                                m_nSlotIndex = slotIdx,
                                m_nModuleIndex = nmodule,
                                m_bCanDark = true,
                                m_sSerialIBM = EthspecOem.GetSerialIBM(_slotInfo[p])
                            };

                            arr.Add(data);
                        }
                    }
                }
            }
        }
        return true;
    }

    public bool GetDIOsFromScan(IList<ScannedDIO> arr)
    {
        for (uint p = 0; p < 8; p++)
        {
            if (Convert.ToUInt32(EthspecOem.slot_device_type_t.devType_ml4dio) == _slotInfo[p].ident_info.type)
            {
                // DIO Board
                ScannedDIO data = new()
                {
                    m_sSerialIBM = EthspecOem.GetSerialIBM(_slotInfo[p])
                };

                arr.Add(data);
            }
        }
        return true;
    }

    /// <summary>
    /// Reads the EEPROM ID record of module 0 on slot-table entry slotIndex + 1 into eep. On a
    /// dual-mouse board it also reads record 1 into a temporary and copies it over eep when
    /// moduleIndex is 1. For module 0 on a dual board, the second read still happens and its result
    /// decides the return value. A non-zero result code gives false, and asking for module 1 on a
    /// single board throws.
    /// </summary>
    public bool GetEepInfo(uint slotIndex, uint moduleIndex, bool bDualMouse, ref EthspecOem.eepromIDMcs600 eep)
    {
        // The size of the managed EEPROM structure tells the driver how many bytes to copy into
        // it.
        uint usr_datacount = Convert.ToUInt32(Marshal.SizeOf(eep));
        EthspecOem.eoGetUserData(_hDev, slotIndex + 1, 0, 8u, ref eep, usr_datacount, 0, ref _result);

        var ok = (0 == _result.code);

        if (ok)
        {
            if (bDualMouse)
            {
                EthspecOem.eepromIDMcs600 eep1 = new();
                EthspecOem.eoGetUserData(_hDev, slotIndex + 1, 1, 8u, ref eep1, usr_datacount, 0, ref _result);
                ok = (0 == _result.code);

                if ((ok) && (1 == moduleIndex))
                {
                    eep = eep1;
                }
            }
            else
            {
                if (1 == moduleIndex)
                {
                    throw new($"{CALREFEN.Babel.StringExtensions.Localize("Module does not belong to a dual mouse")}");
                }
            }
        }
        return ok;
    }

    // Check if module is a flash.
    static bool IsFlashLamp(EthspecOem.mcon_info_t pMcon, long nModule)
    {
        // A module type of 0 means the position is empty, so it cannot be a flash.
        if (0 == ((1 == nModule) ? pMcon.module_type2 : pMcon.module_type1))
            return false;

        unsafe
        {
            // A module is a flash if "BLX" appears, in any letter case, in the first 30 characters
            // of its firmware build string. If not there, the ues string is checked the same way.
            bool bIsFlash = (EthspecOem.GetDescription(pMcon.fw_build_string, 30)).ToUpper().Contains("BLX");

            if (!bIsFlash)
                bIsFlash = (EthspecOem.GetDescription(pMcon.ues_string, 30)).ToUpper().Contains("BLX");

            return bIsFlash;
        }
    }

    /// <summary>
    /// Combines the Corona type of every populated module record across five module slots and two
    /// positions. Zero entries are ignored and the first non-zero value is adopted. The result is
    /// Schmidt if any value is at or above coronaType_amor, or if any later value differs from the
    /// adopted one. For example, records holding X, X, then Y give Schmidt.
    /// </summary>
    public Constants.CoronaPlusType GetTypeCoronaPlus()
    {
        Constants.CoronaPlusType type = 0;
        long slot, module;
        EthspecOem.eepromIDMcs600 eep;

        for (slot = 0; slot < 5; slot++)
        {
            for (module = 0; module < 2; module++)
            {
                eep = module == 0 ? _eepromA[slot] : _eepromB[slot];

                if (0 != eep.corona_type)
                {
                    // Schmidt
                    if ((Convert.ToUInt32(EthspecOem.coronaType_t.coronaType_amor) <= eep.corona_type))
                    {
                        type = Constants.CoronaPlusType.Schmidt;
                        // This break leaves only the module loop. The check after the loop then
                        // stops the slot loop as well.
                        break;
                    }

                    if (0 == type)
                        type = (Constants.CoronaPlusType)eep.corona_type;
                    else
                    {
                        // Consider any difference as mixed
                        if (eep.corona_type != (byte)type)
                        {
                            type = Constants.CoronaPlusType.Schmidt;
                            break;
                        }
                    }
                }
            }

            // Schmidt is final, so the remaining slots are not examined.
            if (type == Constants.CoronaPlusType.Schmidt)
                break;
        }

        return type;
    }
}
