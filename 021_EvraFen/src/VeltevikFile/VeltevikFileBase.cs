using EvraFen.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using EvraFen.Services;
using EvraFen.Utilities;

// ReSharper disable once CheckNamespace
namespace EvraFen.VeltevikFile
{
    /// <summary>
    /// Base for file loaders that turn a data matrix into typed objects; subclasses only supply the
    /// matrix, header detection and mapping happen here.
    /// </summary>
    public abstract class VeltevikFileBase : IVeltevikFile, IUpdateHashProvider
    {
        /// <summary>
        /// The Mapping for the properties as collection
        /// </summary>
        protected readonly FilePropertyMapCollection PropertyMap = new FilePropertyMapCollection();

        /// <summary>
        /// List with the properties found in the file with a possible mapping included
        /// </summary>
		protected List<VeltevikFileProperty> veltevikFileProperties = new List<VeltevikFileProperty>();

        /// <summary>
        /// The name of the property where all non mapped properties are written to, 
        /// so that later these proeprties may be retrieved by reflection
        /// (the reflected property is a generic <see cref="Dictionary{TKey,TValue}"/> with a string as key a value)
        /// </summary>
        public string NotMappedPropertiesPropertyName { get; set; }

        /// <summary>
        /// Returns the file path
        /// </summary>
        public string FilePath { get; protected set; }

        /// <summary>
        /// Returns <c>true</c> if the file for this loader exist, otherwise <c>false</c>
        /// </summary>
        public bool Exists => File.Exists(FilePath);

        /// <summary>
        /// If the file at path <see cref="FilePath"/> not exists, we can simulate a blank
        /// data set, if we receive trigger such a call
        /// </summary>
        public bool CreateEmptyDataSetIfFileNotExists { get; set; }

        /// <summary>
        /// The excel content
        /// </summary>
        public Table Content { get; set; }

        /// <summary>
        /// The date and time that a data source was updated
        /// </summary>
        public DateTime LastWriteTime => new FileInfo(FilePath).LastWriteTime;

        /// <summary>
        /// Hash that documents the last update (currently just a wrapped for LastWriteTime as a string)
        /// </summary>
        public string UpdateHash => DateTimeUtility.GetReadableTimeStamp(LastWriteTime);

        /// <summary>
        /// Method to developer specific excel accesses and creation of a data matrix
        /// </summary>
        /// <returns>The data matrix</returns>
        /// <exception cref="InvalidDataException"></exception>
        protected abstract DataMatrix LoadDataMatrixFromFile();

