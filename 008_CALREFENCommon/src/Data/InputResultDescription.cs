using System;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Describes one input that an input dialog asks for; the answer is returned under Name.
    /// </summary>
    [DataContract]
    public class InputResultDescription
    {
        /// <summary>
        /// Describes an input.
        /// </summary>
        /// <param name="name">The (localizable) name the input is asked for and answered under.</param>
        /// <param name="resultType">The type of the value entered.</param>
        /// <param name="id">The identifier of the input.</param>
        public InputResultDescription(string name, InputResultType resultType, Guid id)
        {
            Name = name;
            ResultType = resultType;
            Id = id;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public InputResultType ResultType { get; private set; }

        [DataMember]
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets or sets the text offered before the user enters a value.
        /// </summary>
        [DataMember]
        public string DefaultValue { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets whether the input may be left empty.
        /// </summary>
        [DataMember]
        public bool IsOptional { get; set; }
    }

    /// <summary>
    /// The inputs of one input dialog.
    /// </summary>
    [CollectionDataContract]
    public class InputResultDescriptionCollection : ComponentCollection<InputResultDescription>
    {
    }
}
