/*
 * Holds one database's name, total size and list of files, and renders them as text with a name
 * line, a size line and one line per file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CALREFEN.Common.Extensions;

namespace CALREFEN.IO.Database
{
  public class DatabaseInfo
  {
    public string Name;
    public long TotalSizeMb;
    /// <summary>
    /// Created empty by the constructor, so files can be added without a null check.
    /// </summary>
    public List<DbFileInfo> Files;

    public DatabaseInfo()
    {
      Files = new List<DbFileInfo>();
    }

    public override string ToString()
    {
      var sb = new StringBuilder(100);
      sb.AppendLine("Name: " + Name);
      sb.AppendLine(" Size: " + TotalSizeMb.ToString("N") + "  (" + (TotalSizeMb / 1024 / 1024).ToString("N") + " MB)");
      foreach (var file in Files)
      {
        sb.AppendFormat(" File: {0}, Size: {1}, Type: {2}", file.FileName, " Size: " + file.SizeMb.ToString("N") + "  (" + (file.SizeMb / 1024 / 1024).ToString("N") + " MB)", file.Type);
        sb.AppendLine();
      }
      return sb.ToString();
    }
  }
}
