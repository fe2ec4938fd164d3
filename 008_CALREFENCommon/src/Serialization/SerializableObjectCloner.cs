using System;
using System.IO;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Serialization
{
    public static class SerializableObjectCloner
    {
        /// <summary>
        /// Provides a method for performing a deep copy of an object.
        /// Data contract serialization is used to perform the copy.
        /// </summary>
        public static T Clone<T>(T source)
        {
            // Checks the declared T, not source's runtime type, and this test runs before the null
            // check, so a null argument of a non-serializable T still throws.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (ReferenceEquals(source, null))
            {
                return default(T);
            }

            // PreserveObjectReferences keeps shared references and cycles in the copy; without it
            // a cyclic graph throws and a shared object is duplicated. Uses the runtime type so
            // derived members are copied too.
            var serializer = new DataContractSerializer(source.GetType(), new DataContractSerializerSettings { PreserveObjectReferences = true });
            Stream stream = new MemoryStream();
            using (stream)
            {
                serializer.WriteObject(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                // The cast throws InvalidCastException if the runtime type is not assignable to T.
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
