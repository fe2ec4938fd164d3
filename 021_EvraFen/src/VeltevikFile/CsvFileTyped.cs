/*
 * A CSV file that loads straight into a list of TType objects through the generic
 * LoadFromFile<TType>, then passes that list through an overridable hook before returning it.
 */
using System.Collections.Generic;
using EvraFen.Data;
using EvraFen.Utilities;

// ReSharper disable once CheckNamespace
namespace EvraFen.VeltevikFile
{
    public class CsvFileTyped<TType> : CsvFile where TType : new()
    {
        public CsvFileTyped(string filePath) : base(filePath)
        {
        }

        public CsvFileTyped(string filePath, Table content) : base(filePath, content)
        {
        }

        public List<TType> LoadFromFile()
        {
            return UpdateLoadedData(this.LoadFromFile<TType>());
        }

        /// <summary>
        /// Hook for subclasses to adjust or filter the loaded objects; by default it returns the
        /// list unchanged.
        /// </summary>
        protected virtual List<TType> UpdateLoadedData(List<TType> list)
        {
            return list;
        }

    }

}
