/*
 * Parses one tab-separated babel file into an in-memory table and answers lookups by key and
 * culture name. The first line is a header whose column names, such as key, comment or culture
 * names, are mapped to column positions; each later line becomes a row stored under its first
 * cell. Load clears and rebuilds both maps under a lock, stripping translation prefixes,
 * unescaping cells and applying regex replacements to every column after the key. TryGetString and
 * GetString then pick a row by key and a cell by the culture's header position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CALREFEN.Babel;

[DebuggerDisplay("Name = {Name}, Path = {DictionaryFilePath}")]
public class BabelDictionaryFile
{
	public IEnumerable<string> SupportedCultures { get; protected set; }
	public char Separator { get; protected set; }

	/// <summary>
	/// Key → whole row, with the key itself at index 0, so header positions index straight into the
	/// list.
	/// </summary>
	private readonly Dictionary<string, List<string>> _dictionary;
	/// <summary>
	/// Header column name → position; includes the key and comment columns, and names are matched
	/// case-sensitively.
	/// </summary>
	private readonly Dictionary<string, int> _languages;
	/// <summary>
	/// Collects keys that were asked for but are absent from this file.
	/// </summary>
	private readonly HashSet<string> _missingBabelKeys = [];

	/// <summary>
	/// Cell prefixes stripped during loading; see LoadStrings.
	/// </summary>
	public string MachineTranslationPrefix { get; set; } = "!_";
	public string RequestMachineTranslationPrefix { get; set; } = "?_";
	public string SuppressMachineTranslationPrefix { get; set; } = "§_";

	public BabelDictionaryFile(string pathToDictionary)
	{
		_dictionary = new Dictionary<string, List<string>>(250);
		_languages = new Dictionary<string, int>();
		Name = Path.GetFileNameWithoutExtension(pathToDictionary);
		DictionaryFilePath = pathToDictionary;
		SupportedCultures = new List<string>();
		Separator = '\t';
	}

	/// <summary>
	/// Short name of Babel file (without ".babel" extension)
	/// </summary>
	public string Name { get; protected set; }
	/// <summary>
	/// Path to loaded Babel file
	/// </summary>
	public string DictionaryFilePath { get; protected set; }
	/// <summary>
	/// Indicates whether Babel file has been loaded successfully
	/// </summary>
	public bool IsAvailable { get; protected set; }

	/// <summary>
	/// Load or reload a Babel keys dictionary.
	/// </summary>
	public virtual void Load(BabelReplacement[] replacements = null)
	{
		Babel.LogInformationDelegate?.Invoke("Loading babel dictionary " + Name + " from " + DictionaryFilePath + "...");
		lock (_dictionary)
		{
			_languages.Clear();
			_dictionary.Clear();

			// Search and ReplaceWith are regex-unescaped first, so they may contain escapes such
			// as \t; Search is then compiled as a pattern.
			var replReg = replacements?.Select(x =>
				(new Regex(Regex.Unescape(x.Search)), Regex.Unescape(x.ReplaceWith))).ToArray();


			try
			{
				var enc = Encoding.Default;
				// Uses the first of three single-byte code pages the platform offers, else
				// Encoding.Default; undecodable bytes become the replacement character.
				if (EncodingInfos.Any(x => x.CodePage == 28591))
				{
					// ISO-8859-1
					enc = Encoding.GetEncoding(28591, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
				}
				else if (EncodingInfos.Any(x => x.CodePage == 1252))
				{
					// Windows-1252
					enc = Encoding.GetEncoding(1252, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
				}
				else if (EncodingInfos.Any(x => x.CodePage == 20127))
				{
					// US-ASCII
					enc = Encoding.GetEncoding(20127, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
				}
				using var sr = new StreamReader(DictionaryFilePath, enc);
				string line;
				var lineNumber = 0;
				while ((line = sr.ReadLine()) != null)
				{
					lineNumber++;
					if (lineNumber == 1)
					{
						LoadSupportedCultures(line);
					}
					else if (lineNumber > 1)
					{
						LoadStrings(lineNumber, line, replReg);
					}
				}
				// Set only when the whole file was read; a read failure is logged and leaves the
				// flag as it was before.
				IsAvailable = true;
			}
			catch (Exception)
			{
				Babel.LogErrorDelegate1?.Invoke("Failed to load BABEL dictionary " + DictionaryFilePath + "!");
			}
		}
	}

	/// <summary>
	/// Attempt to get a string from the specified Babel file.
	/// </summary>
	/// <param name="key">babel string key</param>
	/// <param name="culture"></param>
	/// <returns>Localized string that matches culture (or culture fallback)</returns>
	public string GetString(string key, string culture)
	{
		// Unlike TryGetString this returns the key on a miss, and a row padded with null for this
		// column yields null.
		if (!IsAvailable || string.IsNullOrEmpty(culture)) return key;
		_dictionary.TryGetValue(key, out var words);
		if (words == null) return ReturnKey(key);
		// An unknown culture returns the key.
		return _languages.TryGetValue(culture, out var colIndex) ? words[colIndex] : key;
	}

	public string[] GetKeys()
	{
		return _dictionary.Keys.ToArray();
	}

	/// <summary>
	/// Attempt to get a string from the specified Babel file.
	/// NOTE: This method sets 'localizedText' to null if the key isn't known.
	/// </summary>
	/// <param name="key">babel string key</param>
	/// <param name="culture"></param>
	/// <param name="localizedText">Localized string that matches culture (or culture fallback)</param>
	/// <returns>True if the key is found for the specific culture</returns>
	public bool TryGetString(string key, string culture, out string localizedText)
	{
		localizedText = null;
		if (!IsAvailable || string.IsNullOrEmpty(culture)) return false;
		_dictionary.TryGetValue(key, out var words);
		if (words == null)
		{
			ReturnKey(key);
			return false;
		}
		if (!_languages.TryGetValue(culture, out var colIndex)) return false;
		localizedText = words[colIndex];
		// Empty or null cells count as not found, so Babel goes on to the next file or the
		// fallback culture.
		return !string.IsNullOrEmpty(localizedText);
	}

	private string ReturnKey(string key)
	{
		_missingBabelKeys.Add(key);
		return key;
	}

	private void LoadStrings(int lineNumber, string line, (Regex, string)[] replacements)
	{
		try
		{
			// Trimming also removes tab separators at the ends, so trailing empty cells disappear
			// and are padded back as null below.
			var trimmed = line.Trim();

			var words = trimmed.Split(Separator).ToList();

			if (string.IsNullOrWhiteSpace(trimmed)) return;
			// Comment lines start with ';' in the very first column; the untrimmed line is
			// checked.
			if (line.StartsWith(";", StringComparison.Ordinal)) return;

			for (var i = 0; i < words.Count; i++)
			{
				// The three prefixes are tested in this order on every cell, the key included, so
				// "!_§_Text" ends as "Text".
				if (words[i].StartsWith(MachineTranslationPrefix, StringComparison.Ordinal))
					words[i] = words[i].Substring(MachineTranslationPrefix.Length);
				if (words[i].StartsWith(SuppressMachineTranslationPrefix, StringComparison.Ordinal))
					words[i] = words[i].Substring(SuppressMachineTranslationPrefix.Length);
				if (words[i].StartsWith(RequestMachineTranslationPrefix, StringComparison.Ordinal))
					words[i] = words[i].Substring(RequestMachineTranslationPrefix.Length);
			}

			var cleanList = new List<string>(words.Count);

			// With header key, de-DE, en-US, the row "Save\tSpeichern" gets null for en-US; rows
			// longer than the header are logged and skipped.
			if (words.Count != _languages.Count)
			{
				while (words.Count < _languages.Count)
					words.Add(null);
				if (words.Count > _languages.Count)
				{
					Babel.LogErrorDelegate1?.Invoke(string.Format("Unable to parse separated strings from line {0} in babel file {1}, content was: {2}", lineNumber, DictionaryFilePath, line));
					return;
				}
			}
			// Each non-null cell is regex-unescaped, so \n in the file becomes a line break; a
			// malformed escape throws and the catch below skips the row.
			cleanList.AddRange(words.Select(DebugThrow));
			static string DebugThrow(string x)
			{
			  if (x == null) return null;
			  return Regex.Unescape(x);
			}
			if (replacements != null)
			{
				foreach (var (regEx, newText) in replacements)
				{
					// Starting at index 1 means replacements never change the key cell; they are
					// applied in array order.
					for (int i = 1; i < cleanList.Count; i++)
					{
						if (cleanList[i] != null)
						{
							cleanList[i] = regEx.Replace(cleanList[i], newText);
						}
					}
				}
			}

			// The first occurrence of a key wins; later duplicates are only logged.
			if (_dictionary.ContainsKey(cleanList[0]))
			{
				Babel.LogInformationDelegate?.Invoke("Babel item with key " + cleanList[0] + " already exists. (Content: " + line + ")");
				return;
			}

			_dictionary.Add(cleanList[0], cleanList);
		}
		catch
		{
			Babel.LogInformationDelegate?.Invoke(string.Format("Unable to parse separated strings from line {0} in babel file {1}, content was: {2}", lineNumber, DictionaryFilePath, line));
		}
	}

	private static readonly EncodingInfo[] EncodingInfos = Encoding.GetEncodings();
	/// <summary>
	/// Every header cell gets a position, even an invalid culture name, so indexes stay aligned
	/// with the rows; a repeated name makes Add throw, which ends the load in Load's catch.
	/// </summary>
	private void LoadSupportedCultures(string line)
	{
		var col = line.Trim().Split(Separator).ToList();
		var cultures = new List<string>();
		var i = 0;
		foreach (var cultureString in col)
		{
			_languages.Add(cultureString, i++);
			try
			{
				// The key and comment columns are left out of SupportedCultures but keep their
				// positions.
				if (string.Equals(cultureString, "key", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(cultureString, "comment", StringComparison.OrdinalIgnoreCase))
					continue;
				var cultureInfo = CultureInfo.GetCultureInfo(cultureString);
				// Names are normalised through CultureInfo, so "de-de" in the header is listed as
				// "de-DE".
				cultures.Add(cultureInfo.ToString());
			}
			catch (Exception ex)
			{
				Babel.LogErrorDelegate1?.Invoke("Invalid cultureString for CultureInfo.GetCultureInfo " + ex);
			}
		}
		SupportedCultures = cultures;
	}
}
