using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using CALREFEN.Common.Logging;

namespace CALREFEN.IO.Database
{
  public class SqlServerTools : SqlServerToolsBase
  {
    // List of databases
    private Dictionary<string, DatabaseInfo> _dbInfos;

    /// <summary>
    /// Reloaded on each access when caching is off, and whenever the cache is still empty.
    /// </summary>
    public Dictionary<string, DatabaseInfo> DbInfos
    {
      get
      {
        if (_dbInfos.Count == 0 || !Caching)
          _dbInfos = GetDatabaseInfos();
        return _dbInfos;
      }
    }

    // Description of the selected database
    public DatabaseSizeInfo SizeInfo { get { return DatabaseSizeInfo.Read(ConnectionString); } }

    // Enable or disable the caching of the db infos.
    public bool Caching = true;

    public SqlServerTools(string connectionString) : base(connectionString)
    {
      _dbInfos = new Dictionary<string, DatabaseInfo>();
    }

    /// <summary>Return all or a given database information.</summary>
    /// <param name="dataBaseName">Name of the database to return information for. Or if not provided for all databases.</param>
    /// <returns>List of database information.</returns>
    public Dictionary<string, DatabaseInfo> GetDatabaseInfos(string dataBaseName = "")
    {
      var ddi = new Dictionary<string, DatabaseInfo>();

      // The shared connection is closed and dropped in the finally block, so the next use of
      // Connection opens a new one.
      using (var myCommand = new SqlCommand("sp_helpdb", Connection))
      {
        if (Connection.State != ConnectionState.Open)
          Connection.Open();

        try
        {
          // try to read out all databases in SQL Server
          using (var myData = myCommand.ExecuteReader())
          {
            while (myData.Read())
            {
              var info = new DatabaseInfo();

              var sizeString = myData["db_size"] as string;
              var name = myData["name"] as string;
              if(string.IsNullOrEmpty(name))
                throw new ArgumentNullException(name);
              
              info.Name = name;
              // The size text is turned into bytes and then divided twice by 1024, giving MB.
              info.TotalSizeMb = GetSizeFromString(sizeString) / 1024 / 1024;

              if (string.IsNullOrEmpty(dataBaseName) || name.ToUpper() == dataBaseName.ToUpper())
                ddi.Add(name.ToLower(), info);
            }

            // The reader is closed before the detail queries run.
            myData.Close();

            // run database details command to get informations about the files
            foreach (var dbInfo in ddi)
              GetDatabaseDetails(dbInfo.Value);
          }
        }
        finally
        {
          CloseConnection();

        }
      }

      return ddi;
    }

    /// <summary>Get details about the database folder and type of the files.</summary>
    /// <param name="info">Existing database info object, which is filled with the result.</param>
    private void GetDatabaseDetails(DatabaseInfo info)
    {
      using (var myCommand4 = new SqlCommand("SELECT * FROM sys.databases as dbs join sys.master_files as files on dbs.database_id = files.database_id where dbs.name = @DatabaseName", Connection))
        try
        {
          myCommand4.Parameters.AddWithValue("@DatabaseName", info.Name);

          if (Connection.State != ConnectionState.Open)
            Connection.Open();

          var myData4 = myCommand4.ExecuteReader();

          while (myData4.Read())
          {
            var filename = myData4["physical_name"] as string;
            // The file type comparison is done on the upper-cased text.
            var tempDesc = (myData4["type_desc"] as string).ToUpper();

            DbFileType fileType;

            switch (tempDesc)
            {
              case "ROWS":
                fileType = DbFileType.Rows;
                break;
              case "LOG":
                fileType = DbFileType.Log;
                break;
              default:
                fileType = DbFileType.Unknown;
                break;
            }

            // These columns are read as int, and DbFileInfo converts pages to MB.
            var size = (int) myData4["size"];
            var maxSize = (int)myData4["max_size"];
            var growth = (int)myData4["growth"];
            
            info.Files.Add(new DbFileInfo(filename, fileType, size, maxSize, growth,
              IsSqlExpress, ServerVersion));
          }

          myData4.Close();
        }
        finally
        {
          CloseConnection();
        }
    }

    // Close the connection to the SQL Server
    private void CloseConnection()
    {
      Connection.Close();
      Connection.Dispose();
      Connection = null;
    }

