/*
 * Display options for one result, keyed by its Guid: a stroke color and an optional thickness,
 * where null means no thickness is set.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class ResultDisplayOptions : ICloneable<ResultDisplayOptions>
    {
        [DataMember(Name = "ResultId")]
        [XmlElement("ResultId")]
        public Guid ResultId { get; set; }

        [DataMember(Name = "StrokeColor")]
        [XmlElement("StrokeColor")]
        public Color4D StrokeColor { get; set; }

        [DataMember(Name = "StrokeThickness")]
        [XmlElement("StrokeThickness")]
        public double? StrokeThickness { get; set; }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// The color is cloned, with null kept as null, while the Guid and nullable thickness are
        /// value types and are copied.
        /// </summary>
        public ResultDisplayOptions Clone()
        {
            return new ResultDisplayOptions
            {
                ResultId = this.ResultId,
                StrokeColor = this.StrokeColor?.Clone(),
                StrokeThickness = this.StrokeThickness
            };
        }
    }
}
