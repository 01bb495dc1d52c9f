using System;
using System.Data.Common;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Exceptions
{
  /// <summary>
  /// Unlike the other exceptions this class has no Serializable attribute, even though it has a
  /// deserializing constructor.
  /// </summary>
  public class FieldTypeNotSupportedException : AccessDatabaseException
  {
    public AccessEnums.FieldType FieldType { get; private set; }

    public FieldTypeNotSupportedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public FieldTypeNotSupportedException(string message, AccessEnums.FieldType fieldType)
        : this(message, fieldType, null)
    {
    }

    /// <summary>
    /// FieldType is only set by the constructors taking a field type; all others leave it at
    /// FtUnknown.
    /// </summary>
    public FieldTypeNotSupportedException(string message, AccessEnums.FieldType fieldType, Exception innerException)
        : base(message, innerException)
    {
      FieldType = fieldType;
    }

    public FieldTypeNotSupportedException(string message, string database)
        : this(message, database, null)
    {
    }

    /// <summary>
    /// The database name is passed nowhere, so Database stays null.
    /// </summary>
    public FieldTypeNotSupportedException(string message, string database, Exception innerException)
        : base(message, innerException)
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
    }
  }
}
