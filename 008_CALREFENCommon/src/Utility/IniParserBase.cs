using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;

namespace CALREFEN.Common.Utility
{
    /*
     * This class works on standard StreamReader functionality and reads the given INI file's content line by line.
     * NULL characters at the start or end of a line are ignored.
     * 
     * SECTION and ENTRY names ARE NOT case sensitive, meaning
     * 
     *  [caption]
     *  entry = value
     *  
     * equals
     *  
     *  [CAPTION]
     *  ENTRY = value
     *  
     *  The parser must be instantiated using one of the 2 provided constructors. Once instantiated the
     *  parser uses the encoding format initally provided. The parser automatically moves to another
     *  encoding should the StreamReader detect another encoding within the file when calling the virtual <see cref="Parse()"/>
     *  method. The parse behaviour can be altered by overriding 
     *  the <see cref="SpecialSectionHandling(StreamReader,string)"/> and/or the <see cref="SpecialEntryHandling"/> functions
     *  
     *  A typical setup routine could be:
     *  var iniParser = new IniParser(@"path\file.ini");
     *  
     *  iniParser.Parse();
     *  string value = iniParser.GetProfileString("section", "value", string.Empty);
     * 
     */

    /// <summary>
    /// Basic <see cref="IniParser"/> implementation offering a full set of interface functions providing a highly efficient string based caption/entry/value parser.
    /// </summary>
    public class IniParserBase
    {
        private const string CommentCharacters = "#;";
        protected readonly string FilePath;
        protected Dictionary<string, Dictionary<string, string>> Dict;
        protected Encoding Enc;
        protected readonly Stream IniStream;
        /// <summary>
        /// This is the sum of line lengths plus one per line. It only approximates the byte count,
        /// since CRLF endings and multi-byte characters are not counted exactly.
        /// </summary>
        protected int EstimatedByteNumb;
        /// <summary>
        /// Entry names must be word characters (\w+), so a key containing spaces or dots is not
        /// matched and the line is ignored. Inline comments stay in the value: "Port = 80 ; x"
        /// gives value "80 ; x".
        /// </summary>
        private static readonly Regex RegEntry = new Regex(@"(?m)^[ \t]*(?<entry>\w+)\s*=\s*(?<value>.*)\s*(?=\r?$)");         // everything to the right of " = " until CRLF or EOL/line end
        private static readonly Regex RegCommentStr = new Regex(@"(\s*[#;](?<comment>.*))?");      // everything after a following "#" or ";" until EOL/line end
        /// <summary>
        /// A caption may carry a trailing '#' or ';' comment, so "[Main] ; x" gives "Main". Any
        /// other text after ']' fails the match.
        /// </summary>
        private static readonly Regex RegCaption = new Regex(@"^[ \t]*(\[(?<caption>([^\]])+)\]){1}" + RegCommentStr + @"$");

        /// <summary>
        /// Trivial constructor requiring a filepath as INI format supplier and parse input for any of the "Parse" functions
        /// </summary>
        /// <param name="filePath">the path to the *.ini file to be parsed</param>
        /// <param name="enc">Encoding format which could be ASCII/ANSI if not provided as actual value or by <see cref="System.Text.Encoding.Unicode"/></param>
        public IniParserBase(string filePath, Encoding enc = null)
        {
            FilePath = filePath;
            Dict = null;
            // Encoding.Default is the fallback. It is UTF-8 on .NET Core and the system ANSI code
            // page on .NET Framework.
            Enc = enc ?? Encoding.Default;
            // Stream.Null selects file mode, and only then does Parse() open FilePath.
            IniStream = Stream.Null;
        }

        /// <summary>
        /// Trivial constructor requiring a stream pointing to a *.ini resource as itinial INI format supplier and parse input for any of the "Parse" functions
        /// </summary>
        /// <param name="iniStream">A <see cref="Stream"/>  pointing to a *.ini resource as initial input for any of the "Parse" functions</param>
        /// <param name="enc">Encoding format which could be ASCII/ANSI if not provided as actual value or by <see cref="System.Text.Encoding.Unicode"/></param>
        public IniParserBase(Stream iniStream, Encoding enc = null)
        {
            FilePath = null;
            Dict = null;
            Enc = enc ?? Encoding.Default;
            // The stream is read from its current position and left open for the caller to
            // dispose.
            IniStream = iniStream;
        }

