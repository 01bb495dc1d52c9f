/*
 * Parses a semicolon-separated connection string and opens a database through native provider
 * calls, holding the returned handle for commands and readers. Setting ConnectionString re-parses
 * it, so it must be set before Open. Open passes only the data source and password, and it records
 * the state as Open on success. On failure, the native last-error text becomes an
 * AccessDatabaseException. Close and Dispose release the handle, and CreateDbCommand binds new
 * commands to this connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Exceptions;

#pragma warning disable 1591

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider
{
  public class AccessDbConnection : DbConnection
  {
    /// <summary>
    /// Native database handle, zero when closed; readers pass it to the native table open.
    /// </summary>
    private int _databaseHandle;
    private string _databaseName;
    private string _password;
    private string _provider;
    private string _userId;
    private string _connectionString;

    private string _logFile;

    internal void Init()
    {
      // Each token is split at its first '=' and both parts are trimmed. Keys are case-insensitive;
      // unknown keys are ignored, later duplicates win and keys absent from the string stay unset.
      _provider = _databaseName = _userId = _password = _logFile = null;
      // Values cannot contain ';', because the string is cut there before '=' is looked for. For
      // example, "Data Source = a.db; Password=x=y" yields data source a.db and password x=y.
      foreach (var token in ConnectionString.Split(';'))
      {
        var nameValue = token.Split('=', 2, StringSplitOptions.TrimEntries);
        if (nameValue[0].ToUpper() == "PROVIDER" && nameValue.Length > 1)
          _provider = nameValue[1];
        if (nameValue[0].ToUpper() == "DATA SOURCE" && nameValue.Length > 1)
          _databaseName = nameValue[1];
        if (nameValue[0].ToUpper() == "USER ID" && nameValue.Length > 1)
          _userId = nameValue[1];
        if (nameValue[0].ToUpper() == "PASSWORD" && nameValue.Length > 1)
          _password = nameValue[1];
        if (nameValue[0].ToUpper() == "LOGFILE" && nameValue.Length > 1)
          _logFile = nameValue[1];
      }
    }

    internal string Username => _userId;
    internal string DatabaseName => _databaseName;
    internal string Provider => _provider;
    internal string Password => _password;
    internal string LogFile => _logFile;

    private bool _disposed;
    private ConnectionState _connectionState;
    internal int DatabaseHandle => _databaseHandle;

    public AccessDbConnection()
    {
      _connectionState = ConnectionState.Closed;
    }

    public override string ConnectionString
    {
      get => _connectionString;
      // Setting the string re-parses it.
      set
      {
        _connectionString = value;
        Init();
      }
    }

    public override void ChangeDatabase(string databaseName)
    {
      throw new NotImplementedException();
    }

    public override void Close()
    {
      // Close can be called repeatedly. The native close runs only while a positive handle is
      // held, and the state becomes Closed either way.
      if (_databaseHandle > 0)
      {
        AccessProviderApi.CloseDatabase(_databaseHandle);
        _databaseHandle = 0;
      }
      _connectionState = ConnectionState.Closed;
    }

    public override string Database => DatabaseName;
    public override void Open()
    {
      // When a log file is given, it is set natively before the database is opened.
      if(!string.IsNullOrEmpty(_logFile))
        AccessProviderApi.SetLogFile(_logFile);
      int retval = AccessProviderApi.OpenDatabase(Database, Password, out _databaseHandle);
      // Success needs both a non-zero return code and a positive handle; anything else leaves the
      // state Closed and throws.
      if (retval != 0 && _databaseHandle > 0)
      {
        _connectionState = ConnectionState.Open;
        return;
      }
      else
      {
        int errorSize = 10024;
        var sb = new StringBuilder(errorSize);
        // A zero return from GetLastError puts the size the call left in the by-ref argument into
        // the message instead of the error text.
        if (AccessProviderApi.GetLastError(sb, ref errorSize) == 0)
        {
          throw new AccessDatabaseException(
            "GetLastError benötigt " + errorSize + "bytes");
        }
        else
        {
          throw new AccessDatabaseException(sb.ToString());

        }
      }
    }

    public override ConnectionState State => _connectionState;
    protected override void Dispose(bool disposing)
    {
      try
      {
        // As in the reader, Close runs only on the first Dispose, even if it throws.
        if (!_disposed)
          Close();
      }
      finally
      {
        _disposed = true;
        base.Dispose(disposing);
      }
    }

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
      throw new NotImplementedException();
    }

    protected override DbCommand CreateDbCommand()
    {
      // New commands are bound to this connection, which is where readers find the database
      // handle.
      return new AccessDbCommand {Connection = this};
    }

    public override string DataSource => throw new NotImplementedException();

    public override String ServerVersion => "1.0";
  }
}
