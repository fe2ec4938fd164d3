using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Description of a calculation.
    /// </summary>
    [DataContract(Name = "CalculationDescription")]
    [XmlRoot("CalculationDescription")]
    public class CalculationDescription : ICloneable<CalculationDescription>
    {
        /// <summary>
        /// The separator and prefixes form the source string format. Names containing ';' cannot be
        /// decoded, because the split yields more than two parts.
        /// </summary>
        private const char Separator = ';';
        private const string PropertySourceTypeIdentifier = "Property://";
        private const string InputResultSourceTypeIdentifier = "InputResult://";
        private const string GeneralSourceTypeIdentifier = "Calculation://";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CalculationDescription()
        {
            CalculationType = null;
            CalculationName = null;
            CalculationCategory = null;
            Importance = 0;
            Options = new CalculationOptions();
            Inputs = new InputResultDefinitionCollection();
            Outputs = new OutputResultDefinitionCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationDescription"/> class.
        /// </summary>
        /// <param name="calculationType">Type of the calculation.</param>
        /// <param name="calculationName">Name of the calculation.</param>
        /// <param name="calculationCategory">Calculation category.</param>
        /// <param name="importance">Calculation importance.</param>
        /// <param name="options">The options.</param>
        /// <param name="inputs">The inputs.</param>
        /// <param name="outputs">The outputs.</param>
        public CalculationDescription(
            string calculationType, 
            string calculationName, 
            string calculationCategory, 
            int importance,
            CalculationOptions options, 
            InputResultDefinitionCollection inputs, 
            OutputResultDefinitionCollection outputs)
        {
            CalculationType = calculationType;
            CalculationName = calculationName;
            CalculationCategory = calculationCategory;
            Importance = importance;
            Options = options;
            Inputs = inputs;
            Outputs = outputs;
        }

        /// <summary>
        /// Gets or sets the type of the calculation.
        /// </summary>
        /// <value>
        /// The type of the calculation.
        /// </value>
        [DataMember(Name = "Type")]
        [XmlAttribute("Type")]
        public string CalculationType { get; set; }

        /// <summary>
        /// Gets or sets the name of the calculation.
        /// </summary>
        /// <value>
        /// The name of the calculation.
        /// </value>
        [DataMember(Name = "Name")]
        [XmlAttribute("Name")]
        public string CalculationName { get; set; }

        /// <summary>
        /// Calculation category.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public string CalculationCategory { get; set; }

        /// <summary>
        /// Calculation importance.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public int Importance { get; set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>
        /// The options.
        /// </value>
        [DataMember(Name = "Options")]
        [XmlArray("Options")]
        [XmlArrayItem("Option")]
        public CalculationOptions Options { get; set; }

        /// <summary>
        /// Gets or sets the inputs.
        /// </summary>
        /// <value>
        /// The inputs.
        /// </value>
        [DataMember(Name = "Inputs")]
        [XmlArray("Inputs")]
        [XmlArrayItem("Input")]
        public InputResultDefinitionCollection Inputs { get; set; }

        /// <summary>
        /// Gets or sets the outputs.
        /// </summary>
        /// <value>
        /// The outputs.
        /// </value>
        [DataMember(Name = "Outputs")]
        [XmlArray("Outputs")]
        [XmlArrayItem("Output")]
        public OutputResultDefinitionCollection Outputs { get; set; }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>
        /// A copy of this instance. Values are copied while references are equal.
        /// </returns>
        public CalculationDescription Clone()
        {
            // Clone fails on a null Options, Inputs or Outputs, which the constructor with
            // parameters allows.
            return new CalculationDescription()
            {
                CalculationName = CalculationName,
                CalculationCategory = CalculationCategory,
                CalculationType = CalculationType,
                Importance = Importance,
                Options = Options.Clone(),
                Inputs = Inputs.Clone(),
                Outputs = Outputs.Clone()
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0} (Type: '{1}' / Inputs: {2} / Outputs: {3})", CalculationName, CalculationType, Inputs.Count, Outputs.Count);
        }

        /// <summary>
        /// Encodes the source of a <see cref="ModelCheckResult"/> when it is based on a <see cref="IProperty"/> definition.
        /// </summary>
        /// <param name="calculationName">Name of the calculation that owns the property.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>An encoded property path.</returns>
        public static string EncodeModelCheckResultPropertySource(string calculationName, string propertyName)
        {
            return PropertySourceTypeIdentifier + calculationName + Separator + propertyName;
        }
        
        /// <summary>
        /// Encodes the source of a <see cref="ModelCheckResult"/> when it is based on an <see cref="InputResultDefinition"/> definition.
        /// </summary>
        /// <param name="calculationName">Name of the calculation that owns the input result.</param>
        /// <param name="inputLabel">Label of the input result.</param>
        /// <returns>An encoded input result path.</returns>
        public static string EncodeModelCheckResultInputResultSource(string calculationName, string inputLabel)
        {
            return InputResultSourceTypeIdentifier + calculationName + Separator + inputLabel;
        }

        /// <summary>
        /// Encodes the source of a general <see cref="ModelCheckResult"/>.
        /// </summary>
        /// <param name="calculationName">The name of the calculation.</param>
        /// <returns>An encoded property path.</returns>
        public static string EncodeModelCheckResultGeneralSource(string calculationName)
        {
            // A general source has no separator, so decoding gives a null identifier.
            return GeneralSourceTypeIdentifier + calculationName;
        }

        /// <summary>
        /// Encodes the source of a <see cref="ModelCheckResult"/> for a specified property.
        /// </summary>
        /// <param name="calculationName">Name of the calculation that owns the property.</param>
        /// <param name="property">The property.</param>
        /// <returns>An encoded property path.</returns>
        public static string EncodeModelCheckResultSource(string calculationName, IProperty property)
        {
            return EncodeModelCheckResultPropertySource(calculationName, property.Name);
        }

        /// <summary>
        /// Encodes the source of a <see cref="ModelCheckResult"/> for a specified input definition.
        /// </summary>
        /// <param name="calculationName">Name of the calculation that owns the input result.</param>
        /// <param name="input">The input result definition.</param>
        /// <returns>An encoded input result path.</returns>
        public static string EncodeModelCheckResultSource(string calculationName, InputResultDefinition input)
        {
            return EncodeModelCheckResultInputResultSource(calculationName, input.ResultLabel);
        }

        /// <summary>
        /// Encodes the source of a <see cref="ModelCheckResult"/> for a specified property.
        /// </summary>
        /// <param name="description">The calculation description the property belongs to.</param>
        /// <param name="property">The property.</param>
        /// <returns>An encoded property path.</returns>
        public static string EncodeModelCheckResultSource(CalculationDescription description, IProperty property)
        {
            return EncodeModelCheckResultSource(description.CalculationName, property);
        }

        /// <summary>
        /// Encodes the source of a <see cref="ModelCheckResult"/> for a specified input definition.
        /// </summary>
        /// <param name="description">The calculation description the input definition belongs to.</param>
        /// <param name="input">The input definition.</param>
        /// <returns>An encoded input result path.</returns>
        public static string EncodeModelCheckResultSource(CalculationDescription description, InputResultDefinition input)
        {
            return EncodeModelCheckResultSource(description.CalculationName, input);
        }

        /// <summary>
        /// Encodes the source of a general <see cref="ModelCheckResult"/>.
        /// </summary>
        /// <param name="description">The calculation description.</param>
        /// <returns>An encoded property path.</returns>
        public static string EncodeModelCheckResultSource(CalculationDescription description)
        {
            return EncodeModelCheckResultGeneralSource(description.CalculationName);
        }

        /// <summary>
        /// Decodes an encoded <see cref="ModelCheckResult"/> property source.
        /// </summary>
        /// <param name="source">The source to decode.</param>
        /// <param name="calculationName">Resulting name of the calculation that owns the property.</param>
        /// <param name="identifier">Resulting name of the property.</param>
        /// <returns><c>true</c> if the source could be decoded; <c>false</c> otherwise. If <c>false</c>, the out parameters will be <c>null</c>.</returns>
        public static bool DecodeModelCheckResultSource(string source, out string calculationName, out string identifier)
        {
            calculationName = null;
            identifier = null;

            if (source == null)
            {
                return false;
            }

            // The prefix decides only whether decoding proceeds; the kind is not returned, so
            // callers check it with the Is...Source methods.
            if (source.StartsWith(PropertySourceTypeIdentifier))
            {
                source = source.Substring(PropertySourceTypeIdentifier.Length);
            }
            else if (source.StartsWith(InputResultSourceTypeIdentifier))
            {
                source = source.Substring(InputResultSourceTypeIdentifier.Length);
            }
            else if (source.StartsWith(GeneralSourceTypeIdentifier))
            {
                source = source.Substring(GeneralSourceTypeIdentifier.Length);
            }
            else
            {
                return false;
            }

            var splits = source.Split(Separator);
            if (splits.Length > 2)
            {
                return false;
            }
            
            // Split always returns at least one element, so calculationName is always set on
            // success, possibly to an empty string.
            if (splits.Length >= 1)
            {
                calculationName = splits[0];
            }

            if (splits.Length >= 2)
            {
                identifier = splits[1];
            }

            return true;
        }

        /// <summary>
        /// Checks if a source of a <see cref="ModelCheckResult"/> is encoded with this class and represents a <see cref="IProperty"/>.
        /// </summary>
        /// <param name="source">Source to check.</param>
        /// <returns><c>true</c> if source is a property source; <c>false</c> otherwise.</returns>
        public static bool IsModelCheckResultPropertySource(string source)
        {
            // Throws on a null source, unlike DecodeModelCheckResultSource.
            return source.StartsWith(PropertySourceTypeIdentifier);
        }

        /// <summary>
        /// Checks if a source of a <see cref="ModelCheckResult"/> is encoded with this class and represents an <see cref="InputResultDefinition"/>.
        /// </summary>
        /// <param name="source">Source to check.</param>
        /// <returns><c>true</c> if source is an input result source; <c>false</c> otherwise.</returns>
        public static bool IsModelCheckResultInputResultSource(string source)
        {
            return source.StartsWith(InputResultSourceTypeIdentifier);
        }

        /// <summary>
        /// Checks if a source of a <see cref="ModelCheckResult"/> is encoded with this class and represents a general source.
        /// </summary>
        /// <param name="source">Source to check.</param>
        /// <returns><c>true</c> if source is a general source; <c>false</c> otherwise.</returns>
        public static bool IsModelCheckResultGeneralSource(string source)
        {
            return source.StartsWith(GeneralSourceTypeIdentifier);
        }

        /// <summary>
        /// Decodes the property path of an encoded <see cref="ModelCheckResult"/>.
        /// </summary>
        /// <param name="source">The source of the <see cref="ModelCheckResult"/>.</param>
        /// <returns>The path of the property described in the <see cref="ModelCheckResult"/>.</returns>
        /// <exception cref="System.ArgumentException">The source is not a valid property source.</exception>
        public static string DecodePropertyPathFromModelCheckResultSource(string source)
        {
            // The prefix is checked first so that a valid source of another kind is rejected
            // instead of being decoded.
            if (!IsModelCheckResultPropertySource(source))
            {
                throw new ArgumentException("Not a valid property source.", "source");
            }

            string calcName;
            string propPath;
            if (!DecodeModelCheckResultSource(source, out calcName, out propPath))
            {
                throw new ArgumentException("Not a valid property source.", "source");
            }

            // May be null when the source carries no separator.
            return propPath;
        }

        /// <summary>
        /// Decodes the input result path of an encoded <see cref="ModelCheckResult"/>.
        /// </summary>
        /// <param name="source">The source item of the <see cref="ModelCheckResult"/>.</param>
        /// <returns>The path of the input <see cref="IResult"/> described in the <see cref="ModelCheckResult"/>.</returns>
        /// <exception cref="System.ArgumentException">The source is not a valid input result source.</exception>
        public static string DecodeInputResultLabelFromModelCheckResultSource(string source)
        {
            if (!IsModelCheckResultInputResultSource(source))
            {
                throw new ArgumentException("Not a valid input result source.", "source");
            }

            string calcName;
            string inputLabel;
            if (!DecodeModelCheckResultSource(source, out calcName, out inputLabel))
            {
                throw new ArgumentException("Not a valid input result source.", "source");
            }

            return inputLabel;
        }
    }
}
