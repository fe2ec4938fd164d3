namespace CALREFEN.Common.Data
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;

    using CALREFEN.Babel;
    using CALREFEN.Common.Extensions;

    [DataContract]
    public class ModelCheckResult : IEquatable<ModelCheckResult>
    {
        /// <summary>
        /// gets or sets the type of error
        /// </summary>
        [DataMember]
        public ModelCheckResultType Type { get; set; }

        /// <summary>
        /// gets or sets if the error message is localized
        /// </summary>
        [DataMember]
        public bool IsLocalized { get; set; }

        /// <summary>
        /// gets or sets the multiline text that shows the error
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// gets or sets the parameters for the message string to format
        /// </summary>
        [DataMember]
        public string[] MessageParameters { get; set; }

        /// <summary>
        /// gets or sets the source where the error come from
        /// </summary>
        [DataMember]
        public string Source { get; set; }

        /// <summary>
        /// Checks if both instances are equal, based on message, source and message paramters
        /// </summary>
        /// <param name="other">the instance to compare with</param>
        /// <returns>true if both are equal</returns>
        public bool Equals(ModelCheckResult other)
        {
            // Type and IsLocalized are ignored, so two results differing only in severity compare
            // equal. Parameter arrays match when both are null, the same reference, or
            // element-wise equal.
            return other != null && this.Message == other.Message && this.Source == other.Source
                   && (this.MessageParameters == other.MessageParameters || (this.MessageParameters != null && other.MessageParameters != null && this.MessageParameters.SequenceEqual(other.MessageParameters)));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = this.Message == null ? 0 : this.Message.GetHashCode();
                hash = (hash * 397) ^ (this.Source == null ? 0 : this.Source.GetHashCode());
                if (this.MessageParameters != null)
                {
                    foreach (var parameter in this.MessageParameters)
                    {
                        hash = (hash * 397) ^ (parameter == null ? 0 : parameter.GetHashCode());
                    }
                }

                return hash;
            }
        }

        public override string ToString()
        {
            // Unlocalized messages are treated as keys and translated here; a null Message throws
            // in either branch once formatting or localization runs.
            var message = this.IsLocalized ? this.Message : this.Message.Localize();
            if (this.MessageParameters != null)
            {
                var parameter = this.IsLocalized ? this.MessageParameters : this.MessageParameters.Select(x => x.Localize()).ToArray();
                // The message must have placeholders matching the parameter count, or
                // string.Format throws a FormatException.
                message = string.Format(message, parameter);
            }

            return message;
        }

        public static ModelCheckResult Create(string message, string[] parameter = null, bool isLocalized = false, ModelCheckResultType type = ModelCheckResultType.Error, string source = null)
        {
            return new ModelCheckResult
                       {
                           Source = source,
                           Type = type,
                           MessageParameters = parameter,
                           IsLocalized = isLocalized,
                           Message = message
                       };
        }

        /// <summary>
        /// The localizable text is stored as its string form and flagged unlocalized, so ToString
        /// translates it on demand.
        /// </summary>
        public static ModelCheckResult Create(LocalizableText message, ModelCheckResultType type = ModelCheckResultType.Error)
        {
            return new ModelCheckResult
                       {
                           Type = type,
                           IsLocalized = false,
                           Message = (string)message
                       };
        }
    }
}
