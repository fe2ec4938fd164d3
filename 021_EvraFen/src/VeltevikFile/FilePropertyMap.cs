/*
 * Links one property of a class to one or more column names in a file, together with two flags for
 * whether the column and its content are mandatory.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.VeltevikFile
{
    public class FilePropertyMap
    {
        /// <summary>
        /// The first name is the primary one and serves lookups and ToString; an empty list gives
        /// null.
        /// </summary>
        public string FilePropertyName => FilePropertyNames.FirstOrDefault();
        public List<string> FilePropertyNames { get; set; }

        public string ClassPropertyName { get; set; }

        public bool ContentIsMandatory { get; set; }
        public bool PropertyIsMandatory { get; set; }

        /// <summary>
        /// Defaults to optional content and a mandatory column.
        /// </summary>
        public FilePropertyMap(string filePropertyName, string classPropertyName) : this(filePropertyName, classPropertyName, false, true)
        {
        }

        /// <summary>
        /// Wraps the single name in a one-element list.
        /// </summary>
        public FilePropertyMap(string filePropertyName, string classPropertyName, bool contentIsMandatory, bool propertyIsMandatory) : this(new List<string> { filePropertyName }, classPropertyName, contentIsMandatory, propertyIsMandatory)
        {
        }

        public FilePropertyMap(List<string> filePropertyNames, string classPropertyName, bool contentIsMandatory, bool propertyIsMandatory)
        {
            FilePropertyNames = filePropertyNames;
            ClassPropertyName = classPropertyName;
            ContentIsMandatory = contentIsMandatory;
            PropertyIsMandatory = propertyIsMandatory;
        }

        /// <summary>
        /// Shows only the primary column name, even when aliases exist.
        /// </summary>
        public override string ToString()
            => $"csv.[{FilePropertyName}] -> obj.[{ClassPropertyName}] (ContentIsMandatory:{ContentIsMandatory} | PropertyIsMandatory:{PropertyIsMandatory})";
    }
}
