using System.IO;

namespace CALREFEN.Data
{
    /// <summary>
    /// Abstracts the persistence layer
    /// </summary>
    /// <typeparam name="TType">Type of object to persist</typeparam>
    public interface IPersistenceProvider<TType>
    {
        /// <summary>
        /// Load reads existing data; LoadOrCreate also covers the case where nothing has been
        /// stored yet.
        /// </summary>
        TType Load();
        TType LoadOrCreate();
        /// <summary>
        /// Reads from a stream the caller supplies instead of the provider's own store.
        /// </summary>
        TType LoadStream(Stream stream);

        void Save(TType value);
        void Delete();
    }
}