    // Get the disk size of the drive, on which the DB is located.
    public long GetFreeSpaceOnDatabaseDrive(DbFileType fileType, string databaseName = "Garmerio")
    {
      // Drives are matched by root name instead of by path, because the database files may be on a
      // remote server.
      var drives = DriveInfo.GetDrives(); // this list of infos is required as we cannot resolve the drive letters on different systems properly

      var uniqueDriveNames = new List<string>();

      // Throws KeyNotFoundException when the database is not in the list.
      foreach (var di in DbInfos[databaseName.ToLower()].Files) // find all unique drive letters the database is located on
      {
        if (!fileType.Equals(di.Type))
          continue;

        // Takes the drive root from the physical path, e.g. "C:\Data\db.mdf" gives "C:\".
        var driveLetter = di.FileName.Substring(0, 3).ToUpper();
        if (!string.IsNullOrEmpty(driveLetter) && !uniqueDriveNames.Contains(driveLetter))
          uniqueDriveNames.Add(driveLetter);
      }

      Logger.Information($"Found {uniqueDriveNames.Count} drives to check.", false);

      foreach (var driveName in uniqueDriveNames)
      {
        foreach (var drive in drives) // as we are potentially not realy running on the target system (client window connected to remote server) we have to compare the driveinfos by name
        {
          if (!drive.RootDirectory.Name.ToUpper().Equals(driveName))
            continue;

          long drvSpace;
          try
          {
            drvSpace = drive.TotalFreeSpace;
          }
          catch (IOException ioEx)
          {
            // -1 signals that the free space could not be read.
            drvSpace = -1;
            Logger.Warning($"getting infos for drive {driveName} ({drive.Name}) failed. Message: {ioEx.Message}");
          }

          // Only the first matching drive is checked.
          return drvSpace;
        }

        throw new ArgumentException("No driveInfo found for drive letter.", driveName);
      }
      // Returns 0 when no file of the requested type exists.
      return 0;
    }

    public long GetDatabaseSpaceOnDatabaseDrive(DbFileType fileType, string databaseName = "Garmerio")
    {
      var info = DbInfos[databaseName.ToLower()];
      long spaceOccupiedByDb = 0;
      foreach (var file in info.Files)
      {
        if (!fileType.Equals(file.Type))
          continue;
        
        spaceOccupiedByDb += file.SizeMb;
      }
      return spaceOccupiedByDb;
    }

    /// <summary>
    /// Turns text such as "12.5 MB" into bytes, e.g. 12.5 * 1048576 = 13107200.
    /// </summary>
    public static long GetSizeFromString(string sizeString)
    {
      long factor = 1;
      double sizeValue = 0;
      // The last two characters are the unit; an unknown unit keeps a factor of 1.
      var sizeUnit = sizeString.Substring(sizeString.Length - 2).ToUpper();
      switch (sizeUnit)
      {
        case "KB":
          factor = 1024;
          break;
        case "MB":
          factor = 1024 * 1024;
          break;
        case "GB":
          factor = 1024 * 1024 * 1024;
          break;
      }
      if (sizeUnit.Length == 2)
      {
        var trimmedValue = sizeString.Substring(0, sizeString.Length - 2).Trim();
        //parsing issue with en-US (sp_helpdb uses different format for size and size of log file)
        if (!(double.TryParse(trimmedValue, NumberStyles.Float, CultureInfo.InvariantCulture, out sizeValue) // try invariant culture format
            || double.TryParse(trimmedValue, NumberStyles.Float, new CultureInfo("en-US"), out sizeValue) // fallback to US format
            || double.TryParse(trimmedValue, NumberStyles.Float, CultureInfo.CurrentCulture, out sizeValue))) // or thats it
          throw new ArgumentException("Size String not parseable", sizeString);
      }

      return (long)(sizeValue * factor);
    }

    // Get the maximal possible DB data size from server details
    // Throws exceptions
    public long GetMaxDbDataSize()
    {
      // Reading the edition first makes sure the server version is loaded before the file details
      // are built.
      _ = ServerEdition;
      var info = new DatabaseInfo() { Name = DatabaseName };

      // Get the database name from the connection string (the db does not necessarily has to be attached). 
      GetDatabaseDetails(info);

      // Get max size of each file for the primary file group (rows - not log)
      var maxSize = info.Files.Where(dbFile => dbFile.Type == DbFileType.Rows).Select(dbFile => dbFile.MaxSizeMb);

      // A negative MaxSizeMb on any data file means unlimited, which is reported as -1.
      if (maxSize.Count(fs => fs < 0) > 0) // Unlimited
        return -1;

      return maxSize.Sum();
    }
    
    public void ResetConnection()
    {
      Logger.Information("SqlServerTools reconnect.",false);
      CloseConnection();
    }
  }
}
