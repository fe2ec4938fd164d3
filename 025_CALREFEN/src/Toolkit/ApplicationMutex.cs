/*
 * Uses a named machine-wide mutex, keyed by a GUID, to detect or claim a running instance.
 * GetIsInUse only probes and then closes its handle, while Open keeps the mutex in a static field
 * until Close releases it. The access rule gives everyone full control, so processes running under
 * other accounts can open the same mutex.
 */
using CALREFEN.Common.Extensions;
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace CALREFEN.Toolkit
{
    public static class ApplicationMutex
    {
        /// <summary>
        /// The Global\ prefix puts the name in the global kernel namespace, which is shared by all
        /// sessions.
        /// </summary>
        const string MutexIDFormatString = @"Global\{0}";

        private static Mutex _mutex;

        public static bool GetIsInUse(Guid uniqueID)
        {
            // Based on https://docs.microsoft.com/en-us/dotnet/api/microsoft.concurrency.mutex.openexisting?view=netframework-4.7.2
            MutexAccessRule rule = new MutexAccessRule(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            MutexRights.FullControl, AccessControlType.Allow);

            MutexSecurity mSec = new MutexSecurity();
            mSec.AddAccessRule(rule);

            bool createdNew;
            var mutexTest = new Mutex(true, MutexIDFormatString.Format(uniqueID), out createdNew, mSec);

            // The probe handle is closed at once; only createdNew carries the answer.
            mutexTest.Close();

            return !createdNew;
        }

        public static bool Open(Guid uniqueID)
        {
            MutexAccessRule rule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl, AccessControlType.Allow);

            MutexSecurity mSec = new MutexSecurity();
            mSec.AddAccessRule(rule);

            bool createdNew;
            // Replaces any handle kept from an earlier Open. Ownership is granted only when
            // createdNew is true, and Close needs a prior Open.
            _mutex = new Mutex(true, MutexIDFormatString.Format(uniqueID), out createdNew, mSec);

            return createdNew;
        }

        public static void Close()
        {
            _mutex.Close();
        }
    }
}
