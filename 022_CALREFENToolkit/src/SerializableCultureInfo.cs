using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Serializable <see cref="System.Globalization.CultureInfo"/>.
    /// </summary>
    [DataContract]
    public class SerializableCultureInfo
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the number group separator.
        /// </summary>
        /// <value>The number group separator.</value>
        [DataMember]
        public string NumberGroupSeparator { get; set; }

        /// <summary>
        /// Gets or sets the number decimal separator.
        /// </summary>
        /// <value>The number decimal separator.</value>
        [DataMember]
        public string NumberDecimalSeparator { get; set; }

        /// <summary>
        /// Gets or sets the list separator.
        /// </summary>
        /// <value>The list separator.</value>
        [DataMember]
        public string ListSeparator { get; set; }

        /// <summary>
        /// Gets or sets the date separator.
        /// </summary>
        /// <value>The date separator.</value>
        [DataMember]
        public string DateSeparator { get; set; }

        /// <summary>
        /// Gets or sets the time separator.
        /// </summary>
        /// <value>The time separator.</value>
        [DataMember]
        public string TimeSeparator { get; set; }

        /// <summary>
        /// Gets or sets the short time pattern.
        /// </summary>
        /// <value>The short time pattern.</value>
        [DataMember]
        public string ShortTimePattern { get; set; }

        /// <summary>
        /// Gets or sets the full date time pattern.
        /// </summary>
        /// <value>The full date time pattern.</value>
        [DataMember]
        public string FullDateTimePattern { get; set; }

        /// <summary>
        /// Gets or sets the long date pattern.
        /// </summary>
        /// <value>The long date pattern.</value>
        [DataMember]
        public string LongDatePattern { get; set; }

        /// <summary>
        /// Gets or sets the long time pattern.
        /// </summary>
        /// <value>The long time pattern.</value>
        [DataMember]
        public string LongTimePattern { get; set; }

        /// <summary>
        /// Gets or sets the month day pattern.
        /// </summary>
        /// <value>The month day pattern.</value>
        [DataMember]
        public string MonthDayPattern { get; set; }

        /// <summary>
        /// Gets or sets the short date pattern.
        /// </summary>
        /// <value>The short date pattern.</value>
        [DataMember]
        public string ShortDatePattern { get; set; }

        /// <summary>
        /// Gets or sets the year month pattern.
        /// </summary>
        /// <value>The year month pattern.</value>
        [DataMember]
        public string YearMonthPattern { get; set; }
    }
}
