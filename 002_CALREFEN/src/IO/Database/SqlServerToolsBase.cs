/*
 * Wraps access to one SQL Server through a shared connection plus short-lived ones for metadata
 * queries. Connect enables multiple active result sets, stores the rewritten string in
 * ConnectionString and opens a new connection; the constructor calls it once, which sets
 * ConnectionString before anything reads it. Connection is created on first access, ServerEdition
 * and ServerVersion are fetched together by one query and kept, and DatabaseName comes from the
 * connection's database or the attach file name.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Text.RegularExpressions;

namespace CALREFEN.IO.Database
{
  public abstract class SqlServerToolsBase
  {
    private SqlConnection _connection;
    private string _databaseName;
    private string _edition;
    private string _version;

    public string ConnectionString { get; private set; }

    public string ServerEdition
    {
      get
      {
        if (string.IsNullOrWhiteSpace(_edition))
          GetEdition();

        return _edition;
      }
    }

    public string ServerVersion
    {
      get
      {
        // Tests _edition rather than _version because GetEdition fills both in one query.
        if (string.IsNullOrWhiteSpace(_edition))
          GetEdition();

        return _version;
      }
    }

    public bool IsSqlExpress => ServerEdition.ToUpper().Contains("EXPRESS");

    public SqlConnection Connection
    {
      // Setting null makes the next read open a fresh connection through Connect.
      get { return _connection ?? (_connection = Connect(ConnectionString)); }
      set { _connection = value; }
    }

    protected SqlServerToolsBase(string connectionString)
    {
      // Opens one connection at construction so that a bad connection string fails early; the
      // connection it returns is closed again at once.
      Connect(connectionString).Dispose();
    }

    private void GetEdition()
    {
      SqlConnection connection = null;
      try
      {
        connection = Connect(ConnectionString);
        // Find SQL version
        using (var myCommand2 = new SqlCommand("select serverproperty('edition') As edition, @@version As Version", connection))
        {
          var myData= myCommand2.ExecuteReader();

          while (myData.Read())
          {
            _edition = myData["Edition"] as string; // to get the edition
            _version = myData["Version"] as string; // to get the version and build
          }
        }
      }
      finally
      {
        connection?.Close();
      }
    }

    public SqlConnection Connect(string connectionString)
    {
      var sqlConstr = new SqlConnectionStringBuilder(connectionString)
      {
        MultipleActiveResultSets = true
      };

      // Every call overwrites ConnectionString, so the last string passed in is the one later
      // connections use.
      ConnectionString = sqlConstr.ConnectionString;

      var newConnection = new SqlConnection(ConnectionString);

      newConnection.Open();

      return newConnection;
    }
    
    public string DatabaseName
    {
      get
      {
        // Reading Connection here opens a connection if none exists yet.
        if (!string.IsNullOrEmpty(Connection.Database))
        {
          _databaseName = Connection.Database;
        }
        else
        {
          // Used when the connection has no database name; AttachDbFilename="data.mdf"; yields
          // data.mdf, and the pattern needs a trailing semicolon.
          var ms = Regex.Match(ConnectionString, "AttachDbFilename\\s*=\\s*\"?(?<dbfilename>.*?)\"?;", RegexOptions.IgnoreCase | RegexOptions.Compiled);
          if(!ms.Success)
            throw new ArgumentNullException("DatabaseName", @"Databasefile of SQL Express Database not found.");

          _databaseName = ms.Groups["dbfilename"].Value;
        }

        return _databaseName;
      }
    }
  }
}
