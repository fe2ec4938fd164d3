using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Driver.Spectrometer.Centaurus.Factory;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.IO.IntelHex;
using RecTyp = CALREFEN.IO.IntelHex.IntelHexRecordType;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
     /// <summary>
     /// Drives one flash download to a module: pick the download type, erase the affected sectors,
     /// write the blocks, check sector checksums, then optionally force program mode, reset and
     /// reconnect.
     /// </summary>
     public class DownloadService
    {
         // timeout in ms during download. e.g. if reconnect is true, timeoutReconnectMs should be larger than the downloadTime
        private int _timeoutReconnectMs;

         // Some times there are problems to connect with module when the module reset directly after download.
         // The solution as a hack is, that we wait some time before reconnection
        private int _waitTimeBeforeReconnectMs;


        public CenServer CurrentCenServer { get; private set; }

        /// <summary>
        /// Both timeouts are passed unchanged to every CenServer.Reconnect call in this class,
        /// including the one inside EnsureDownloadMode.
        /// </summary>
        public DownloadService(CenServer cenServer, int timeoutReconnectMs = 20000, int waitTimeBeforeReconnectMs = 7000)
        {
            CurrentCenServer = cenServer;
            _timeoutReconnectMs = timeoutReconnectMs;
            _waitTimeBeforeReconnectMs = waitTimeBeforeReconnectMs;
        }

        /// <summary>
        /// Returns false without throwing when the path is blank, its directory does not exist, or
        /// the module returns no descriptors; the file is only written on success.
        /// </summary>
        private static bool ReadDescriptorsFromAddressAndStoreAsFile(CenServer cenServer, byte componentAddress, string storePath)
        {
            if (string.IsNullOrWhiteSpace(storePath)) return false;
            if (!Directory.Exists(Path.GetDirectoryName(storePath))) return false;

            DescriptorStore ds = new DescriptorStore();

            List<string> appearedAddresses;
            ds.Properties = cenServer.LoadCopyOfDescriptors(componentAddress, out _, out appearedAddresses);
            if (ds.Properties == null || ds.Properties.Count == 0)
            {
                return false;
            }

            ds.Name = Path.GetFileNameWithoutExtension(storePath);
            DescriptorStore.Save(ds, storePath);

            return true;
        }

        /// <summary>
        /// Works like the descriptor variant, but loads the device properties of one service id;
        /// blank paths, missing directories and empty results return false.
        /// </summary>
        private static bool ReadDevicePropertiesFromAddressAndStoreAsFile(CenServer cenServer, byte componentAddress, ushort serviceId, string storePath)
        {
            if (string.IsNullOrWhiteSpace(storePath)) return false;
            if (!Directory.Exists(Path.GetDirectoryName(storePath))) return false;

            DescriptorStore ds = new DescriptorStore();
            ds.Properties = cenServer.LoadCopyOfDeviceProperties(componentAddress, serviceId);
            if (ds.Properties == null || ds.Properties.Count == 0)
            {
                return false;
            }

            ds.Name = Path.GetFileNameWithoutExtension(storePath);
            DescriptorStore.Save(ds, storePath);

            return true;
        }

        /// <summary>
        /// Progress moves through 7, 10, 15, 20 and 25 percent, then 25 to 75 while the blocks are
        /// written, 80 after the check, and 83 to 95 during the reset. With mock set, no erase,
        /// write or check command is sent, and the bootloader memory number is remapped because
        /// erase and flash only accept the microcontroller number.
        /// </summary>
        public void StartDownload(byte canAddress, MemoryNumber memNumber, IntelHexFile hexFile, bool mock, SetProgressInPercent setProgressValue, bool reconnect, bool allowDebugFw)
        {
            bool isFirmware = memNumber == MemoryNumber.Microcontroller;
            bool isBootloaderFw = memNumber == MemoryNumber.MicrocontrollerForBootloader;

            if (isBootloaderFw)
            {
                memNumber = MemoryNumber.Microcontroller; // Erase/flash methods use this this number
            }
            

            //--------------------------
            // Firmware ??
            //--------------------------
            // Ab der 4001..-Seriennumern MC-1D4 Elemente (nach Bleistifttausch) soll
            // in DownloadType41 geflasht werden (Problem: DownloadType 41 geht nur
            // mit MC-1DC) (RST39-4930)

            GetApplicationNameCmd getAppNameCmd = new GetApplicationNameCmd { DestAddr = canAddress };

            // On a multiplexer, an application named MC-1DC clears isFirmware, so blocks below
            // 0x10000 are written instead of being skipped.
            if (isFirmware && DescriptorStore.IsMultiplexer(canAddress))
            {
                if (!CurrentCenServer.ExecuteCmd(getAppNameCmd))
                {
                    if (getAppNameCmd.Status != 0)
                    {
                        throw new Exception($"Can not get application name. No data updated in this step. Error: 0x{getAppNameCmd.Status:X} ({getAppNameCmd.StatusAsEnum})");
                    }
                    else
                    {
                        throw new Exception($"Can not get application name. No data updated in this step. Timeout: {getAppNameCmd.TimeoutMs} ms");
                    }
                }
                else
                {
                    //7.10.64: Allow firmware update on Workbench too (old: NoFirmwareUpdatePossible)
                    int status = getAppNameCmd.Status & 0xFF;   // only first byte important
                    // Only the low byte of Status is compared, so NoFirmwareUpdatePossible is also
                    // accepted as a good answer here.
                    if (status == (int)ApplicationErrorCodes.NoError || status == (int)ApplicationErrorCodes.NoFirmwareUpdatePossible)   
                    {
                        if (String.Compare(getAppNameCmd.ApplicationName, "MC-1DC", true) == 0)
                        {
                            isFirmware = false;
                        }
                    }
                    else
                    {
                        throw new Exception($"Can not get application name. No data updated in this step (error {status})");
                    }
                }
            }
            else if (DescriptorStore.IsModule(canAddress))   // RST39-10578 - do not flash new firmware into old/debug firmwares 
            {
                if (!CurrentCenServer.ExecuteCmd(getAppNameCmd))
                {
                    if (getAppNameCmd.Status != 0)
                    {
                        throw new Exception($"Can not get application name. No data updated in this step. Error: 0x{getAppNameCmd.Status:X} ({getAppNameCmd.StatusAsEnum})");
                    }
                    else
                    {
                        throw new Exception($"Can not get application name. No data updated in this step. Timeout: {getAppNameCmd.TimeoutMs} ms");
                    }
                }
                else // tmp. disabling download for debug fw, only for releases 
                {
                    // A debug application is rejected unless allowDebugFw is set or its version
                    // string contains "inbetriebnahme". Any other name passes without the version
                    // query.
                    if (getAppNameCmd.ApplicationName.ToUpper().Contains("_DBG")) // debug version
                    {
                        GetApplicationVersionCmd getAppVersionCmd = new GetApplicationVersionCmd { DestAddr = canAddress };
                        if (!CurrentCenServer.ExecuteCmd(getAppVersionCmd)) // very old or similar
                        {
                            if (getAppVersionCmd.Status != 0)
                            {
                                throw new Exception($"Can not get application version. No data updated in this step. Error: 0x{getAppVersionCmd.Status:X} ({getAppVersionCmd.StatusAsEnum})");
                            }
                            else
                            {
                                throw new Exception($"Can not get application version. No data updated in this step. Timeout: {getAppVersionCmd.TimeoutMs} ms");
                            }
                        }
                        else
                        {
                            if (!allowDebugFw && !getAppVersionCmd.ApplicationVersion.ToLower().Contains("inbetriebnahme")) // "regular betriebsfähige Firmware"
                                throw new Exception("Debug version not supported for firmware updates");
                        }
                    }
                }
            }

            //--------------------------
            // Download type setzen
            // Download starten bzw. in den DownloadMode gehen
            //--------------------------
            bool forceDownloadMode = memNumber == MemoryNumber.Microcontroller | reconnect; // reconnect wird auch nur für DownloadModus der MCs benoetigt
            // Mock always uses AvailableTypes[1], which is type 11, so the block and sector layout
            // is fixed and no module is queried.
            int typeNumberIndex = 0;
            DownloadType downloadType;

            if (mock)
            {
                typeNumberIndex = 1;
                downloadType = DownloadType.GetDownloadTypeByTypeNumber(DownloadType.AvailableTypes[typeNumberIndex].Type);
            }
            else
            {
                // check if download type is correct und ggf. DownloadType holen; Some checks in classes
                downloadType = GetDownloadType(canAddress, memNumber);
                if (downloadType == null)
                {
                    throw new ArgumentException("Download type does not match".Localize());
                }
                SetProgressValue(setProgressValue, 7);
                // forceDownloadMode uses the non-short-circuit '|', but both sides are plain
                // bools, so the result is the same as '||'.
                if (forceDownloadMode)
                {
                    EnsureDownloadMode(canAddress, memNumber); // Inbetriebnahme-FW ausgetauscht? 
                }
            }

            SetProgressValue(setProgressValue, 10);

            //--------------------------
            // SrecLines auslesen
            //--------------------------
            // Es wird angenommen, dass nur die reinen Datenbloecke in die srec-Datei geschrieben werden, z.B. srec-Datei darf kein Bootsektor enthalten

            byte blockSize = downloadType.BlockSize;
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            // isFirmware is passed as ignoreZeroBlock, so for firmware every hex line below
            // 0x10000 is dropped before the blocks are built.
            IEnumerable<DataBlock> dataBlocks = GetDataBlocksFromHex(blockSize, hexFile, isFirmware); // Aus hexFile die Data Blocks rauszufiltern, für die die geisterhaften ersten 64kB nicht geschrieben werden.

            stopwatch.Stop();

            SetProgressValue(setProgressValue, 15);

            //--------------------------
            // get all affected sectors and calculate check sums of each data block
            stopwatch.Start();
            // The sector checksums are built from the same blocks that are written below, so the
            // check step compares against exactly what was sent.
            IList<Sector> sectors = GetAffectedSectorsAndChecksums(downloadType, dataBlocks);
            stopwatch.Stop();

            SetProgressValue(setProgressValue, 20);

            //--------------------------
            // clear all affected flash sectors
            foreach (var sector in sectors)
            {
                // The whole sector is erased before any block is written to it. Writing into a
                // sector that has not been erased would make the later checksum check fail.
                ClearFlashSectorCmd clearFlashSectorCmd = new ClearFlashSectorCmd
                {
                    DestAddr = canAddress,
                    SectorAddress = sector.Address,
                    MaxRetryCount = 3
                };

                if (!mock)
                {
                    if (!CurrentCenServer.ExecuteCmd(clearFlashSectorCmd))
                    {
                        if (clearFlashSectorCmd.Status != 0)
                        {
                            throw new ArgumentException(string.Format("Can not clear sector at address: 0x{0:X}, Error: 0x{1:X} ({2})".Localize(), sector.Address, clearFlashSectorCmd.Status, clearFlashSectorCmd.StatusAsEnum));
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("Can not clear sector at address: 0x{0:X}, Timeout: {1} ms".Localize(), sector.Address, clearFlashSectorCmd.TimeoutMs));
                        }
                    }
                }
            }

            SetProgressValue(setProgressValue, 25);

            //--------------------------
            // start download - send data blocks
            int count = 1;
            // The write timeout defaults to 5000 ms and is replaced by the WriteMemDataCmdTimeout
            // app setting when that setting is not blank.
            var defaultWriteMemDataCmdTimeout = 5000;

            if (!string.IsNullOrWhiteSpace(ApplicationSettings.GetAppSetting("WriteMemDataCmdTimeout", true)))
            {
                defaultWriteMemDataCmdTimeout = ApplicationSettings.GetAppSetting("WriteMemDataCmdTimeout", true).ToInteger();
            }

            foreach (var block in dataBlocks)
            {
                // MaxRetryCount is 0, so one failed or timed-out write aborts the whole download.
                WriteMemDataCmd writeMemDataCmd = new WriteMemDataCmd
                {
                    DestAddr = canAddress,
                    BlockAddress = block.BlockAddress,
                    CheckSum = block.CheckSum,
                    TimeoutMs = defaultWriteMemDataCmdTimeout,
                    Data = block.Data.ToArray(),
                    NumberOfBytes = block.NumBytes,
                    MaxRetryCount = 0
                };

                if (!mock)
                {
                    if (!CurrentCenServer.ExecuteCmd(writeMemDataCmd))
                    {
                        if (writeMemDataCmd.Status != 0)
                        {
                            throw new ArgumentException(string.Format("Can not write on sector at block-address: 0x{0:X4}, Error: 0x{1:X} ({2})".Localize(), block.BlockAddress, writeMemDataCmd.Status, writeMemDataCmd.StatusAsEnum));
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("Can not write on sector at block-address: 0x{0:X4}, Timeout: {1} ms".Localize(), block.BlockAddress, writeMemDataCmd.TimeoutMs));
                        }
                    }
                }

                // dataBlocks.Count() is evaluated on every pass. With 100 blocks, block 50 reports
                // 25 + 50*50/100 = 50 percent. The division is integer, so with zero blocks the
                // loop body never runs.
                SetProgressValue(setProgressValue, 25 + 50 * count / dataBlocks.Count());
                count++;
            }

            //--------------------------
            // check flash sector, e.g. their checksums
            for (int iSector = 0; iSector < sectors.Count; iSector++)
            {
                CheckFlashSectorCmd checkFlashSectorCmd = new CheckFlashSectorCmd
                {
                    DestAddr = canAddress,
                    SectorAddress = sectors[iSector].Address,
                    CheckSum = BitConverter.GetBytes(sectors[iSector].CheckSum),
                    MaxRetryCount = 3
                };

                if (!mock)
                {
                    if (!CurrentCenServer.ExecuteCmd(checkFlashSectorCmd))
                    {
                        if (checkFlashSectorCmd.Status != 0)
                        {
                            throw new ArgumentException(string.Format("Error check sum of flash sector on address: 0x{0:X4}, Error: 0x{1:X} ({2})".Localize(), sectors[iSector].Address, checkFlashSectorCmd.Status, checkFlashSectorCmd.StatusAsEnum));
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("Error check sum of flash sector on address: 0x{0:X4}, Timeout: {1} ms".Localize(), sectors[iSector].Address, checkFlashSectorCmd.TimeoutMs));
                        }
                    }
                }
            }

            SetProgressValue(setProgressValue, 80);


            //--------------------------
            // reset: HW-Konfig. speichern, DownloadStatus lesen, ForceProgram (i.d.R eingebettet)
            double progress = 85.0;
            // A non-microcontroller memory without reconnect never gets a reset, so the module
            // stays in download mode.
            if (forceDownloadMode && !mock) // reconnect wird auch nur für DownloadModus der MCs benoetigt
            {
                ResetModuleAndRestartApplicationMode(canAddress, (byte)memNumber, reconnect, isBootloaderFw, ref progress, setProgressValue);
            }
        }
        // if reconnect != true, no reconnection will be done (e.g. Extension modules, because after reset they have lost their extension power)
        #region ResetModuleAndRestartApplicationMode()
        private void ResetModuleAndRestartApplicationMode(byte canAddress, byte memNumber, bool reconnect, bool isBootloaderFw, ref double progress, SetProgressInPercent setProgressValue)
        {           
            bool retry;
            int retryCount = 0;
            int retryCountMax = 1; // max. retries if there is no other error (e. g. SRAM not initialized); normally 1 retry is sufficient
            do
            {
                retry = false;

                // ***** set "force program" *****
                ForceProgramCmd forceProgramCmd = new ForceProgramCmd
                {
                    DestAddr = canAddress,
                    IsSetCmd = true,
                    MaxRetryCount = 3
                };
                if (!CurrentCenServer.ExecuteCmd(forceProgramCmd))
                {
                    if (forceProgramCmd.Status != 0)
                    {
                        throw new ArgumentException(string.Format("Can not force Program. Error: 0x{0:X} ({1})".Localize(),forceProgramCmd.Status, forceProgramCmd.StatusAsEnum).Localize());
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Can not force Program. Timeout: {0} ms".Localize(), forceProgramCmd.TimeoutMs));
                    }
                }

                SetProgressValue(setProgressValue, 83);

                // ***** reset device *****
                ModuleResetCmd moduleResetCmd = new ModuleResetCmd
                {
                    DestAddr = canAddress,
                    Mode = 0 // reset
                };

                // The result of the reset command is ignored, because the module drops off the bus
                // during the reset and an answer cannot be relied on.
                CurrentCenServer.ExecuteCmd(moduleResetCmd);

                SetProgressValue(setProgressValue, progress);

                // ***** reconnect *****
                progress = 90;

                SetProgressValue(setProgressValue, progress);

                if (reconnect)
                {
                    if (!CurrentCenServer.Reconnect(_timeoutReconnectMs, true, false, _waitTimeBeforeReconnectMs))
                    {
                        throw new Exception($"Error reconnect to '{CurrentCenServer.ConnectionString}' (Reconnection timeout: {_timeoutReconnectMs} ms)");
                    }
                }

                progress = 95;

                SetProgressValue(setProgressValue, progress);

                // ***** verify download status *****
                // Some modules don't react on the first GetDownloadState cmd after reconnect.
                // We cannot wait until the command is finished, so we need to check
                // for some more states and not only for the detailed status
                GetDownloadStateCmd getDownloadStateCmd = new GetDownloadStateCmd
                {
                    DestAddr = canAddress,
                    MemNumber = memNumber,
                    IsSetCmd = false,
                    MaxRetryCount = 3
                };
               
                // A good answer needs both a successful execution and Status 0. Only the low byte
                // of Status decides whether the error message shows an error code or a timeout.
                if (!(CurrentCenServer.ExecuteCmd(getDownloadStateCmd) && getDownloadStateCmd.Status == 0))
                {
                    if (reconnect)
                    {
                        if ((getDownloadStateCmd.Status & 255) != 0)
                        {
                            throw new Exception($"Can not get download state after reconnect. Error: 0x{getDownloadStateCmd.Status:X} ({getDownloadStateCmd.StatusAsEnum})");
                        }
                        else
                        {
                            throw new Exception($"Can not get download state after reconnect. Timeout: {getDownloadStateCmd.TimeoutMs} ms");
                        }
                    }

                    if ((getDownloadStateCmd.Status & 255) != 0)
                    {
                        throw new Exception(string.Format("Can not get download state. Error: 0x{0:X} ({1})", getDownloadStateCmd.Status, getDownloadStateCmd.StatusAsEnum));
                    }
                    else
                    {
                        throw new Exception($"Can not get download state. Timeout: {getDownloadStateCmd.TimeoutMs} ms");
                    
                    }
                }

                retryCount++;

                // Bootloader images skip the state check, because after such a flash a nonzero
                // download state is not treated as a failure.
                if (!isBootloaderFw)
                {
                    if (getDownloadStateCmd.DownloadState != 0)
                    {
                        if (retryCount > retryCountMax) 
                            throw new ArgumentException("Spectrometer after reconnect in bootloader mode");

                        retry = true;
                    }
                    else
                    {
                        // After a clean reset, a module must also report a valid application,
                        // otherwise the flash counts as failed even though the checksums matched.
                        if ((DescriptorStore.IsModule(canAddress)) && (!CurrentCenServer.HasValidApp(canAddress)))
                        {                            
                            throw new ArgumentException(DescriptorDefinitions.DescriptorEntrySpecialNames.ValidAppExists + " and/or " + DescriptorDefinitions.DescriptorEntrySpecialNames.StartApplication + " flags not set after reconnect");
                        }
                    }
                }
                
            } while (retry && retryCount <= retryCountMax);
        }
        #endregion
        #region SetProgressValue(), GetDownloadType(), EnsureDownloadMode(), GetDataBlocks(), GetAffectedSectorsAndChecksums()

        private static void SetProgressValue(SetProgressInPercent setProgressValue, double value)
        {
            if (setProgressValue != null)
            {
                setProgressValue(value);
            }
        }

        // For this commands much security and informations are implemented in the commands and classes
        private DownloadType GetDownloadType(byte canAddress, MemoryNumber memNumber)
        {
            if (CurrentCenServer == null)
            {
                throw new ArgumentException("CenServer instance can not be null.".Localize());
            }

            // "Der Downloadtyp wird vom Modul bereitgestellt."
            GetDownloadTypeCmd getDownloadTypeCmd = new GetDownloadTypeCmd
            {
                DestAddr = canAddress,
                MemNumber = (byte)memNumber,
                IsSetCmd = false
            };
            if (!CurrentCenServer.ExecuteCmd(getDownloadTypeCmd))
            {
                if (getDownloadTypeCmd.Status != 0)
                {
                    throw new ArgumentException(string.Format("Unable to get DownloadType. Error: 0x{0:X} ({1})".Localize(), getDownloadTypeCmd.Status, getDownloadTypeCmd.StatusAsEnum));
                }
                else
                {
                    throw new ArgumentException(string.Format("Unable to get DownloadType. Timeout: {0}".Localize(), getDownloadTypeCmd.TimeoutMs));
                }
            }
            
            return DownloadType.GetDownloadTypeByTypeNumber(getDownloadTypeCmd.DownloadType);
        }

        /// <summary>
        /// If the module is in application mode (state 0), it is forced into download mode, reset
        /// and reconnected, and must then report state 255. State 1 is rejected, and any other
        /// state is used as it is.
        /// </summary>
        private void EnsureDownloadMode(byte canAddress, MemoryNumber memNumber)
        {
            GetDownloadStateCmd getDownloadStateCmd = new GetDownloadStateCmd
            {
                DestAddr = canAddress,
                MemNumber = (byte)memNumber,
                IsSetCmd = false,
                MaxRetryCount = 3
            };
            if (!CurrentCenServer.ExecuteCmd(getDownloadStateCmd))
            {
                if (getDownloadStateCmd.Status != 0)
                {
                    throw new ArgumentException(string.Format("Unable to get DownloadState (before forcing). Error: 0x{0:X} ({1})".Localize(), getDownloadStateCmd.Status, getDownloadStateCmd.StatusAsEnum));
                }
                else
                {
                    throw new ArgumentException(string.Format("Unable to get DownloadState (before forcing). Timeout: {0} ms".Localize(), getDownloadStateCmd.TimeoutMs));
                }
            }

            if (getDownloadStateCmd.DownloadState == 0)
            {
                ForceDownloadCmd forceDownloadCmd = new ForceDownloadCmd
                {
                    DestAddr = canAddress,
                    IsSetCmd = true
                };
                // The force command is not repeated. After 500 ms the state is read again instead,
                // and a nonzero state counts as success.
                if (!(CurrentCenServer.ExecuteCmd(forceDownloadCmd) && forceDownloadCmd.Status == 0))
                {
                    // Some sensors answer the first ForceDownload cmd with an timeout. That is the reazon why we try it again
                    System.Threading.Thread.Sleep(500);
                    if (!CurrentCenServer.ExecuteCmd(getDownloadStateCmd))
                    {
                        if (getDownloadStateCmd.Status != 0)
                        {
                            throw new ArgumentException(string.Format("Unable to get DownloadState after error during force download state. Error: 0x{0:X} ({1})".Localize(), getDownloadStateCmd.Status, getDownloadStateCmd.StatusAsEnum));
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("Unable to get DownloadState after error during force download state. Timeout: {0} ms".Localize(), getDownloadStateCmd.TimeoutMs));
                        }
                    }

                    if (getDownloadStateCmd.DownloadState == 0)
                    {
                        throw new ArgumentException("Unable to force Download-Mode.".Localize());
                    }
                }

                ModuleResetCmd moduleResetCmd = new ModuleResetCmd
                {
                    DestAddr = canAddress,
                    Mode = 0 // reset
                };
                CurrentCenServer.ExecuteCmd(moduleResetCmd);
                // The return value of the reconnect is ignored; the state query that follows is
                // what detects a module that did not come back.
                CurrentCenServer.Reconnect(_timeoutReconnectMs, false, true, _waitTimeBeforeReconnectMs);

                if (!CurrentCenServer.ExecuteCmd(getDownloadStateCmd))
                {
                    if (getDownloadStateCmd.Status != 0)
                    {
                        throw new ArgumentException(string.Format("Unable to get DownloadState (after forcing and reset). Error: 0x{0:X} ({1})".Localize(), getDownloadStateCmd.Status, getDownloadStateCmd.StatusAsEnum));
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Unable to get DownloadState (after forcing and reset). Timeout: {0} ms".Localize(), getDownloadStateCmd.TimeoutMs));
                    }
                }

                if (getDownloadStateCmd.DownloadState != 255)
                {
                    throw new ArgumentException("Unable to come into Download-Mode.".Localize());
                }
            }
            else if (getDownloadStateCmd.DownloadState == 1)
            {   // 1 == component not found?
                throw new ArgumentException("Unable to come into Download-Mode (component not found ?)".Localize());
            }
        }

        public delegate void SetProgressInPercent(double value);

        #endregion

        /// <summary>
        /// Packs the sorted data records into blocks of blockSize bytes, each prefilled with 0xFF.
        /// A gap between records inside the same block is skipped, so the gap bytes stay 0xFF. A
        /// null file gives an empty list, and the last partial block is kept.
        /// </summary>
        public static IEnumerable<DataBlock> GetDataBlocksFromHex(byte blockSize, IntelHexFile hexFile, bool ignoreZeroBlock)
        {
            var dataBlocks = new List<DataBlock>();

            if (hexFile == null) return dataBlocks;

                   
            DataBlock blockToFill = null;
            uint firstAddress = uint.MaxValue; // use for fill aproach below
            // The lines are sorted in place, so the caller's hexFile is reordered.
            hexFile.Lines.Sort(); //sort by ascending full address

            var numberOfUsedDataOfCurrentBlock = 0;
            for (int ihl = 0; ihl < hexFile.Lines.Count; ihl++)
            {
                var hl = hexFile.Lines[ihl];
                if (hl.RecTyp == RecTyp.Data)
                {
                    if (ignoreZeroBlock) // SerialNumber proprietary flashing erroneously with undesired data block(s) int the initial 64kB => skip the 1st block(s) for SensIR2x firmware
                    {
                        if (hl.FullAddress < 0x10000) //SerialNumber proprietary
                            continue; //ignore ihl line;
                    }

                    uint hlByteCounter = 0; // continue filling at this (hl) offset in case of a fill.
                    do
                    {

                        if (blockToFill == null) // create new block
                        {
                            blockToFill = new DataBlock(blockSize, 255);
                            firstAddress = blockToFill.BlockAddress = hl.FullAddress + hlByteCounter;
                            numberOfUsedDataOfCurrentBlock = 0;
                        }
                        else if (hlByteCounter==0 && (firstAddress != 0xFFFF)) // fill gap with 0xFF, but do not fill the last block (addr 0xFFFF)
                        {          
                            if (hl.FullAddress > (firstAddress + numberOfUsedDataOfCurrentBlock)) // fill the gap
                            {
                                var amountToFill = System.Math.Min((hl.FullAddress - firstAddress), blockSize) - numberOfUsedDataOfCurrentBlock;
                                numberOfUsedDataOfCurrentBlock += (int)amountToFill;  // jump ahead the gap, stay in the block if possible
                            }
                        }
                        // When a gap fills the block completely, no byte is copied on this pass.
                        // The block is closed below and the same byte starts a new block on the
                        // next pass.
                        if (numberOfUsedDataOfCurrentBlock < blockSize) // add data to the blocks data array
                            blockToFill.Data[numberOfUsedDataOfCurrentBlock++] = hl.Data[hlByteCounter++];

                        if (numberOfUsedDataOfCurrentBlock == blockSize)
                        {
                            dataBlocks.Add(blockToFill);
                            blockToFill = null;
                        }
                    } while (hlByteCounter < hl.Data.Length);

                }
            } // for ihl
            // make sure that last block is not dropped
            if (blockToFill != null)
            {
                dataBlocks.Add(blockToFill);
            }

            return dataBlocks;
        }

        /// <summary>
        /// Builds one Sector per sector that a block touches, ordered by address. Its checksum is
        /// the byte sum of the written data plus 0xFF for each byte of the sector left unwritten,
        /// matching an erased flash.
        /// </summary>
        private static IList<Sector> GetAffectedSectorsAndChecksums(DownloadType downloadType, IEnumerable<DataBlock> blocks)
        {
            // On empty blocks and an associated exception during iterations, we should return an empty list
            if (blocks == null || blocks.Count() == 0)
            {
                return new List<Sector>();
            }

            SortedList<uint, Sector> sortedSectors = new SortedList<uint, Sector>();
            KeyValuePair<byte, uint>[] arr = downloadType.Sectors.ToArray();
 
            // go through all data blocks for each block, search the right sector, place it in one of its sector and count all bytes
            // how many bytes of the sector are filled
            foreach (DataBlock datablock in blocks)
            {
                // search right sector for part of the block
                // Check in arrIndex does not search in the detected sector, e.g. push one sector. If the Checksum in such a sector is 0... FW detects, that the sector
                // is clear, but it is not :-/
                for (int arrIndex = arr.Length - 1; arrIndex >= 0; arrIndex--)
                {
                    // Searches from the highest sector start downwards, so the block lands in the
                    // last sector that starts at or below its address.
                    if (arr[arrIndex].Value <= datablock.BlockAddress)
                    {
                        HandleBytes(sortedSectors, arr, arrIndex, datablock, 0);
                        break;
                    }
                }
            }

            IList<Sector> allSectors = sortedSectors.Values;

            // calculate the checksum of each sector by adding the checksum of the data blocks plus the bytes which are not filled
            foreach (Sector sector in allSectors)
            {
                // Example: a 4096-byte sector holding 128 written bytes gets 3968 * 0xFF added to
                // its checksum.
                for (uint i = sector.ByteNumbIst; i < sector.ByteNumbSoll; i++)
                {
                    sector.CheckSum += 0xff; // all not filled bytes are 0xff
                }
            }

            return allSectors;
        }

        /// <summary>
        /// Handles the bytes of a given block. It may be the same block in more than one recursion.
        /// </summary>
        /// <param name="sortedSectors">All available sector.</param>
        /// <param name="arr">Key-Value-Pair-Array of sector numbers and their start addresses.</param>
        /// <param name="arrIndex">Index of the sector in arr.</param>
        /// <param name="block">The block we have to handle.</param>
        /// <param name="blockIndex">index of the first byte of the block which has to be handled. At the begin it is 0</param>
        static private void HandleBytes(SortedList<uint, Sector> sortedSectors, KeyValuePair<byte, uint>[] arr, int arrIndex, DataBlock block, int blockIndex)
        {
            uint sectorAddress = arr[arrIndex].Value;

            Sector sector;

            if (!sortedSectors.TryGetValue(sectorAddress, out sector))
            {
                sector = new Sector();
                sector.Address = sectorAddress;
                if (arrIndex == arr.Length - 1)
                {
                    sector.ByteNumbSoll = sectorAddress - arr[arrIndex - 1].Value;
                }
                else
                {
                    sector.ByteNumbSoll = arr[arrIndex + 1].Value - sectorAddress;
                }

                sortedSectors.Add(sectorAddress, sector);
            }

            uint maxSectorAddress = sectorAddress + sector.ByteNumbSoll;
            byte[] blo = block.Data;
            uint currentBlockAddress = block.BlockAddress;

            for (; blockIndex < block.Data.Length; blockIndex++)
            {
                // Case: We are in the next sector. Start handling the remaining part and leave that method
                if (currentBlockAddress >= maxSectorAddress)
                {
                    HandleBytes(sortedSectors, arr, arrIndex + 1, block, blockIndex);
                    return;
                }

                byte currentByte = blo[blockIndex];

                sector.CheckSum += currentByte;
                sector.ByteNumbIst++;
                currentBlockAddress++;
            }
        }
    }
}
