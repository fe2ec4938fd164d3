using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// A list of channel paramters.
    /// </summary>
    [XmlRoot("TextualChannelParameterList")]
    [CollectionDataContract(Name = "TextualChannelParameterList")]
    public class TextualChannelParameterList : List<TextualChannelParameter>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextualChannelParameterList"/> class.
        /// </summary>
        public TextualChannelParameterList() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="TextualChannelParameterList"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public TextualChannelParameterList(IEnumerable<TextualChannelParameter> list) : base(list)
        {
        }
    }
}