        /// <summary>
        /// Load the table from the file
        /// </summary>
        public List<TType> LoadFromFile<TType>() where TType : new()
        {
            #region Initial checks

            // Checks run before any file access, so a missing mapping fails even when the file is
            // absent.
            if (string.IsNullOrWhiteSpace(FilePath))
                throw new ArgumentNullException(nameof(FilePath));

            if (PropertyMap.Count == 0)
                throw new InvalidOperationException("At least one mapping must be specified");

            if (!File.Exists(FilePath))
            {
                // With this flag a missing file yields an empty list rather than an exception; a
                // present but headerless file still throws.
                if (CreateEmptyDataSetIfFileNotExists)
                    return new List<TType>();

                throw new FileNotFoundException($"File '{FilePath}' not found", FilePath);
            }
            #endregion


            #region Prepare header mapping

            // Clear the current property list
            veltevikFileProperties.Clear();

            // The property list is cleared first, so results from an earlier call never mix with
            // this file's columns.
            var matrix = LoadDataMatrixFromFile();

            // Detect the row with the mapping columns
            int headerRowIndex = -1;
            // The header row is the first row holding any mapped column name, so title or blank
            // rows above it are skipped.
            for (int rowIndex = 0; rowIndex < matrix.Count; rowIndex++)
            {
                
                DataMatrixRow row = matrix[rowIndex];
                for (int columnIndex = 0; columnIndex < @row.Count; columnIndex++)
                {
                    // Only string cells can match a column name; numeric or date cells are never
                    // taken as header text.
                    var cellValue = row[columnIndex].Value as string;
                    if(string.IsNullOrWhiteSpace(cellValue))
                        continue;

                    cellValue = cellValue.Trim();
                    if (PropertyMap.ContainsCsvColumnName(cellValue))
                    {
                        headerRowIndex = rowIndex;
                        break;
                    }
                }
                if (headerRowIndex != -1)
                    break;
            }

            // No row contained a mapped name, so nothing could be matched to the target type.
            if (headerRowIndex == -1)
                throw new InvalidDataException($"Can not find the header row");

            var headerRow = matrix[headerRowIndex];

            // Add all csv properties that can be found in the file
		    for (var columnIndex = 0; columnIndex < headerRow.Count; columnIndex++)
            {
				string csvProperty = headerRow[columnIndex].Value as string;
				if (string.IsNullOrWhiteSpace(csvProperty))
                    continue;
                csvProperty = csvProperty.Trim();
                // Trimmed titles keep their column index, so a value still reads from its original
                // column after renaming.
                if (string.IsNullOrWhiteSpace(csvProperty))
                    continue;
                veltevikFileProperties.Add(new VeltevikFileProperty(csvProperty, columnIndex));
            }

            // Rename property titles
            var duplicatedPropertyOccuranceDictionary = new Dictionary<string, int>();
            // Each title's next suffix number starts at 1 and is shared across all its repeats.
            var duplicatedPropertyIndexDictionary = new Dictionary<string, int>();

            foreach (var field in veltevikFileProperties)
            {
                if (duplicatedPropertyOccuranceDictionary.ContainsKey(field.PropertyTitle))
                    duplicatedPropertyOccuranceDictionary[field.PropertyTitle] += 1;
                else
                    duplicatedPropertyOccuranceDictionary.Add(field.PropertyTitle, 1);
                
                if (!duplicatedPropertyIndexDictionary.ContainsKey(field.PropertyTitle))
                    duplicatedPropertyIndexDictionary.Add(field.PropertyTitle, 1);
            }

            foreach (var field in veltevikFileProperties)
            {
                var title = field.PropertyTitle;
                // Repeated titles become "Name_COLUMN00001", "Name_COLUMN00002" in column order;
                // after this a mapping on the bare name no longer matches any of them.
                if (duplicatedPropertyOccuranceDictionary[title] > 1)
                {
                    var oldTitle = title;
                    field.PropertyTitle = $"{title}_COLUMN{duplicatedPropertyIndexDictionary[title]:D5}";
                    duplicatedPropertyIndexDictionary[oldTitle]++;                    
                }
            }

            // Set the header mappings in the VeltevikFileProperty objects, necessary for mapping later content to the specified class
            foreach (var csvColumnName in PropertyMap.GetCsvColumnNames())
            {
                // Only the first column with an exact, case-sensitive title gets the mapping.
                var prop = veltevikFileProperties.FirstOrDefault(p => p.PropertyTitle.Equals(csvColumnName));
                if (prop != null)
                {
					prop.PropertyMap = PropertyMap[csvColumnName];
                }
                else
                {
                    // A missing optional column is skipped; a missing mandatory one aborts the
                    // whole load.
                    if (PropertyMap[csvColumnName].PropertyIsMandatory)
                        throw new InvalidDataException($"File '{FilePath}' does not contain column '{csvColumnName}'");
                }
            }

            #endregion


            #region Fill objects with data

            var list = new List<TType>();
            // Data starts on the row after the header; rows above the header are ignored.
            for (var rowIndex = headerRowIndex+1; rowIndex < matrix.Count; rowIndex++)
            {
                var row = matrix[rowIndex];

                // The object is created lazily, so a row shorter than every mapped index produces
                // no object.
                TType obj = default(TType);

                bool objIsValid = true;
                foreach (var veltevikFileProperty in veltevikFileProperties.Where(p => p.PropertyIsMapped).ToList())
                {
                    // Short rows leave the uncovered properties at their defaults instead of
                    // failing.
                    if (veltevikFileProperty.Index >= 0 && row.Count > veltevikFileProperty.Index)
                    {
                        if (obj == null)
							obj = new TType();

                        // A blank mandatory cell marks the row invalid, but the remaining cells
                        // are still written; only the final add is skipped.
                        if (veltevikFileProperty.PropertyMap.ContentIsMandatory)
                        {
                            if (row[veltevikFileProperty.Index].Value == null || string.IsNullOrWhiteSpace(row[veltevikFileProperty.Index].Value.ToString()))
							    objIsValid = false;
                        }

                        // The mapping is looked up again by title, so renamed duplicate titles
                        // must still resolve in the map.
                        WriteProperty(obj, 
                                      PropertyMap[veltevikFileProperty.PropertyTitle].ClassPropertyName, 
                                      row[veltevikFileProperty.Index].Value);
                    }
                }

				// Check if the object has a dictionary property to write the not-mapped columns into
				if (!string.IsNullOrWhiteSpace(NotMappedPropertiesPropertyName))
				{
					var notMappedPropertyDictionary = new Dictionary<string, string>();
					foreach (var veltevikFileProperty in veltevikFileProperties.Where(p => !p.PropertyIsMapped).ToList())
					{
						if (veltevikFileProperty.Index >= 0 && row.Count > veltevikFileProperty.Index)
						{
							if (obj == null)
								obj = new TType();
						    // Non-string cells are stored as their text form; a
						    // duplicated title cannot collide here because titles were made
						    // unique.
						    notMappedPropertyDictionary.Add(veltevikFileProperty.PropertyTitle, row[veltevikFileProperty.Index].Value?.ToString());
						}
					}
					if (obj != null)
						WriteProperty(obj, NotMappedPropertiesPropertyName, notMappedPropertyDictionary);
				}

				// Rows with no cells in range, or with a blank mandatory cell, are dropped
				// silently.
				if (obj != null && objIsValid)
                    list.Add(obj);
            }

            #endregion

            return list;
        }

