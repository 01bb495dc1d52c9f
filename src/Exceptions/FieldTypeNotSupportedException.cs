/*
 * Reports a column type code that the reader cannot convert, carrying the code in FieldType.
 * Constructors that take a database name or a command leave FieldType at its default, FtUnknown.
 * For serialization, the code is stored as an int under FieldType alongside the base entries and
 * cast back on reading.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Exceptions
{
  [Serializable]
  public class FieldTypeNotSupportedException : AccessDatabaseException
  {
    public AccessEnums.FieldType FieldType { get; private set; }

    public FieldTypeNotSupportedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// The reader uses this form, so Database and SqlCommandText stay null.
    /// </summary>
    public FieldTypeNotSupportedException(string message, AccessEnums.FieldType fieldType)
        : this(message, fieldType, null)
    {
    }

    public FieldTypeNotSupportedException(string message, AccessEnums.FieldType fieldType, Exception innerException)
        : base(message, innerException)
    {
      FieldType = fieldType;
    }

    public FieldTypeNotSupportedException(string message, string database)
        : this(message, database, null)
    {
    }

    public FieldTypeNotSupportedException(string message, string database, Exception innerException)
        : base(message, database, innerException)
    {
    }

    public FieldTypeNotSupportedException(string message, DbCommand command)
        : this(message, command, null)
    {
    }

    public FieldTypeNotSupportedException(string message, DbCommand command, Exception innerException)
        : base(message, command, innerException)
    {
    }

    public FieldTypeNotSupportedException()
    {
    }

    public FieldTypeNotSupportedException(string message)
        : base(message)
    {
    }

    protected FieldTypeNotSupportedException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
      // Any stored int is accepted, even one with no enum name, just as the reader casts native
      // codes.
      FieldType = (AccessEnums.FieldType) info.GetInt32("FieldType");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Base entries are written first; the deserializing constructor finds each value by its
      // name, not by its order.
      base.GetObjectData(info, context);
      info.AddValue("FieldType", (int) FieldType);
    }
  }
}
