/*
 * Turns a template plus optional key/value pairs into finished ZPL and hands it to the derived
 * class's SendLabelToPrinter. Every PrintLabel and PrintLabelFromTemplateFile overload ends in
 * PrintLabel(ZplTemplate, Dictionary). That method checks the template, fills each "{{Key}}"
 * placeholder and sends the result.
 */
using System;
using System.Collections.Generic;

namespace EvraFen.ZplLabelPrint
{
    public abstract class ZplLabelPrintServiceBase
    {
        /// <summary>
        /// Maps substrings to their replacements, applied in dictionary order to each placeholder
        /// value before it enters the label.
        /// </summary>
        private readonly Dictionary<string, string> _invalidCharacters = new Dictionary<string, string>();

        protected abstract void SendLabelToPrinter(string labelContent);

        public void PrintLabel(string zplTemplate)
        {
            PrintLabel(zplTemplate, null);
        }

        public void PrintLabel(IZplLabel zplLabel)
        {
            PrintLabel(zplLabel.ZplTemplate, zplLabel.GetZplProperties());
        }

        public void PrintLabel(string zplTemplate, Dictionary<string, string> properties)
        {
            PrintLabel(new ZplTemplate(zplTemplate), properties);
        }

        public void PrintLabel(ZplTemplate zplTemplate)
        {
            PrintLabel(zplTemplate, null);
        }

        public void PrintLabel(ZplTemplate zplTemplate, Dictionary<string, string> properties)
        {
            if (zplTemplate == null) throw new ArgumentNullException(nameof(zplTemplate));
            if (string.IsNullOrWhiteSpace(zplTemplate.Template)) throw new ArgumentException("Empty template found. Please provide an usable template.");

            var preparedLabel = zplTemplate.Template;

            if (properties != null)
            {
                foreach (var kvp in properties)
                {
                    // A placeholder with no matching key stays in the output as literal "{{Name}}"
                    // text. A null value removes the placeholder, because string.Replace treats a
                    // null replacement as empty.
                    preparedLabel = preparedLabel.Replace("{{" + kvp.Key + "}}", ReplaceInvalidCharacters(kvp.Value));
                }
            }

            SendLabelToPrinter(preparedLabel);
        }

        public void PrintLabelFromTemplateFile(string templateFilename)
        {
            PrintLabelFromTemplateFile(templateFilename, null);
        }

        public void PrintLabelFromTemplateFile(string templateFilename, Dictionary<string, string> properties)
        {
            PrintLabel(ZplTemplate.CreateInstanceFromTemplateFile(templateFilename), properties);
        }

        private string ReplaceInvalidCharacters(string value)
        {
            // Null or whitespace values are returned unchanged, skipping the substitutions.
            if(string.IsNullOrWhiteSpace(value)) return value;

            foreach (var kvp in _invalidCharacters)
            {
                value = value.Replace(kvp.Key, kvp.Value);
            }

            return value;
        }

        public static string GetCharacterTestLabel()
        {
            // Rows hold 16 characters each and sit 40 dots apart. The 224 codes from 0x20 to 0xFF
            // fill exactly 14 rows, the last at y = 13 × 40 = 520.
            var nextY = 0;
            var ySkip = 40;

            var counter = 0;
            var limit = 16;

            var label = "^XA" + Environment.NewLine;
            label += "^CI13" + Environment.NewLine;

            for (var code = 0x20; code <= 0xFF; code++)
            {
                if (counter == 0)
                {
                    // Each row opens a field at x 0 and the current y in font 0, height 40,
                    // labelled with the hex of its first code, such as "0x20 ".
                    label += string.Format("^FO0,{0}^A0N,40^FD0x{1:X2} ", nextY, code);
                }

                switch ((char)code)
                {
                    // ^ and ~ start ZPL commands, so printing them literally would break the
                    // field; they are shown as "?".
                    case '^':
                    case '~':
                        label += "?";
                        break;
                    default:
                        label += ((char)code).ToString();
                        break;
                }

                counter++;

                if (counter == limit)
                {
                    counter = 0;
                    nextY += ySkip;
                    label += "^FS" + Environment.NewLine;
                }
            }

            if (counter != 0)
            {
                label += "^FS" + Environment.NewLine;
            }

            label += "^XZ" + Environment.NewLine;

            return label;
        }
    }
}
