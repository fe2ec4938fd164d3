/*
 * Describes one output of a calculation: a ResultDescription plus a Calculate switch. The result
 * type lives in two places. It is read from the Output description when there is one. Otherwise it
 * comes from the serialized OldType field, which both serializers store under the name OutputType.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Math.Calculation
{

    [DataContract(Name = "OutputResultDefinition")]
    [XmlRoot("OutputResultDefinition")]
    public class OutputResultDefinition : ResultDefinitionBase, ICloneable<OutputResultDefinition>
    {

        public OutputResultDefinition()
        {
            IsEnabled = false;
            Output = null;
            OldType = ResultType.Unknown;
        }

        /// <summary>
        /// The given ResultDescription is changed in place so that its ResultType becomes
        /// outputType. If output is null, outputType is dropped and OldType stays Unknown.
        /// </summary>
        public OutputResultDefinition(ResultType outputType, bool isEnabled, ResultDescription output)
        {
            OldType = ResultType.Unknown;
            IsEnabled = isEnabled;
            Output = output;
            if (Output != null)
                Output.ResultType = outputType;
        }

        [DataMember(Name = "OutputType")]
        [XmlElement("OutputType")]
        public ResultType OldType { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public ResultType OutputType
        {
            // Output's type wins whenever Output is set. For example, Output.ResultType Double
            // with OldType Complex reads as Double.
            get { return Output?.ResultType ?? OldType; }
        }

        [DataMember(Name = "Calculate")]
        [XmlElement("Calculate")]
        public Boolean IsEnabled { get; set; }

        public override string ToString()
        {
            // Example: enabled with a null Output gives "[x] ", because string concatenation
            // treats null as empty.
            return (IsEnabled ? "[x] " : "[ ] ") + Output;
        }

        /// <summary>
        /// Output is cloned when present; a definition without Output is copied with its OldType.
        /// </summary>
        public OutputResultDefinition Clone()
        {
            var clone = new OutputResultDefinition(OutputType, IsEnabled, Output?.Clone());
            // The constructor resets OldType to Unknown, so it is copied back here. This lets a
            // definition without Output keep its fallback type in the copy.
            clone.OldType = OldType;
            return clone;

        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
