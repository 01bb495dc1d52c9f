/*
 * Checks the provider end to end, the way a caller uses it. The first use of the class pipes the
 * SQL script into the sqlite3 tool to build one database file in a temp folder. Each test then
 * opens a connection through the factory, runs SQL through a command and checks the reader's rows,
 * field types and values, its errors, or the log file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Exceptions;
using Xunit;

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Tests
{
  /// <summary>
  /// The provider's jobs, each as a caller runs it, on a SQLite database read through the stand-in
  /// for the native library.
  /// </summary>
  public class ProviderTests
  {
    /// <summary>
    /// Row 1 holds ordinary positive values, row 2 negatives, zero and a date before 1900, and row
    /// 3 only an Id with every other column NULL. SQLite accepts the Access type names as declared
    /// types, and 9000000000 exceeds the Int32 range, so it exercises the 64-bit path.
    /// </summary>
    private const string Script = @"
CREATE TABLE Konto (Id COUNTER, Name TEXT(50), Kurz SHORT, Nummer LONG, Aktiv YESNO, Saldo DOUBLE,
  Betrag CURRENCY, Datum DATETIME, Gross BIGINT, Schluessel GUID, Bild LONGBINARY);
INSERT INTO Konto VALUES (1, 'Giro', 65, 123456, 1, 1234.5, 99.25, '2024-03-15 10:30:15', 9000000000,
  '0f8fad5b-d9cb-469f-a165-70867728950e', x'01');
INSERT INTO Konto VALUES (2, 'Spar', -3, -42, 0, -0.125, 0, '1899-12-29 06:00:00', -1,
  '7c9e6679-7425-40de-944b-e07fc1f90ae7', NULL);
INSERT INTO Konto VALUES (3, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);";

    private static readonly string Folder = Directory.CreateTempSubdirectory("accessprovider").FullName;
    /// <summary>
    /// Static initializers run in textual order, so Folder already exists when CreateDatabase uses
    /// it.
    /// </summary>
    private static readonly string DatabaseFile = CreateDatabase();

    private static string CreateDatabase()
    {
      var file = Path.Combine(Folder, "konten.db");
      // The sqlite3 tool must be on the path; redirecting standard input lets the script be
      // written into it.
      using var sqlite = Process.Start(new ProcessStartInfo("sqlite3", file) {RedirectStandardInput = true});
      sqlite.StandardInput.Write(Script);
      // Closing input ends the script so sqlite3 exits, and waiting for the exit makes sure the
      // file is complete before any test opens it.
      sqlite.StandardInput.Close();
      sqlite.WaitForExit();
      return file;
    }

    private static DbConnection Open(string more = "")
    {
      var connection = AccessProviderFactory.Instance.CreateConnection();
      connection.ConnectionString = "Data Source=" + DatabaseFile + ";" + more;
      connection.Open();
      return connection;
    }

    private static DbDataReader Query(DbConnection connection, string sql)
    {
      var command = connection.CreateCommand();
      command.CommandText = sql;
      return command.ExecuteReader();
    }

    [Fact]
    public void FactoryHandsOutTheProvidersObjects()
    {
      var connection = AccessProviderFactory.Instance.CreateConnection();
      Assert.IsType<AccessDbConnection>(connection);
      Assert.IsType<AccessDbCommand>(AccessProviderFactory.Instance.CreateCommand());
      Assert.Same(connection, connection.CreateCommand().Connection);
    }

    [Fact]
    public void OpensFromTheConnectionStringAndCloses()
    {
      var connection = AccessProviderFactory.Instance.CreateConnection();
      // Keys match in any case and a later key wins, so "DATA SOURCE" overrides "data
      // source=fehlt.db", and Database shows the file even before Open; Provider, User ID and
      // Password do not stop the open.
      connection.ConnectionString = "Provider=Stub;data source=fehlt.db;DATA SOURCE=" + DatabaseFile + ";User ID=admin;Password=geheim";
      Assert.Equal(DatabaseFile, connection.Database);
      connection.Open();
      Assert.Equal(ConnectionState.Open, connection.State);
      connection.Close();
      Assert.Equal(ConnectionState.Closed, connection.State);
      connection.Open();
      // Dispose must close an open connection, not just release it.
      connection.Dispose();
      Assert.Equal(ConnectionState.Closed, connection.State);
    }

    [Fact]
    public void DatabaseThatCannotBeOpenedThrowsTheNativeErrorText()
    {
      var connection = AccessProviderFactory.Instance.CreateConnection();
      connection.ConnectionString = "Data Source=" + Path.Combine(Folder, "fehlt.db");
      var error = Assert.Throws<AccessDatabaseException>(() => connection.Open());
      Assert.Equal("unable to open database file", error.Message);
      // A failed Open must leave the state Closed.
      Assert.Equal(ConnectionState.Closed, connection.State);
    }

    [Fact]
    public void StepsThroughTheRowsOfAQuery()
    {
      using var connection = Open();
      using var reader = Query(connection, "SELECT Id, Name FROM Konto ORDER BY Id");
      Assert.True(reader.HasRows);
      Assert.Equal(2, reader.FieldCount);
      var ids = new List<object>();
      while (reader.Read())
        ids.Add(reader.GetValue(0));
      // The boxed ints show that COUNTER reads as int.
      Assert.Equal(new object[] {1, 2, 3}, ids);
      // Reading past the end keeps returning false instead of throwing.
      Assert.False(reader.Read());
      reader.Close();
      Assert.True(reader.IsClosed);
    }

    [Fact]
    public void FirstReadIsFalseWithoutRows()
    {
      using var connection = Open();
      using var reader = Query(connection, "SELECT Id FROM Konto WHERE Id > 99");
      Assert.False(reader.HasRows);
      Assert.False(reader.Read());
    }

    [Fact]
    public void GivesFieldNamesOrdinalsAndTypes()
    {
      using var connection = Open();
      using var reader = Query(connection, "SELECT Id, Name, Aktiv, Nummer, Saldo FROM Konto ORDER BY Id");
      Assert.True(reader.Read());
      Assert.Equal("Aktiv", reader.GetName(2));
      // Name lookup ignores case, both in GetOrdinal and in the string indexer.
      Assert.Equal(1, reader.GetOrdinal("name"));
      Assert.Equal("Giro", reader["NAME"]);
      Assert.Equal(new[] {typeof(int), typeof(string), typeof(bool), typeof(int)}, Enumerable.Range(0, 4).Select(reader.GetFieldType));
      Assert.Throws<ArgumentException>(() => reader.GetFieldType(4));
    }

    [Fact]
    public void ReadsValuesByFieldType()
    {
      var guid = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
      using var connection = Open();
      using var reader = Query(connection,
        "SELECT Name, Kurz, Nummer, Aktiv, Saldo, Betrag, Gross, Schluessel, hex(zeroblob(600)) FROM Konto ORDER BY Id");
      Assert.True(reader.Read());
      // Expected types by column: SHORT gives short, LONG int, YESNO bool, DOUBLE and CURRENCY
      // double, BIGINT long and GUID Guid.
      Assert.Equal(new object[] {"Giro", (short) 65, 123456, true, 1234.5, 99.25, 9000000000L, guid, new string('0', 1200)},
        Enumerable.Range(0, 9).Select(i => reader[i]));
      Assert.Equal("Giro", reader.GetString(0));
      Assert.Equal(65, reader.GetInt16(1));
      Assert.Equal((byte) 65, reader.GetByte(1));
      // The short value 65 reads as byte 65 and as the char with code 65, 'A'.
      Assert.Equal('A', reader.GetChar(1));
      Assert.Equal(123456, reader.GetInt32(2));
      Assert.True(reader.GetBoolean(3));
      Assert.Equal(1234.5, reader.GetDouble(4));
      Assert.Equal(1234.5f, reader.GetFloat(4));
      Assert.Equal(99.25m, reader.GetDecimal(5));
      Assert.Equal(9000000000L, reader.GetInt64(6));
      Assert.Equal(guid, reader.GetGuid(7));
      Assert.False(reader.IsDBNull(0));
      Assert.True(reader.Read());
      Assert.True(reader.Read());
      Assert.True(reader.IsDBNull(0));
      // Row 3 is NULL in columns 0 to 7; column 8 is left out because hex(zeroblob(600)) is never
      // NULL.
      Assert.All(Enumerable.Range(0, 8), i => Assert.Equal(DBNull.Value, reader.GetValue(i)));
    }

    [Fact]
    public void ReadsWholeSecondsAndDatesBeforeTheBaseExactly()
    {
      using var connection = Open();
      using var reader = Query(connection, "SELECT Datum FROM Konto ORDER BY Id");
      Assert.True(reader.Read());
      Assert.Equal(new DateTime(2024, 3, 15, 10, 30, 15), reader.GetValue(0));
      Assert.True(reader.Read());
      Assert.Equal(new DateTime(1899, 12, 29, 6, 0, 0), reader.GetDateTime(0));
    }

    [Fact]
    public void FieldTypeTheReaderDoesNotReadThrowsNamingIt()
    {
      using var connection = Open();
      using var reader = Query(connection, "SELECT Bild FROM Konto ORDER BY Id");
      Assert.True(reader.Read());
      // A blob value throws and names FtBlob, but the NULL in row 2 reads as DBNull, so the null
      // check comes before the type check.
      var error = Assert.Throws<FieldTypeNotSupportedException>(() => reader.GetValue(0));
      Assert.Equal(AccessEnums.FieldType.FtBlob, error.FieldType);
      Assert.True(reader.Read());
      Assert.Equal(DBNull.Value, reader.GetValue(0));
    }

    [Fact]
    public void FailedQueryAndClosedReaderThrowQueryNotOpen()
    {
      using var connection = Open();
      using var failed = Query(connection, "SELECT * FROM Fehlt");
      // A query that fails does not throw from ExecuteReader but from the first Read, carrying the
      // SQL text.
      Assert.Equal("SELECT * FROM Fehlt", Assert.Throws<QueryNotOpenException>(() => failed.Read()).SqlCommandText);
      using var closed = Query(connection, "SELECT Id FROM Konto");
      closed.Close();
      Assert.Equal("SELECT Id FROM Konto", Assert.Throws<QueryNotOpenException>(() => closed.GetValue(0)).SqlCommandText);
    }

    [Fact]
    public void LogFileGetsTheDatabaseAndTheSql()
    {
      var log = Path.Combine(Folder, "provider.log");
      // The empty block only opens the database and runs the query; both are disposed before the
      // log is read.
      using (var connection = Open("LogFile=" + log))
      using (Query(connection, "SELECT Name FROM Konto"))
      {
      }
      var text = File.ReadAllText(log);
      Assert.Contains(DatabaseFile, text);
      Assert.Contains("SELECT Name FROM Konto", text);
    }
  }
}
