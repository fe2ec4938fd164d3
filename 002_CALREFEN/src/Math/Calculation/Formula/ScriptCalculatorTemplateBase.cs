using System;
using System.Globalization;
using System.Text;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// Base of the script calculator's text template: collects the text its TransformText writes.
    /// </summary>
    public class ScriptCalculatorTemplateBase
    {
        /// <summary>
        /// Turns the values written into the template into text, in the invariant culture unless set.
        /// </summary>
        public class ToStringInstanceHelper
        {
            public IFormatProvider FormatProvider { get; set; } = CultureInfo.InvariantCulture;

            public string ToStringWithCulture(object objectToConvert)
            {
                if (objectToConvert == null)
                {
                    throw new ArgumentNullException(nameof(objectToConvert));
                }

                return objectToConvert is IFormattable formattable
                    ? formattable.ToString(null, FormatProvider)
                    : objectToConvert.ToString();
            }
        }

        public StringBuilder GenerationEnvironment { get; set; } = new StringBuilder();

        public ToStringInstanceHelper ToStringHelper { get; } = new ToStringInstanceHelper();

        public void Write(string textToAppend)
        {
            GenerationEnvironment.Append(textToAppend);
        }
    }
}
