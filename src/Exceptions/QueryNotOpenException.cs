/*
 * Signals that a reader member was used with no table open. It adds no state, because each
 * constructor forwards to the matching base constructor, so serialization is left to the base
 * class.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Exceptions
{
  [Serializable]
  public class QueryNotOpenException : AccessDatabaseException
  {
    public QueryNotOpenException() { }

    public QueryNotOpenException(string message) : base(message) { }

    public QueryNotOpenException(string message, string database)  : base(message, database) { }

    /// <summary>
    /// The reader uses this form, which puts the query text in SqlCommandText.
    /// </summary>
    public QueryNotOpenException(string message, DbCommand command) : base(message, command) { }

    public QueryNotOpenException(string message, Exception innerException) : base(message, innerException) { }

    public QueryNotOpenException(string message, string database, Exception innerException) : base(message, database, innerException) { }

    public QueryNotOpenException(string message, DbCommand command, Exception innerException) : base(message, command, innerException) { }

    protected QueryNotOpenException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}