        /// <summary>
        /// Main function called by the public <see cref="Parse()"/> function
        /// </summary>
        /// <param name="stream"></param>
        private void Parse(Stream stream)
        {
            // Every parse starts from an empty dictionary, discarding earlier results.
            EstimatedByteNumb = 0;
            Dict = new Dictionary<string, Dictionary<string, string>>();

            // nothing to parse for an empty stream
            if (stream == Stream.Null)
                return;

            // assign the current Encoding in use for the given StreamReader object
            using (StreamReader sr = new StreamReader(stream, Enc, true, 4096, true))
            {
                string line;
                string currentCaption = null;
                bool halt = false;
                // Parsing stops at the end of input or when SpecialSectionHandling returns true.
                // Entries read so far stay in Dict.
                while (!halt && ((line = sr.ReadLine()) != null))
                {
                    EstimatedByteNumb += line.Length + 1;
                    // NUL characters at the ends are removed first, then whitespace.
                    line = line.Trim('\0').Trim();

                    // StreamReader detects the encoding format after the
                    // first 3 characters of the text being parsed. This means it is
                    // actually initialized and receives the correct format with the
                    // second line
                    if (!Enc.Equals(sr.CurrentEncoding))
                        Enc = sr.CurrentEncoding;

                    // Because of the trim above, indented comment lines are skipped as well.
                    if ((line == string.Empty) || (CommentCharacters.Contains(line[0])))
                        continue;

                    Match match = RegCaption.Match(line);
                    if (match.Success)
                    {
                        // Captions and keys are lower-cased with the current culture, the same way
                        // the getters lower-case their arguments.
                        currentCaption = match.Groups["caption"].Value.Trim().ToLower();
                        // A repeated section merges into the existing one.
                        if (!Dict.ContainsKey(currentCaption))
                            Dict.Add(currentCaption, new Dictionary<string, string>());
                        // This runs after the section is stored. An override may read ahead from
                        // sr, and lines it consumes are never seen by this loop.
                        halt = SpecialSectionHandling(sr, currentCaption);
                    }
                    else if (null != currentCaption)
                    {
                        match = RegEntry.Match(line);
                        if (match.Success)
                        {
                            string lkey = match.Groups["entry"].Value.Trim().ToLower();
                            string lvalue = match.Groups["value"].Value.Trim();
                            // Keys are lower-cased, so "a=1" followed by "A=2" in one section
                            // makes Add throw an ArgumentException.
                            Dict[currentCaption].Add(lkey, lvalue);
                            // This runs after the entry is stored, so an override already finds it
                            // in Dict.
                            SpecialEntryHandling(sr, currentCaption, lkey, lvalue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry-function whereby the parse process is actually started using the primary constructor's input provided
        /// </summary>
        public virtual void Parse()
        {
            // In file mode the file is opened and disposed here. A stream passed to the
            // constructor is never disposed.
            if (IniStream != Stream.Null)
                Parse(IniStream);
            else
                using (Stream fs = CalrefenFile.OpenRead(FilePath))
                    Parse(fs);
        }

        /// <summary>
        /// This function zooms in and can alter the parse behaviour as soon as an INI section's caption detected. Use it to check if caption <see name="section"/> holds special keywords for your purpose and this prior to any entries will be detected when actually parsing it.<br/>
        /// <br/>
        /// Return <see langword="true"/> to make the parse process cancel and return with incomplete results<br/> 
        /// Return <see langword="false"/> to follow the default behaviour as implemented in the basic version of the <see cref="IniParser"/> class
        /// </summary>
        protected virtual bool SpecialSectionHandling(StreamReader sr, string section)
        {
            return false;
        }

        /// <summary>
        /// This function can alter the parse behaviour as soon as an INI entry and it's value are detected within a valid section. Therefore, it might be a good idea to check whenever <see name="entry"/> and/or <see name="value"/> actually hold keywords used for your purpose or alter the parse behaviour otherwise.<br/>
        /// </summary>
        protected virtual void SpecialEntryHandling(StreamReader sr, string section, string entry, string value)
        {
        }

        /// <summary>
        /// indexer interface to simply retrieve a given section's entry - value provided a valid combination of <see name="section" /> and <see name="entry"/> - using an empty type `System.String` default value if no pair of <see name="section" />/<see name="entry"/> could be found.
        /// </summary>
        public string this[string section, string entry] => GetProfileString(section, entry, string.Empty);

        /// <summary>
        /// A value-provider interface to simply retrieve a given section's entry - value provided a valid combination of <see name="section" /> and <see name="entry"/> - using a provided default value if no pair of <see name="section" />/<see name="entry"/> could be found.
        /// </summary>
        public string GetProfileString(string section, string entry, string defaultValue)
        {
            CheckParseState();
            // The arguments are lower-cased, which makes lookups case-insensitive. Null arguments
            // throw.
            if (!Dict.TryGetValue(section.ToLower(), out Dictionary<string, string> sectionDictionary))
                return defaultValue;

            if (!sectionDictionary.TryGetValue(entry.ToLower(), out string entryValue))
                return defaultValue;

            return entryValue;
        }

        /// <summary>
        /// A value-provider interface to simply retrieve a given section's entry - value provided a valid combination of <see name="section" /> and <see name="entry"/> of a `System.Double` type - using a provided default value if no pair of <see name="section" />/<see name="entry"/> could be found.
        /// </summary>
        public double GetProfileReal(string section, string entry, double defaultValue)
        {
            CheckParseState();
            if (!Dict.TryGetValue(section.ToLower(), out Dictionary<string, string> sectionDictionary))
                return defaultValue;

            if (!sectionDictionary.TryGetValue(entry.ToLower(), out string entryValue))
                return defaultValue;

            return entryValue.ToDouble(defaultValue);
        }

        /// <summary>
        /// A value-provider interface to simply retrieve a given section's entry - value provided a valid combination of <see name="section" /> and <see name="entry"/> of a `System.Int32` type - using a provided default value if no pair of <see name="section" />/<see name="entry"/> could be found.
        /// </summary>
        public int GetProfileInt(string section, string entry, int defaultValue)
        {
            CheckParseState();
            if (!Dict.TryGetValue(section.ToLower(), out Dictionary<string, string> sectionDictionary))
                return defaultValue;

            if (!sectionDictionary.TryGetValue(entry.ToLower(), out string entryValue))
                return defaultValue;

            return int.TryParse(entryValue, out int intValue) ? intValue : defaultValue;
        }

        /// <summary>
        /// A value-provider interface to simply query if a given section's entry - value provided a valid combination of <see name="section" /> and <see name="entry"/> exists
        /// </summary>
        public bool Contains(string section, string entry)
        {
            CheckParseState();
            if (!Dict.TryGetValue(section.ToLower(), out Dictionary<string, string> sectionDictionary))
                return false;

            return sectionDictionary.ContainsKey(entry.ToLower());
        }

        /// <summary>
        /// An interface to extral all available INI section captions
        /// </summary>
        public string[] GetSections()
        {
            CheckParseState();
            // Names come back lower-cased as stored, not in their original file casing.
            return Dict.Keys.ToArray();
        }

        /// <summary>
        /// An interface to extral all available INI section entries - values or a given section, provided by its <see name="section"/> caption
        /// </summary>
        public string[] GetSectionEntries(string section)
        {
            CheckParseState();
            if (!Dict.TryGetValue(section.ToLower(), out Dictionary<string, string> sectionDictionary))
                return new string[0];

            return sectionDictionary.Keys.ToArray();
        }

        /// <summary>
        /// A simple function trying to prevent any of the interface functions from being blindly called, prior to the parsing process which completes the insance's initialisation
        /// </summary>
        protected void CheckParseState()
        {
            // Every getter throws until Parse() has run at least once.
            if (Dict == null)
                throw new Exception("Use Parse function before.");
        }
    }
}
