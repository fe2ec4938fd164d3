using System.Collections.Generic;

namespace Tool.TestCenter.Core.Equipment
{
    /// <summary>
    /// Represents the contents of an equipment csv file.
    /// </summary>
    public class EquipmentDatabase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentDatabase"/> class.
        /// </summary>
        public EquipmentDatabase()
        {
            this.RowData = [];
        }

        /// <summary>
        /// Gets the row data.
        /// </summary>
        /// <value>
        /// The row data.
        /// </value>
        public List<string[]> RowData { get; }

        /// <summary>
        /// Gets or sets the date information.
        /// </summary>
        /// <value>
        /// The date information.
        /// </value>
        public string DateInfo { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the header index.
        /// </summary>
        /// <value>
        /// The header index.
        /// </value>
        public Dictionary<string, int> HeaderIdx { get; set; }

        /// <summary>
        /// Sets the header.
        /// </summary>
        /// <param name="splitLine">The split line.</param>
        public void SetHeader(string[] splitLine)
        {
            this.HeaderIdx = [];
            int i = 0;
            foreach (string s in splitLine)
            {
                string altStr = s;
                // Duplicate header names get the column position appended, e.g. a second "Name" at
                // position 4 becomes "Name_4", so Add does not throw. A suffixed name that already
                // exists would still throw.
                if (this.HeaderIdx.ContainsKey(s))
                {
                    altStr = $"{s}_{i}";
                }

                this.HeaderIdx.Add(altStr, i);
                i++;
            }
        }

        /// <summary>
        /// Adds the row.
        /// </summary>
        /// <param name="splitLine">The split line.</param>
        public void AddRow(string[] splitLine)
        {
            this.RowData.Add(splitLine);
        }

        /// <summary>
        /// Finds the row by equipment identifier.
        /// </summary>
        /// <param name="equipmentId">The equipment identifier.</param>
        /// <param name="singleRowResult">The single row result.</param>
        /// <returns> <c>true</c> if found; otherwise, <c>false</c>.</returns>
        public bool FindRowByEquipmentId(string equipmentId, out string[] singleRowResult)
        {
            singleRowResult = null;
            foreach (var row in this.RowData)
            {
                // The equipment id is always read from the second column, regardless of HeaderIdx;
                // rows shorter than two fields throw.
                var id = row[1];
                // The first matching row wins; comparison is exact and case-sensitive.
                if (!string.IsNullOrEmpty(id) && equipmentId.Equals(id))
                {
                    singleRowResult = row;
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Represents the equipment identifier model.
    /// </summary>
    public class EquipmentIdModel
    {
        public const int LengthOfEquipmentIdShort = 6;
        public const int LengthOfEquipmentIdMid = 12;
        public const int LengthOfEquipmentIdLong = 13;
        public const string EquipmentIdLongPrefix = "23";
        public const string EquipmentIdMidPrefix = "111000";

        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentIdModel"/> class.
        /// </summary>
        /// <param name="equipmentId">The equipment identifier.</param>
        public EquipmentIdModel(string equipmentId)
        {
            this.EquipmentId = equipmentId;
        }

        /// <summary>
        /// Gets the equipment identifier.
        /// </summary>
        /// <value>
        /// The equipment identifier.
        /// </value>
        public string EquipmentId { get; }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns> <c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(this.EquipmentId))
            {
                return false;
            }

            // Accepted formats: 6 characters not starting with "23" or "111000", 12 characters
            // starting with "111000", or 13 characters that parse as a long.
            if (this.EquipmentId.Length == LengthOfEquipmentIdShort && !this.EquipmentId.StartsWith(EquipmentIdLongPrefix) && !this.EquipmentId.StartsWith(EquipmentIdMidPrefix))
            {
                return true;
            }

            if (this.EquipmentId.Length == LengthOfEquipmentIdMid && this.EquipmentId.StartsWith(EquipmentIdMidPrefix))
            {
                return true;
            }

            if (this.EquipmentId.Length != LengthOfEquipmentIdLong)
            {
                return false;
            }

            // A 13-character id only needs to parse as a long; a leading sign such as "-" is
            // accepted by long.TryParse, and the "23" prefix is not checked.
            if (!long.TryParse(this.EquipmentId, out _))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Represents TestCenter.EquipmentListException
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class EquipmentListException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentListException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public EquipmentListException(string message)
            : base(message)
        {
        }
    }
}
