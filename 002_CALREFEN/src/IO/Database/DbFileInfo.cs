/*
 * Describes one database file, turning page counts into megabytes and filling in a maximum size
 * when none is set.
 */
namespace CALREFEN.IO.Database
{
  public class DbFileInfo
  {
    public string FileName { get; private set; }
    public DbFileType Type { get; private set; }
    public long SizeMb { get; private set; }
    public long MaxSizeMb { get; private set; }
    public bool IsAutoGrowthEnabled { get; private set; }

    public DbFileInfo(string fileName, DbFileType fileType, long size, long maxSize, long growth, 
      bool isSqlExpress, string version)
    {
      FileName = fileName;
      Type = fileType;
      // Sizes arrive in 8 KB pages: 1280 pages give 1280 * 8 / 1024 = 10 MB; max size divides by
      // 128 pages per MB, and -1 truncates to 0, landing in the cases below.
      SizeMb = size * 8 / 1024;
      MaxSizeMb = maxSize/128;
      IsAutoGrowthEnabled = growth != 0;

      if (MaxSizeMb <= 0 && !IsAutoGrowthEnabled)
        MaxSizeMb = SizeMb;

      if (MaxSizeMb <= 0 && IsAutoGrowthEnabled)
      {
        if (!isSqlExpress)
        {
          MaxSizeMb = 2097152; //Maxsize if Autogrowth is True
          return;
        }

        // A version text starting "Microsoft SQL Server 2012" yields year 2012 and so 10240; no
        // match gives 4096.
        var regex = new System.Text.RegularExpressions.Regex(@"^Microsoft SQL Server (?<Year>\d+)");
        var m = regex.Match(version);
        var year = 0;
        if(m.Success && int.TryParse(m.Groups["Year"].Value, out year) && year >= 2008)
          MaxSizeMb = 10240;
        else
          MaxSizeMb = 4096;//Maxsize for SQL Express if Autogrowth is True
      }
    }
  }
}
