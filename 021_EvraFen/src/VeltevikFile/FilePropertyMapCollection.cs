/*
 * A list of FilePropertyMap entries with lookups by primary column name and a check that no column
 * name is defined twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace EvraFen.VeltevikFile
{
    public class FilePropertyMapCollection : List<FilePropertyMap>
    {
        /// <summary>
        /// Only primary names are returned, not aliases.
        /// </summary>
        public List<string> GetCsvColumnNames() => this.Select(csvPropertyMap => csvPropertyMap.FilePropertyName).ToList();

        /// <summary>
        /// A case-sensitive comparison against primary names only, so an alias never matches.
        /// </summary>
        public bool ContainsCsvColumnName(string value) => this.Any(csvProperyMap => csvProperyMap.FilePropertyName.Equals(value));

        /// <summary>
        /// Returns null when no map has that primary name.
        /// </summary>
        public FilePropertyMap this[string csvColumnName] => this.FirstOrDefault(csvPropertyMap => csvPropertyMap.FilePropertyName.Equals(csvColumnName));

        /// <summary>
        /// Collects every name, aliases included, so a clash between two maps or inside a single
        /// map throws ArgumentException naming the first repeated column.
        /// </summary>
        public void CheckForDuplicatedColumnNames()
        {
            var propertyNames = new List<string>();
            foreach (var filePropertyMap in this)
            {
                foreach (var propertyName in filePropertyMap.FilePropertyNames)
                {
                    propertyNames.Add(propertyName);
                }
            }
            foreach (var propertyName in propertyNames)
            {
                if (propertyNames.Count(p => p.Equals(propertyName)) > 1)
                {
                    throw new ArgumentException("Duplicate definition for column '" + propertyName + "'");
                }
            }
        }
    }
}
