/*
 * Looks up display translations in a text file of semicolon-separated field;key;value lines.
 * Translate returns the stored value for a matching field and key, or the input unchanged when no
 * entry matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace EvraFen.ReportGenerator
{
  public class TemplateTranslation
  {
    private class TranslationEntry
    {
      public string Field { get; set; }
      public string Key { get; set; }
      public string Value { get; set; }

      public TranslationEntry()
      {
        Field = string.Empty;
        Key = string.Empty;
        Value = string.Empty;
      }
    }

    private class TranslationEntryList : List<TranslationEntry>
    {
      public TranslationEntryList()
	    {
	    }

      public TranslationEntryList(string filename)
      {
        // Each line is trimmed as a whole; blank lines and lines starting with ';' are skipped,
        // and lines with fewer than two fields are ignored. Fields are not trimmed one by one, so
        // "Status; Open;Offen" stores the key " Open". Anything after a third ';' is dropped, and
        // a line with only two fields maps to an empty value.
        foreach (string line in File.ReadAllLines(filename))
        {
          string cleanLine = line.Trim();
          if (cleanLine.Length == 0) 
          {
            continue;
          }

          if (cleanLine[0].Equals(';'))
          {
            continue;
          }

          string[] values = cleanLine.Split(';');
          if (values.Length < 2)
          {
            continue;
          }

          TranslationEntry entry = new TranslationEntry();
          entry.Field = values[0];
          entry.Key = values[1];
          if (values.Length > 2)
          {
            entry.Value = values[2];
          }

          this.Add(entry);
        }
      }

      public bool Contains(string field, string key)
      {
        return this.Any(entry => entry.Field.Equals(field) && entry.Key.Equals(key));
      }

      public string GetValue(string field, string key)
      {
        // Returns the first match, so for duplicate field and key pairs the earlier line wins;
        // comparisons are ordinal and case-sensitive.
        foreach (TranslationEntry entry in this)
        {
          if (entry.Field.Equals(field) && entry.Key.Equals(key))
          {
            return entry.Value;
          }
        }

        return string.Empty;
      }
    }

    private TranslationEntryList _table = new TranslationEntryList();

    public static TemplateTranslation Load(string filename)
    {
      // File.ReadAllLines throws if the file does not exist, and there is no fallback to an empty
      // table.
      return new TemplateTranslation() { _table = new TranslationEntryList(filename) };
    }

    public string Translate(string field, string value)
    {
      // Contains is checked first so that a missing entry returns the original text rather than
      // GetValue's empty string.
      if (!_table.Contains(field, value))
      {
        return value;
      }

      return _table.GetValue(field, value);
    }
  }
}
