/*
 * Describes one named input of a calculation: its label, an optional category, whether it may be
 * left out, the result types it accepts and the output bound to it. Every constructor funnels into
 * the five-argument one, passing false for IsOptional and null for category and output when they
 * are omitted.
 */
namespace CALREFEN.Math.Calculation
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using CALREFEN.Common;
    using CALREFEN.Common.Reflection;

    [XmlRoot("InputResultDefinition")]
    [DataContract(Name = "InputResultDefinition")]
    public class InputResultDefinition : ResultDefinitionBase, ICloneable<InputResultDefinition>, ICloneable
    {
        public InputResultDefinition()
        {
        }

        public InputResultDefinition(string inputName, ResultType[] possibleInputTypes)
            : this(inputName, false, possibleInputTypes, null)
        {
        }

        public InputResultDefinition(string inputName, bool isOptional, ResultType[] possibleInputTypes)
            : this(inputName, isOptional, possibleInputTypes, null)
        {
        }

        public InputResultDefinition(string inputName, ResultType[] possibleInputTypes,
            ResultDescription selectedOutput)
            : this(inputName, false, possibleInputTypes, selectedOutput)
        {
        }

        public InputResultDefinition(string inputName, bool isOptional,
            ResultType[] possibleInputTypes, ResultDescription selectedOutput)
            : this(inputName, null, isOptional, possibleInputTypes, selectedOutput)
        {
        }

        /// <summary>
        /// Keeps the caller's array reference without copying it. Output is a member of the base
        /// class.
        /// </summary>
        public InputResultDefinition(string inputName, string category, bool isOptional,
            ResultType[] possibleInputTypes, ResultDescription selectedOutput)
        {
            this.ResultLabel = inputName;
            this.Category = category; 
            this.IsOptional = isOptional;
            this.InputTypes = possibleInputTypes;
            this.Output = selectedOutput;
        }

        [DataMember]
        [XmlArray("PossibleInputTypes")]
        [XmlArrayItem("PossibleInputType")]
        public ResultType[] InputTypes { get; set; }

        [DataMember(Name = "ResultLabel")]
        [XmlAttribute("ResultLabel")]
        public string ResultLabel { get; set; }

        [DataMember(Name = "Category")]
        [XmlAttribute("Category")]
        public string Category { get; set; }

        [DataMember(Name = "IsOptional")]
        [XmlAttribute("IsOptional")]
        public bool IsOptional { get; set; }

        /// <summary>
        /// Shows the label alone while no output is bound; otherwise it shows the label, a dash and
        /// the output's own text.
        /// </summary>
        public override string ToString()
        {
            return this.Output == null
                ? this.ResultLabel
                : $"{this.ResultLabel} - {this.Output}";
        }

        /// <summary>
        /// Copies the type list into a new array holding the same elements, and clones the output
        /// when present. A null output stays null.
        /// </summary>
        public InputResultDefinition Clone()
        {
            return new InputResultDefinition(
                this.ResultLabel,
                this.Category,
                this.IsOptional,
                (ResultType[])this.InputTypes.Clone(), this.Output?.Clone());
        }

        /// <summary>
        /// Explicit ICloneable implementation that returns the same typed clone as object.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

}
