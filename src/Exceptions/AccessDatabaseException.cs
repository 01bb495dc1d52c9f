/*
 * Base exception for this provider, optionally carrying the database name or the SQL text of a
 * failing command. Each constructor takes one or the other, and a DbCommand contributes only its
 * CommandText. Both values are written to serialization data under fixed names and read back by
 * the protected constructor. Subclasses add their own entries after calling the base.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Exceptions
{
  [Serializable]
  public class AccessDatabaseException : Exception
  {
    public string Database { get; private set; }
    public string SqlCommandText { get; private set; }

    public AccessDatabaseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public AccessDatabaseException(string message, string database)
        : this(message, database, null)
    {
    }

    public AccessDatabaseException(string message, string database, Exception innerException)
        : base(message, innerException)
    {
      Database = database;
    }

    public AccessDatabaseException(string message, DbCommand command)
        : this(message, command, null)
    {
    }

    public AccessDatabaseException(string message, DbCommand command, Exception innerException)
        : base(message, innerException)
    {
      // A null command leaves SqlCommandText null instead of throwing.
      if (command != null)
        SqlCommandText = command.CommandText;
    }

    /// <summary>
    /// Leaves both Database and SqlCommandText null.
    /// </summary>
    public AccessDatabaseException()
    {
    }

    public AccessDatabaseException(string message)
        : base(message)
    {
    }

    protected AccessDatabaseException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
      // Both entries must be present in the serialized data, as GetObjectData writes them; a
      // missing entry makes deserialization fail.
      Database = info.GetString("Database");
      SqlCommandText = info.GetString("SqlCommandText");
    }

    /// <summary>
    /// Database and SqlCommandText are written under these names and read back by the protected
    /// deserializing constructor.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info == null)
        throw new ArgumentNullException("info");
      info.AddValue("Database", Database);
      info.AddValue("SqlCommandText", SqlCommandText);
      base.GetObjectData(info, context);
    }
  }
}
