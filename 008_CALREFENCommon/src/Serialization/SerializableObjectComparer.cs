using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Serialization
{
    public static class SerializableObjectComparer
    {
        /// <summary>
        /// Provides a method for performing a deep Comparison of an object.
        /// Data contract serialization is used to perform the Comparison and the comparison is done at byte level
        /// </summary>
        public static bool Compare<T>(T l, T r)
        {
            // Two nulls are equal; exactly one null is unequal.
            if (ReferenceEquals(l, null)) return ReferenceEquals(r, null);
            if (ReferenceEquals(r, null)) return false;

            // Built from typeof(T), not the runtime type, so a derived instance whose type is not
            // known to the serializer throws.
            var ser = new DataContractSerializer(typeof(T));

            using (var lms = new MemoryStream())
            using (var rms = new MemoryStream())
            {
                ser.WriteObject(lms, l);
                var lbytes = lms.ToArray();

                ser.WriteObject(rms, r);
                var rbytes = rms.ToArray();

                // Compares raw serialized bytes, so the result depends on the serializer's output
                // order. Members that are not serialized are ignored.
                return lbytes.SequenceEqual(rbytes);
            }
        }
    }
}