        public void AddPropertyMapping(string csvColumnName, string propertyName)
        {
            // The single-name overloads default to optional content and a mandatory column.
            AddPropertyMapping(new List<string> { csvColumnName }, propertyName, false, true);
        }
        public void AddPropertyMapping(List<string> csvColumnNames, string propertyName)
        {
            AddPropertyMapping(csvColumnNames, propertyName, false, true);
        }
        public void AddPropertyMapping(string csvColumnName, string propertyName, bool contentIsMandatory)
        {
            AddPropertyMapping(new List<string> { csvColumnName }, propertyName, contentIsMandatory, true);
        }
		public void AddPropertyMapping(string csvColumnName, string propertyName, bool contentIsMandatory, bool propertyIsMandatory)
        {
            AddPropertyMapping(new List<string> { csvColumnName }, propertyName, contentIsMandatory, propertyIsMandatory);
        }
		public void AddPropertyMapping(List<string> csvColumnNames, string propertyName, bool contentIsMandatory, bool propertyIsMandatory)
        {
            if(csvColumnNames == null)
                throw new ArgumentNullException(nameof(csvColumnNames));
            if(string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            foreach (var name in csvColumnNames)
            {
                // A column name may belong to only one mapping; repeating it throws before
                // anything is added.
                if(PropertyMap.ContainsCsvColumnName(name))
                    throw new ArgumentException($"Column name '{name}' already added");
            }

            PropertyMap.Add(new FilePropertyMap(csvColumnNames, propertyName, contentIsMandatory, propertyIsMandatory));
            // this should be done only once (before the loop), however, the header lists contain all elements
            // of the columns passed to this function here, so it is a safe container
            PropertyMap.CheckForDuplicatedColumnNames();
        }

        /// <summary>
        /// Assign a certain property (<paramref name="propertyName"/>) to the object <paramref name="obj"/>
        /// </summary>
        /// <param name="obj">The target object where to assign the property<paramref name="propertyName"/></param>
        /// <param name="propertyName">Property of the object <paramref name="obj"/> which needs to be filled</param>
        /// <param name="value">The value</param>
        /// <exception cref="ArgumentException"></exception>
        protected static void WriteProperty(object obj, string propertyName, object value)
        {
            // Properties are matched by exact, case-sensitive name; an unknown name throws after
            // the loop.
            var classProperties = obj.GetType().GetProperties();
            foreach (var property in classProperties)
            {
                if (!property.Name.Equals(propertyName) || property.MemberType != MemberTypes.Property)
                    continue;

                if (property.PropertyType == typeof(Dictionary<string, string>))
                {
                    // Dictionary targets receive the value as given, so they hold the not-mapped
                    // column values.
                    property.SetValue(obj, value);
                    return;
                }

                var content = value?.ToString();
                if (string.IsNullOrWhiteSpace(content))
                {
                    // Blank cells write null, which fails for non-nullable value-type properties.
                    property.SetValue(obj, null);
                    return;
                }
                content = content.Trim();

                if (property.PropertyType == typeof(double) || property.PropertyType == typeof(double?))
                {
                    // Text numbers are read in German style: "1.234,5" becomes "1234.5", so a dot is
                    // always treated as a thousands separator.
                    property.SetValue(obj, value is string
                        ? Convert.ToDouble(content.Replace(".", string.Empty).Replace(",", "."),
                            CultureInfo.InvariantCulture)
                        : Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    return;
                }
				
                if (property.PropertyType == typeof(uint) || property.PropertyType == typeof(uint?))
                {
                    // Integer types go through double first, so "12,0" parses and fractions are
                    // rounded by Convert.
                    property.SetValue(obj,
                        Convert.ToUInt32(value is string ? Convert.ToDouble(content.Replace(".", string.Empty).Replace(",", "."),
                            CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture));
                    return;
                }
                
                if (property.PropertyType == typeof(int) || property.PropertyType == typeof(int?))
                {
                    property.SetValue(obj,
                        Convert.ToInt32(value is string ? Convert.ToDouble(content.Replace(".", string.Empty).Replace(",", "."),
                            CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture));
                    return;
                }
				
                if (property.PropertyType == typeof(ulong) || property.PropertyType == typeof(ulong?))
                {
                    property.SetValue(obj,
                        Convert.ToUInt64(value is string ? Convert.ToDouble(content.Replace(".", string.Empty).Replace(",", "."),
                            CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture));
                    return;
                }

				if (property.PropertyType == typeof(long) || property.PropertyType == typeof(long?))
                {
                    property.SetValue(obj,
                        Convert.ToInt64(value is string ? Convert.ToDouble(content.Replace(".", string.Empty).Replace(",", "."),
                            CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture));
                    return;
                }

                if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                {
                    // Dates use the current culture; text that does not parse leaves the property
                    // unchanged.
                    if (DateTime.TryParse(content, out var date))
                    {
                        property.SetValue(obj, date);
                        return;
                    }
                    return;
                }

                // Any other property type receives the trimmed string and must accept a string.
                property.SetValue(obj, content);
                return;
            }

            throw new ArgumentException(
                $"Can not write property '{propertyName}' at type '{obj.GetType()}'. Property not found");
        }


    }

    /// <summary>
    /// Snapshot of file metadata taken when constructed, used to compare the file state later.
    /// </summary>
    public class VeltevikFileInfo
    {
        public string FullName { get; set; }
        public bool Exists { get; set; }
        public long Length { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime CreationTimeUtc { get; set; }
        public DateTime LastWriteTime { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }

        public VeltevikFileInfo(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            FullName = fileInfo.FullName;
            Exists = fileInfo.Exists;
            // FileInfo.Length throws for a file that does not exist, so the path must exist when
            // this is created.
            Length = fileInfo.Length;
            CreationTime = fileInfo.CreationTime;
            CreationTimeUtc = fileInfo.CreationTimeUtc;
            LastWriteTime = fileInfo.LastWriteTime;
            LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
        }
        /// <summary>
        /// Equal only when every captured field matches; any write or recreation of the file
        /// changes one of them.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is VeltevikFileInfo o)
            {
                if (o.FullName != FullName)
                    return false;
                if (o.Exists != Exists)
                    return false;
                if (o.Length != Length)
                    return false;
                if (o.CreationTime != CreationTime)
                    return false;
                if (o.CreationTimeUtc != CreationTimeUtc)
                    return false;
                if (o.LastWriteTime != LastWriteTime)
                    return false;
                if (o.LastWriteTimeUtc != LastWriteTimeUtc)
                    return false;

                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A single CSV column
    /// </summary>
    public class VeltevikFileProperty
    {
		/// <summary>
        /// Name of the column
        /// </summary>
        public string PropertyTitle { get; set; }

        /// <summary>
        /// The column index within the CSV file (zero based)
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Defines the mapping of the CSV column to the class property (optional)
        /// </summary>
        public FilePropertyMap PropertyMap { get; set; }

        /// <summary>
        /// Returns true if the csv column is also part of the class property list
        /// </summary>
        public bool PropertyIsMapped => PropertyMap != null;

        /// <summary>
        /// Columns start unmapped; the loader assigns a mapping when the title matches.
        /// </summary>
        public VeltevikFileProperty(string title, int index)
        {
            PropertyTitle = title;
            Index = index;
            PropertyMap = null;
        }

		public override string ToString()
        {
            return $"Title: {PropertyTitle}, IsMapped? {PropertyIsMapped.ToString()}";
        }
    }

    

}
