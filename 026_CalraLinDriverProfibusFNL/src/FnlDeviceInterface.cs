/*
 * Wraps one native FNL object in a managed, disposable API for exchanging process data with
 * PROFIBUS slaves. Init allocates the native object on first use and initializes it for an
 * address. Send stages bytes in the send image and runs one exchange cycle, and SendReceive then
 * copies from the receive image. Close frees the native object, and both Dispose and the finalizer
 * reach it, so Init must come before any data call and can run again after Close.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace CalraLin.Driver.Profibus.FNL
{
    public class FNLDeviceInterface : IDisposable
    {
        /// <summary>
        /// Null before Init and after Close, so Send, SendReceive and GetSlavesOffsetAddress need a
        /// prior Init.
        /// </summary>
        private unsafe FNLBase* _fnl;
        private bool _initialized;

        public FNLDeviceInterface()
        {
        }

        #region Dispose and Finalize

        private void OnFinalize()
        {
            Close();
        }

        ~FNLDeviceInterface()
        {
            Dispose(false);
        }
        #endregion

        public virtual bool IsInitialized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _initialized;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            protected set
            {
                _initialized = value;
            }
        }

        public virtual unsafe void Init(string ipaddress)
        {
            if (!IsInitialized)
            {
                if (_fnl == null)
                {
                    this._fnl = FNLBase.Create();
                }
                // The address is checked after creation, so an empty one still leaves an allocated
                // native object, which Close releases.
                if (string.IsNullOrEmpty(ipaddress))
                {
                    throw new System.ArgumentException("IPAddress");
                }
                FNLBase.InitFnlDevice(_fnl, ipaddress);
                _initialized = true;
            }
        }

        public virtual unsafe void SendReceive(byte[] sendData, ref byte[] recvData, int offsetAddress, int slaveId)
        {
            if (recvData == null)
            {
                throw new ArgumentException("Receive data must not be null. Use Send() instead.");
            }
            if (recvData.Length == 0)
            {
                throw new ArgumentException("Length of receive data must not be null. Use Send() instead.");
            }
            // The receive image is read at the same offset used for sending: recvData.Length bytes
            // from offsetAddress, after Send's exchange cycle.
            Send(sendData, offsetAddress, slaveId);
            for (int i = 0; i < recvData.Length; i++)
            {
                recvData[i] = _fnl->getRecvData(offsetAddress + i);
            }
        }

        public virtual unsafe void Send(byte[] sendData, int offsetAddress, int slaveId)
        {
            byte noOfBytesRecv = _fnl->getNoOfBytesRecv(slaveId);
            int dataLen = sendData.Length;
            // The limit is the slave's receive byte count: with 4 configured, a 4-byte array
            // passes and a 5-byte array throws before anything is staged.
            if (dataLen > noOfBytesRecv)
            {
                throw new ArgumentException(string.Format("Length of data to send ({0})> input length ({1}).", dataLen, noOfBytesRecv));
            }
            for (int i = 0; i < sendData.Length; i++)
            {
                _fnl->setSendData(offsetAddress + i, sendData[i]);
            }
            uint sEx = _fnl->externalIO();
            if (sEx != 0)
            {
                throw new IOException(sEx + ". error occured while communicating with FNL");
            }
        }

        public virtual unsafe int GetSlavesOffsetAddress(int slaveId)
        {
            return _fnl->getDataOffset(slaveId);
        }

        public virtual unsafe void Close()
        {
            // Clearing the pointer and the flag lets a later Init allocate a fresh object and
            // makes a second Close do nothing.
            FNLBase* tmp = _fnl;
            if (tmp != null)
            {
                FNLBase.Destroy(tmp);
                _fnl = null;
                _initialized = false;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            else
            {
                // The finalizer path also closes, so the native object is freed even when Dispose
                // is never called.
                OnFinalize();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
