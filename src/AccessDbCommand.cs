/*
 * Holds the SQL text and connection a caller sets, and turns a read request into an
 * AccessDataReader over that command. Its state is only settable auto-properties; the base class's
 * ExecuteReader calls ExecuteDbDataReader, which hands this whole command to the reader, so
 * CommandText and Connection must be set before reading.
 */
using System;
using System.Data;
using System.Data.Common;

#pragma warning disable 1591

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider
{
  public class AccessDbCommand : DbCommand
  {
    public override string CommandText { get; set; }
    public override int CommandTimeout { get; set; }
    public override CommandType CommandType { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }
    public override bool DesignTimeVisible { get; set; }
    /// <summary>
    /// The connection's CreateCommand fills this in, as the factory test checks that a new command
    /// points back to its connection.
    /// </summary>
    protected override DbConnection DbConnection { get; set; }
    protected override DbTransaction DbTransaction { get; set; }

    protected override DbParameterCollection DbParameterCollection => throw new NotImplementedException();

    public override void Cancel()
    {
      throw new NotImplementedException();
    }

    public override int ExecuteNonQuery()
    {
      throw new NotImplementedException();
    }

    public override object ExecuteScalar()
    {
      throw new NotImplementedException();
    }

    public override void Prepare()
    {
      throw new NotImplementedException();
    }

    protected override DbParameter CreateDbParameter()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// The behavior flags are not passed on; the reader gets the command itself and takes the SQL
    /// and connection from it.
    /// </summary>
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
      return new AccessDataReader(this);
    }
  }
}
