/*
 * Wraps ZPL template text with an optional name, loading the text from a string, a stream, an
 * embedded resource or a UTF-8 file. Every constructor ends in the (template, name) one. That
 * constructor rejects null, empty or whitespace text, so a new instance always holds usable text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace EvraFen.ZplLabelPrint
{
    public class ZplTemplate
    {
        public string Name { get; set; }

        public string Template { get; set; }

        public virtual string DisplayName => Name;

        public ZplTemplate(string template)
            : this(template, null)
        { }

        public ZplTemplate(string template, string name)
        {
            // Whitespace-only or empty text is also reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(template)) throw new ArgumentNullException(nameof(template));

            Template = template;
            Name = name;
        }

        /// <summary>
        /// The resource name doubles as Name. An unknown resource yields a null stream, which
        /// StreamReader rejects with ArgumentNullException.
        /// </summary>
        public ZplTemplate(Assembly assembly, string resourceName)
            : this(assembly.GetManifestResourceStream(resourceName), resourceName)
        { }

        public ZplTemplate(Assembly assembly, string resourceName, string name)
            : this(assembly.GetManifestResourceStream(resourceName), name)
        { }

        public ZplTemplate(Stream stream, string name)
            : this(LoadTemplateFromStream(stream), name)
        { }

        private static string LoadTemplateFromStream(Stream stream)
        {
            // Disposing the reader also closes the stream it was given.
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static ZplTemplate CreateInstanceFromTemplateFile(string filename)
        {
            return new ZplTemplate(LoadTemplateFromFile(filename));
        }

        public static string LoadTemplateFromFile(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename)) throw new ArgumentNullException(nameof(filename));

            return File.ReadAllText(filename, Encoding.UTF8);
        }
    }
}
