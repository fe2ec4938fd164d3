/*
 * Reference-counts one shared object: the first Lease caches it, and later Lease or Release calls
 * must pass that same reference. When releases bring the count below one, the object is disposed
 * if it implements IDisposable and then dropped. StaticCounter is shared by all counters with the
 * same TInstance.
 */
using System;

namespace CALREFEN.Common.Utility
{
    public class InstanceCounter<TInstance> where TInstance : class
    {
        // Instance counting
        public TInstance Instance { get; private set; }
        public ulong Counter { get; private set; }
        public static ulong StaticCounter { get; private set; }

        // Constructor
        public InstanceCounter(TInstance instance)
        {
            // First lease (init)
            Lease(instance);
        }

        // Lease and release
        public ulong Lease(TInstance instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");
            // The comparison is by reference, since == on a class-constrained type parameter
            // ignores operator overloads, so an equal but distinct object is rejected.
            if (Instance == null) Instance = instance;
            else if (Instance != instance) throw new ArgumentException("given argument was not the same as the chached one", "instance");
            Lease();
            return Counter;
        }
        public TInstance Lease()
        {
            StaticCounter++;
            Counter++;
            return Instance;
        }
        public ulong Release(TInstance instance)
        {
            if (instance == null) throw new ArgumentNullException("Instance can not be null");
            if (Instance == null) throw new ArgumentNullException("cached instance not set", "_instance");
            if (Instance != instance) throw new ArgumentException("given argument was not the same as the chached one", "instance");
            return Release();
        }
        public ulong Release()
        {
            StaticCounter--;
            Counter--;
            // Example: two leases give Counter 2, the first Release leaves 1, and the second
            // reaches 0, disposing and clearing Instance.
            if (Counter < 1)
            {
                IDisposable instance = Instance as IDisposable;
                instance?.Dispose();

                //Destroy
                Instance = null;
            }
            return Counter;
        }
        public void Destroy()
        {
            StaticCounter--;
            // Forcing the count to one makes the following Release reach zero and dispose the
            // instance.
            Counter = 1;
            Release();
        }
    }
}
