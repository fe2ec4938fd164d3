/*
 * Coordinates several running TestCenter processes through one named memory-mapped file and one
 * named system mutex, both using the same fixed name suffix. The shared block holds a serialized
 * SharedData with three parts: a running-instance count capped by the number of usable slots, the
 * slot indexes already taken, and a flag telling whether configuration was copied. OpenCreate must
 * run before any counter, slot or config method, because Read and Write dereference the mapping
 * without a null check. Each mutating method reads the whole block, changes it and writes it back.
 * Callers passing useMutex false must therefore already hold the mutex from GetMutex.
 * PrepareSlotHandling should run before TryIncrementInstanceCounter and ActivateSlotIndex, since
 * it sets the cap and fills the slot lists.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.ExecutionManager;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using Tool.TestCenter.AppController.Composable;

namespace Tool.TestCenter.Core
{
    public class MultiInstanceHelper
    {
        [Serializable]
        private class SharedData
        {
            public int InstanceCounter { get; set; }
            public bool ConfigAlreadyCopied { get; set; }
            /// <summary>
            /// Slot indexes claimed by running instances; ActivateSlotIndex refuses any index
            /// already listed here.
            /// </summary>
            public List<int> UsedIndizees = new List<int>();
        }

        private MemoryMappedFile? _sharedMemoryMappedFile;
        private int _maxInstanceCounter; // max amount of instances
        /// <summary>
        /// Upper bound for the serialized SharedData; the mapping reserves 4 more bytes for the
        /// Int32 length prefix that Write puts in front of it.
        /// </summary>
        private readonly int _maxDataSize = 10000; // max size of shared data.
        private SharedData? _data;

        public bool WasIncremented { get; private set; }
        public int ActiveSlotIndex { get; private set; }
        public int PreferredSlotIndex { get; private set; }
        /// <summary>
        /// Before the first Read this returns a fresh empty list, so anything added to it then is
        /// not kept.
        /// </summary>
        public List<int> UsedIndizees { get => _data?.UsedIndizees ?? new List<int>(); }

        public int MaxInstanceCounter { get => _maxInstanceCounter; }
        public List<TcInstanceSlot> AllSlots { get; private set; }
        public List<TcInstanceSlot> SupportedSlots { get; private set; }
        public System.Windows.Forms.Screen[] Screens { get; private set; }

        /// <summary>
        /// Until PrepareSlotHandling runs, one instance is allowed and no slot is preferred or
        /// active (-1); the screen list is captured once here.
        /// </summary>
        public MultiInstanceHelper()
        {
            _maxInstanceCounter = 1;
            PreferredSlotIndex = -1;
            ActiveSlotIndex = -1;
            AllSlots = new List<TcInstanceSlot>();
            SupportedSlots = new List<TcInstanceSlot>();
            Screens = System.Windows.Forms.Screen.AllScreens;
        }

        public bool OpenCreate()
        {
            var mutex = GetMutex();
            try
            {
                // CreateOrOpen lets the first process create the 10004-byte mapping and later ones
                // attach to it; a fresh mapping is zero-filled, so the first Read sees length 0
                // and starts from an empty SharedData.
                _sharedMemoryMappedFile = MemoryMappedFile.CreateOrOpen("TestCenter_9E2C1DBE-A5EE-4E2C-A6B5-287E24E321C3", _maxDataSize + 4, MemoryMappedFileAccess.ReadWrite);
                return _sharedMemoryMappedFile != null;
            }
            finally
            {
                ReleaseMutex(mutex);
            }
        }

        /// <summary>
        /// Without a controller, or when it does not support multiple instances, nothing changes
        /// and the cap stays at 1.
        /// </summary>
        public void PrepareSlotHandling(AppController.Composable.ITestCenterApplicationController? tcac, int preferredSlotIndex)
        {
            if (tcac != null && tcac.SupportsMultipleInstances)
            {
                var supportedMonitorCount = Screens.Length;
                // The preferred index is taken only when it lies within the controller's slots and
                // its slot passes the same monitor check; otherwise it stays -1.
                if (preferredSlotIndex >= 0 && preferredSlotIndex < tcac.Slots.Count)
                {
                    var supportedSlot = tcac.Slots[preferredSlotIndex];
                    // A slot passes when its MonitorIndex does not exceed the screen count; e.g.
                    // with two screens, MonitorIndex 0, 1 or 2 passes and 3 is dropped.
                    if (supportedSlot.MonitorIndex <= supportedMonitorCount)
                    {
                        PreferredSlotIndex = preferredSlotIndex;
                    }
                }
                // AllSlots keeps every slot so ActivateSlotIndex can range-check against it, while
                // only SupportedSlots set the instance cap; a second call appends the slots again.
                foreach (var supportedSlot in tcac.Slots)
                {
                    AllSlots.Add(supportedSlot);
                    if (supportedSlot.MonitorIndex <= supportedMonitorCount)
                    {
                        SupportedSlots.Add(supportedSlot);
                    }
                }
                // E.g. three slots with two passing gives a cap of 2; none passing still gives 1.
                _maxInstanceCounter = System.Math.Max(1, SupportedSlots.Count);
            }
        }

        /// <summary>
        /// Disposing under the mutex keeps it from cutting into another process's read-modify-write
        /// of the block.
        /// </summary>
        public void Close()
        {
            var mutex = GetMutex();
            try
            {
                _sharedMemoryMappedFile?.Dispose();
                _sharedMemoryMappedFile = null;
                return;
            }
            finally
            {
                ReleaseMutex(mutex);
            }
        }

        public int InstanceCounter => _data?.InstanceCounter ?? 0;

        /// <summary>
        /// Returns false without writing once the shared count has reached the cap; WasIncremented
        /// records that this process added to the count.
        /// </summary>
        public bool TryIncrementInstanceCounter(bool useMutex)
        {
            var mutex = useMutex ? GetMutex() : null;
            try
            {
                // Reading fresh each time picks up whatever other processes wrote since this one
                // last looked.
                Read();

                if (_data!.InstanceCounter >= _maxInstanceCounter)
                {
                    return false;
                }

                _data.InstanceCounter++;
                Write();
                WasIncremented = true;
                return true;
            }
            finally
            {
                ReleaseMutex(mutex);
            }
        }

        /// <summary>
        /// The range check runs before Read, so an out-of-range index returns false without
        /// touching shared memory; the index refers to AllSlots, not SupportedSlots.
        /// </summary>
        public bool ActivateSlotIndex(int index, bool useMutex)
        {
            var mutex = useMutex ? GetMutex() : null;
            try
            {
                if (index < 0 || index >= AllSlots.Count)
                {
                    return false;
                }

                Read();

                if (_data!.UsedIndizees.Contains(index))
                {
                    return false;
                }

                _data.UsedIndizees.Add(index);
                Write();
                ActiveSlotIndex = index;
                return true;
            }
            finally
            {
                ReleaseMutex(mutex);
            }
        }

        /// <summary>
        /// Undoes the increment and the slot claim in one locked step: the count never goes below
        /// 0, and the active slot is removed if listed. Returns whether instances are still
        /// counted; e.g. 2 to 1 gives true, 1 to 0 gives false.
        /// </summary>
        public bool DecrementInstanceCounterAndDeactivateCurrentSlotIndex(bool useMutex)
        {
            var mutex = useMutex ? GetMutex() : null;
            try
            {
                Read();

                if (_data!.InstanceCounter > 0)
                {
                    _data.InstanceCounter--;
                }

                if (_data.UsedIndizees.Contains(ActiveSlotIndex))
                {
                    _data.UsedIndizees.Remove(ActiveSlotIndex);
                }

                Write();
                WasIncremented = false;
                ActiveSlotIndex = -1;
                return _data.InstanceCounter > 0;
            }
            finally
            {
                ReleaseMutex(mutex);
            }
        }

        public bool GetConfigAlreadyCopied(bool useMutex)
        {
            var mutex = useMutex ? GetMutex() : null;
            try
            {
                Read();

                return _data!.ConfigAlreadyCopied;
            }
            finally
            {
                ReleaseMutex(mutex);
            }
        }

        public void SetConfigAlreadyCopied(bool isCopied, bool useMutex)
        {
            var mutex = useMutex ? GetMutex() : null;
            try
            {
                Read();

                _data!.ConfigAlreadyCopied = isCopied;
                Write();
            }
            finally
            {
                ReleaseMutex(mutex);
            }
        }

        /// <summary>
        /// Returns the named mutex owned by the calling thread, to be paired with ReleaseMutex on
        /// the same thread. A newly created mutex is owned at once through initiallyOwned. If
        /// another process created the name first, the constructor grants no ownership, hence the
        /// wait.
        /// </summary>
        public static Mutex GetMutex()
        {
            var mutexName = @"Global\TestCenter_9E2C1DBE-A5EE-4E2C-A6B5-287E24E321C3";
            if (Mutex.TryOpenExisting(mutexName, out var mutex))
            {
                mutex.WaitOne(); // we need to wait, otherwise there are crashes sometimes.
            }
            else
            {
                mutex = new Mutex(true, mutexName, out var isNewMutex);
                if (isNewMutex == false)
                {
                    mutex.WaitOne(); // we need to wait, otherwise there are crashes sometimes.
                }
            }
            return mutex;
        }

        public static void ReleaseMutex(Mutex? mutex)
        {
            // Null comes from useMutex false: the caller holds the lock itself and releases it
            // elsewhere.
            if (mutex == null)
            {
                return;
            }

            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Block layout: an Int32 byte count at offset 0, followed by that many bytes of serialized
        /// SharedData. A count of 0 means nothing has been written yet.
        /// </summary>
        private bool Read()
        {
#pragma warning disable CA1416 // Plattformkompatibilität überprüfen
            using (var viewAccessor = _sharedMemoryMappedFile!.CreateViewAccessor())
#pragma warning restore CA1416 // Plattformkompatibilität überprüfen
            {
                var offset = 0;
                var count = viewAccessor.ReadInt32(offset);
                if (count == 0)
                {
                    _data = new SharedData();
                }
                else
                {
                    offset += 4;
                    var buffer = new byte[count];
                    viewAccessor.ReadArray(offset, buffer, 0, count);
                    // The ByteArrayToObject extension turns the bytes back into a SharedData,
                    // replacing whatever this process held before.
                    _data = buffer.ByteArrayToObject<SharedData>();
                }
                return true;
            }
        }

        /// <summary>
        /// Always rewrites from offset 0. A shorter payload leaves old bytes past its end, which
        /// Read ignores because it trusts the length prefix.
        /// </summary>
        private void Write()
        {
#pragma warning disable CA1416 // Plattformkompatibilität überprüfen
            using (var viewAccessor = _sharedMemoryMappedFile!.CreateViewAccessor())
#pragma warning restore CA1416 // Plattformkompatibilität überprüfen
            {
                var offset = 0;
                var buffer = _data!.ObjectToByteArray();
                var count = buffer.Length;
                viewAccessor.Write(offset, count);
                offset += 4;
                viewAccessor.WriteArray(offset, buffer, 0, count);
                // Flush pushes the view's changes to the mapping before the accessor is disposed.
                viewAccessor.Flush();
            }
        }
    }
}
