/*
 * Wraps one item of an OPC group. The constructor describes the item in COM-allocated memory, adds
 * it with AddItems, registers the returned handle through ItemHandle and reads the cached value
 * once. Read and Write then use that handle through the synchronous IO interface of the same COM
 * object. Remove detaches the item, after which the object cannot be used.
 */
using System;
using System.Runtime.InteropServices;
using CALREFEN.Common.Extensions;
using CALREFEN.IO.OPC.Interface;

namespace CALREFEN.IO.OPC.Data
{
    public class OPCItem
    {
        #region Delegates

        public delegate void ItemDataChangedEventHandler(object sender, OPCItem args);

        #endregion

        private IOPCItemMgt _itemInterface;
        private IOPCSyncIO _syncInterface;
        private bool _active;
        private object _data;
        private int _itemHandle;

        internal OPCItem(IOPCItemMgt itemInterface, string itemID, string accessPath, Type valueType)
        {
            ItemID = itemID.ToASCII();
            AccessPath = null;
            // A blank or whitespace access path is passed as null.
            if (!String.IsNullOrWhiteSpace(accessPath))
            {
                AccessPath = accessPath.ToASCII();
            }
            _active = true;
            ValueType = valueType;
            _itemInterface = itemInterface;
            // The same COM object must also implement IOPCSyncIO; otherwise this cast throws
            // InvalidCastException.
            _syncInterface = (IOPCSyncIO)itemInterface;

            // Sized for a single definition; an unsupported valueType makes ConvertToVarType throw
            // ArgumentException while the definition is built, before AddItems runs.
            IntPtr pposint = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(OPCItemDefinition)));
            Marshal.StructureToPtr(new OPCItemDefinition
            {
                bActive = _active,
                dwBlobSize = 0,
                hClient = 0x32,
                pBlob = IntPtr.Zero,
                szAccessPath = AccessPath,
                szItemID = ItemID,
                wReserved = 0,
                vtRequestedDataType = (short)VarEnumTypeConverter.ConvertToVarType(valueType)
            },
            pposint, false);

            IntPtr ptr;
            IntPtr ptrInt;
            int success = _itemInterface.AddItems(1, pposint, out ptr, out ptrInt);
            // The handle and error code are read from the returned buffers, when present, before
            // they are freed; the handle is only applied once the HRESULT shows success.
            int handle = ptr == IntPtr.Zero ? 0 : Marshal.ReadInt32(ptr);
            int errorCode = ptrInt == IntPtr.Zero ? success : Marshal.ReadInt32(ptrInt);
            Marshal.FreeCoTaskMem(pposint);
            Marshal.FreeCoTaskMem(ptr);
            Marshal.FreeCoTaskMem(ptrInt);
            // Only S_OK counts as success; the message shows the per-item error when that buffer
            // was returned, otherwise the HRESULT.
            if (success != HRESULT.S_OK)
            {
                throw new COMException($"Adding item {ItemID} to group failed with error code 0x{errorCode:X}.", success);
            }
            // The setter passes the returned handle as the value of both handle arrays given to
            // SetClientHandles.
            ItemHandle = handle;
            // Fills Value and TimeStamp from the server cache right away.
            Read();

        }

        internal void Remove()
        {
            IntPtr pposint;
            int success = _itemInterface.RemoveItems(1, new[] { _itemHandle }, out pposint);
            if (HRESULT.Failed(success))
            {
                throw new COMException($"Removing item {ItemID} failed with error code {success}.", success);
            }
            // Reached only on success; with the interfaces cleared, later Read, Write, Active or
            // ItemHandle calls dereference null.
            _itemHandle = 0;
            _itemInterface = null;
            _syncInterface = null;
        }

        #region Public Elements

        internal int ItemHandle
        {
            get { return _itemHandle; }
            set
            {
                IntPtr pposint;
                _itemInterface.SetClientHandles(1, new[] { value }, new[] { value }, out pposint);
                _itemHandle = value;
            }
        }

        public string AccessPath { get; }

        public string ItemID { get; }

        public bool Active
        {
            get { return _active; }
            set
            {
                IntPtr pposint;
                _itemInterface.SetActiveState(1, new[] { ItemHandle }, value, out pposint);
                _active = value;
            }
        }

        public object Value
        {
            get { return _data; }
            internal set
            {
                var oldValue = _data;
                _data = value;
                // DataChanged fires when the previous value was null or differs by Equals: 5
                // replaced by a boxed 5 raises nothing, while a new array with equal contents
                // does, since arrays compare by reference.
                if (oldValue == null || !oldValue.Equals(_data))
                {
                    DataChanged?.Invoke(this, this);
                }
            }
        }

        public Type ValueType { get; }

        public DateTime TimeStamp { get; set; }

        #endregion

        [DllImport("oleaut32.dll")]
        static extern int VariantClear(IntPtr addrofvariant);

        public object Read()
        {
            IntPtr pposint;
            IntPtr ppposint;
            // Reads from the server cache, not from the device.
            int success = _syncInterface.Read(OPCDataSource.OPC_DS_CACHE, 1, new[] { ItemHandle }, out pposint, out ppposint);
            if (success < 0)
            {
                Marshal.ThrowExceptionForHR(success);
            }
            int dataPtr = (int)ppposint;
            int timePtr = (int)pposint;
            if (dataPtr == 0 || timePtr == 0)
            {
                Marshal.ThrowExceptionForHR(HRESULT.E_ABORT);
            }

            // The first Int32 at ppposint is treated as a status. Only when it is not negative are
            // the FILETIME at offset 4 of pposint (converted to local time) and the VARIANT at
            // offset 16 taken; otherwise the previous _data is returned.
            if (Marshal.ReadInt32((IntPtr)dataPtr) >= 0)
            {
                TimeStamp = DateTime.FromFileTime(Marshal.ReadInt64((IntPtr)(timePtr + 4)));
                _data = Marshal.GetObjectForNativeVariant((IntPtr)(timePtr + 16));
                // Frees what the native VARIANT holds once it has been copied into a managed
                // object.
                VariantClear((IntPtr)(timePtr + 16));
            }

            Marshal.FreeCoTaskMem(pposint);
            Marshal.FreeCoTaskMem(ppposint);

            return _data;
        }

        public void Write(object data)
        {
            IntPtr ptr;
            int success = _syncInterface.Write(1, new[] { ItemHandle }, new[] { data }, out ptr);
            Marshal.FreeCoTaskMem(ptr);
            if (HRESULT.Failed(success))
            {
                Marshal.ThrowExceptionForHR(success);
            }
            // The cached value is updated only after a successful write, and directly, so
            // DataChanged is not raised.
            _data = data;
        }

        #region Events

        /// <summary>
        /// Raised only by Value's internal setter, with the item as both sender and argument; Read
        /// and Write change the value without raising it.
        /// </summary>
        public event ItemDataChangedEventHandler DataChanged;

        #endregion
    }
}
