/*
 * Keeps process-wide service objects in one static dictionary keyed by string, and every public
 * method holds the same lock object. An object added without a key is stored under its runtime
 * type name. Lookups by type scan all values for an exact or assignable type and return the first
 * match. The generic helpers call the other methods while already holding the lock, which works
 * because a C# lock can be re-entered by the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Common
{
    public static class ServiceLocator
    {
        private static readonly IDictionary<string, object> Services = new Dictionary<string, object>();
        private static readonly object ServiceLock = new object();

        public static bool Add(object service, bool replaceIfExists = true)
        {
            // Type.ToString gives the full type name, so a second instance of the same class
            // replaces the first unless replaceIfExists is false.
            return Add(service.GetType().ToString(), service, replaceIfExists);
        }

        public static bool Add(string key, object service, bool replaceIfExist = true)
        {
            //Checks/Locks
            lock (ServiceLock)
            {
                if (ContainsService(key))
                {
                    if (replaceIfExist)
                    {
                        // The old entry is removed first because Dictionary.Add throws on an
                        // existing key.
                        Remove(key);
                    }
                    else
                    {
                        return false;
                    }
                }

                //Add now
                Services.Add(key, service);
            }
            return true;
        }

        public static void Remove(string key)
        {
            lock (ServiceLock)
            {
                if (Services.ContainsKey(key))
                {
                    Services.Remove(key);
                }
            }
        }

        public static void Remove(Type serviceType)
        {
            lock (ServiceLock)
            {
                //Remove any serviceType, even IA
                foreach (var idxKey in Services.Where(sv => sv.Value.GetType() == serviceType || serviceType.IsAssignableFrom(sv.Value.GetType())).Select(svc => svc.Key).ToList())
                {
                    // Keys are copied by ToList before removal, since changing the dictionary
                    // while enumerating it throws; passing a base type or interface removes every
                    // instance derived from or implementing it.
                    Services.Remove(idxKey);
                }
            }
        }

        public static void Remove(object serviceInstance)
        {
            if (serviceInstance == null)
            {
                throw new ArgumentNullException("serviceInstance");
            }

            lock (ServiceLock)
            {
                // Matching uses reference equality, so only entries holding this exact object are
                // removed, whatever their key.
                foreach (var idxKey in Services.Where(sv => sv.Value == serviceInstance).Select(svc => svc.Key).ToList())
                {
                    Services.Remove(idxKey);
                }
            }
        }

        public static bool ContainsService(string key)
        {
            lock (ServiceLock)
            {
                return Services.ContainsKey(key);
            }
        }

        public static bool ContainsService(Type serviceType)
        {
            lock (ServiceLock)
            {
                return Services.Values.Any(sv => sv.GetType() == serviceType || serviceType.IsInstanceOfType(sv));
            }
        }

        public static object Get(Type serviceType)
        {
            lock (ServiceLock)
            {
                //Get by type instead
                if (!ContainsService(serviceType))
                {
                    throw new ApplicationException(string.Format("Service of type {0} does not exist.", serviceType));
                }
                // When several entries match, the first in the dictionary's enumeration order is
                // returned.
                var result = Services.FirstOrDefault(sv => sv.Value.GetType()== serviceType || serviceType.IsInstanceOfType(sv.Value));
                return result.Value;
            }
        }

        public static object Get(string key)
        {
            lock (ServiceLock)
            {
                if (!Services.ContainsKey(key))
                {
                    throw new ApplicationException(string.Format("Service with key {0} does not exist.", key));
                }
                return Services[key];
            }
        }

        public static TType GetOrAdd<TType>(Func<TType> addFactory)
        {
            lock (ServiceLock)
            {
                if (!ContainsService(typeof(TType)))
                {
                    // The factory runs inside the lock, and its result is keyed by its own runtime
                    // type name, which may differ from TType if it returns a subtype.
                    Add(addFactory(), true);
                }
                return (TType)Get(typeof(TType));
            }
        }

        public static TType Get<TType>() where TType : class
        {
            lock (ServiceLock)
            {
                if (!ContainsService(typeof (TType)))
                {
                    throw new ApplicationException(string.Format("Service with key {0} does not exist.", typeof (TType)));
                }
                return (TType) Get(typeof (TType));
            }
        }

        public static TType TryGet<TType>() where TType : class
        {
            lock (ServiceLock)
            {
                // Returns null instead of throwing when nothing matches.
                return ContainsService(typeof(TType)) ? (TType)Get(typeof(TType)) : null;
            }
        }
    }
}
