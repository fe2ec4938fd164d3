/*
 * Reads space usage for the database of a connection string by running sp_spaceused on its own new
 * connection. The first result set supplies name, size and unallocated space, the second reserved,
 * data, index and unused space; a result set without a row leaves its properties at their
 * defaults. Size and Unallocated are kept in bytes.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace CALREFEN.IO.Database
{
  public class DatabaseSizeInfo
  {
    public string Name { get; private set; }
    public long Size { get; private set; }
    public long Unallocated { get; private set; }
    public long ReservedMb { get; private set; }
    public long DataMb { get; private set; }
    public long IndexSize { get; private set; }
    public long Unused { get; private set; }

    public static DatabaseSizeInfo Read(string connectionString)
    {
      var result = new DatabaseSizeInfo();
      using (var connection = new SqlConnection(connectionString))
      {
        connection.Open();

        using (var ssu = new SqlCommand("sp_spaceused", connection))
        {
          var r = ssu.ExecuteReader();
          if (r.Read())
          {
            result.Name = (string)r["database_name"];
            result.Size = SqlServerTools.GetSizeFromString((string)r["database_size"]);
            result.Unallocated = SqlServerTools.GetSizeFromString((string)r["unallocated space"]);
          }

          if (r.NextResult() && r.Read())
          {
            // GetSizeFromString returns bytes, so two divisions by 1024 give whole megabytes:
            // "2048 KB" becomes 2097152 bytes and then 2, while "512 KB" truncates to 0.
            result.ReservedMb = SqlServerTools.GetSizeFromString((string)r["reserved"]) / 1024 / 1024;
            result.DataMb = SqlServerTools.GetSizeFromString((string)r["data"]) / 1024 / 1024;
            result.IndexSize = SqlServerTools.GetSizeFromString((string)r["index_size"]) / 1024 / 1024;
            result.Unused = SqlServerTools.GetSizeFromString((string)r["unused"]) / 1024 / 1024;
          }
        }
      }

      return result;
    }
  }
}
