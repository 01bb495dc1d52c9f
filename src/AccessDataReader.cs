/*
 * Reads rows of a table opened through native provider calls and exposes them as a forward-only
 * DbDataReader. The constructor opens the table on the command's connection handle and keeps the
 * returned table handle. Every getter passes that handle to the native API together with a column
 * ordinal. A handle of zero marks the reader as closed, and Check turns that into a
 * QueryNotOpenException. Read must be called before values are fetched, and GetValue picks a typed
 * getter from the column's native type code.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text;
using Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Exceptions;

#pragma warning disable 1591

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider
{
  public class AccessDataReader : DbDataReader
  {
    /// <summary>
    /// Native table handle. Zero means nothing is open, and Close resets it to zero even when the
    /// native close fails.
    /// </summary>
    private int _tableHandle;
    private bool _disposed;
    /// <summary>
    /// True until the first Read, which must report the current record instead of advancing past
    /// it.
    /// </summary>
    private bool _first;

    /// <summary>
    /// Kept so QueryNotOpenException can carry the command text.
    /// </summary>
    private readonly DbCommand _command;

    internal AccessDataReader(AccessDbCommand command)
    {
      // When the command's connection is not an AccessDbConnection, nothing is opened and the
      // handle stays zero, so checked members throw QueryNotOpenException.
      var connection = command.Connection as AccessDbConnection;

      if (connection != null)
      {
        _first = true;
        _command = command;
        // The command text goes to the native open call together with the connection's database
        // handle. A zero return code forces the handle back to zero, so a failed open looks like a
        // closed reader.
        int returnCode = AccessProviderApi.OpenTable(connection.DatabaseHandle, command.CommandText, out _tableHandle);
        if (returnCode == 0)
          _tableHandle = 0;
      }
    }

    /// <summary>
    /// Guard used by most getters; GetName repeats the same test inline.
    /// </summary>
    private void Check()
    {
      if (_tableHandle == 0)
        throw new QueryNotOpenException("Kein geöffnetes Sql-Query.", _command);
    }

    public override void Close()
    {
      try
      {
        // Only a positive handle is closed natively, but the finally block always zeroes the
        // handle, so IsClosed is true afterwards.
        if (_tableHandle > 0)
          AccessProviderApi.CloseTable(_tableHandle);
      }
      finally
      {
        _tableHandle = 0;
      }
    }

    public override int Depth => 1;

    public override DataTable GetSchemaTable()
    {
      throw new NotImplementedException();
    }

    public override bool IsClosed => _tableHandle == 0;

    public override bool NextResult()
    {
      throw new NotImplementedException();
    }

    public override bool Read()
    {
      Check();

      if (IsClosed)
        return false;
      // The first call does not move the cursor: it only reports whether the table has any record,
      // so the record the table sits on after opening becomes the first row.
      if (_first)
      {
        _first = false;
        return AccessProviderApi.TableGetRecordCount(_tableHandle) > 0;
      }

      // Later calls advance first and then test for end of file, so a table with three records
      // makes Read return true three times and false on the fourth call.
      AccessProviderApi.TableNext(_tableHandle);
      return AccessProviderApi.TableIsEof(_tableHandle) == 0;
    }

    public override int RecordsAffected => 0;

    protected override void Dispose(bool disposing)
    {
      try
      {
        // Close runs only on the first Dispose. The flag is set in finally even if Close throws,
        // so a later Dispose will not retry.
        if (!_disposed)
          Close();
      }
      finally
      {
        _disposed = true;
        base.Dispose(disposing);
      }
    }

    public override int FieldCount
    {
      get
      {
        Check();
        return _tableHandle == 0 ? 0 : AccessProviderApi.TableGetFieldCount(_tableHandle);
      }
    }

    public override bool GetBoolean(int ordinal)
    {
      Check();
      return AccessProviderApi.GetAsBoolean(_tableHandle, ordinal) != 0;
    }

    public override byte GetByte(int ordinal)
    {
      // Truncating cast of the integer value; in an unchecked context 300 becomes 44.
      return (byte) GetInt32(ordinal);
    }

    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
    {
      throw new NotImplementedException();
    }

    public override char GetChar(int ordinal)
    {
      // The integer value is taken as a character code, so 65 becomes 'A'.
      return (char) GetInt32(ordinal);
    }

    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
    {
      throw new NotImplementedException();
    }

    public override string GetDataTypeName(int ordinal)
    {
      throw new NotImplementedException();
    }

    public override DateTime GetDateTime(int ordinal)
    {
      Check();
      // The native value is a day count from the base date below, with the time of day as the
      // fraction; for example, 2.5 gives 1 Jan 1900 12:00.
      var days = AccessProviderApi.GetAsDateTime(_tableHandle, ordinal);
      var retVal = new DateTime(1899, 12, 30);  // gehört zu den Delphi-Interna
      retVal = retVal.AddDays((int) days);
      // The fraction is made positive because for dates before the base the whole days count
      // backwards while the time still runs forward, e.g. -1.25 gives 29 Dec 1899 06:00.
      // The time is rounded to whole milliseconds, as AddMilliseconds no longer rounds.
      var dayFraction = days - ((int) days);
      if (dayFraction < 0)
        dayFraction *= -1.0;
      retVal = retVal.AddMilliseconds(Math.Round(dayFraction * 1000.0 * 60 * 60 * 24));

      return retVal;
    }

    public override decimal GetDecimal(int ordinal)
    {
      // Goes through double, so the decimal carries only double precision.
      return (decimal) GetDouble(ordinal);
    }

    public override double GetDouble(int ordinal)
    {
      Check();
      return AccessProviderApi.GetAsFloat(_tableHandle, ordinal);
    }

    public override Type GetFieldType(int ordinal)
    {
      Check();
      var type = (AccessEnums.FieldType) AccessProviderApi.TableGetFieldType(_tableHandle, ordinal);
      // Only boolean, integer, auto-increment and string codes map to a type here. Every other
      // code throws ArgumentException, including codes that GetValue can read.
      switch (type)
      {
        case AccessEnums.FieldType.FtBoolean:
          return typeof(bool);
        case AccessEnums.FieldType.FtInteger:
        case AccessEnums.FieldType.FtAutoInc:
          return typeof(int);
        case AccessEnums.FieldType.FtString:
          return typeof(string);
        default:
          throw new ArgumentException("nicht unterstützter Datentyp: " + type);
      }
    }

    public override float GetFloat(int ordinal)
    {
      return (float) GetDouble(ordinal);
    }

    public override Guid GetGuid(int ordinal)
    {
      return new Guid(GetString(ordinal));
    }

    public override short GetInt16(int ordinal)
    {
      Check();
      // Reads through the native integer call and truncates the result to 16 bits.
      return (short) AccessProviderApi.GetAsInteger(_tableHandle, ordinal);
    }

    public override int GetInt32(int ordinal)
    {
      Check();
      // Any failure of the native call is rethrown as ArgumentException, without the original
      // exception attached.
      try
      {
        return AccessProviderApi.GetAsInteger(_tableHandle, ordinal);
      }
      catch (Exception)
      {
        throw new ArgumentException("Field does not support Integer");
      }

    }

    public override long GetInt64(int ordinal)
    {
      Check();
      // Long values come from the native currency reader; GetValue uses this for FtLargeint
      // columns.
      return AccessProviderApi.GetAsCurrency(_tableHandle, ordinal);
    }

    public override string GetName(int ordinal)
    {
      if (_tableHandle == 0)
        throw new QueryNotOpenException("Kein geöffnetes Sql-Query.", _command);
      // The first try uses 1024 characters. On a zero return, the buffer is resized to the size
      // the native call left in the by-ref argument plus one, and the call is tried once more;
      // null is returned if that also fails.
      int size = 1024;
      var buffer = new StringBuilder(size + 1);
      if (AccessProviderApi.TableGetFieldName(_tableHandle, ordinal, buffer, ref size) == 0)
      {
        buffer.Length = size + 1;
        if (AccessProviderApi.TableGetFieldName(_tableHandle, ordinal, buffer, ref size) == 0)
          return null;
      }
      return buffer.ToString();
    }

    public override int GetOrdinal(string name)
    {
      Check();
      return AccessProviderApi.TableGetOrdinal(_tableHandle, name);
    }

    public override string GetString(int ordinal)
    {
      int size = 1014; // ganz kurz vor den bekannten 1024 wg. 10 Bytes für ASCIIZ
      var buffer = new StringBuilder(size + 1);
      // On a zero return, the size left in the by-ref argument is raised by 10 and becomes the
      // buffer length for one retry. A second zero return yields null rather than an exception.
      if (AccessProviderApi.GetAsString(_tableHandle, ordinal, buffer, ref size) == 0)
      {
        size += 10;  // es könnte noch reichen ...
        buffer.Length = size;
        if (AccessProviderApi.GetAsString(_tableHandle, ordinal, buffer, ref size) == 0)
          return null;
      }
      return buffer.ToString();
    }

    public override object GetValue(int ordinal)
    {
      // The null test comes first and also runs Check, so the native type lookup below only runs
      // on an open handle.
      if (IsDBNull(ordinal))
        return DBNull.Value;
      var ft = (AccessEnums.FieldType) AccessProviderApi.TableGetFieldType(_tableHandle, ordinal);
      switch (ft)
      {
        // FtUnknown is read as a string along with the text types.
        case AccessEnums.FieldType.FtUnknown:
        case AccessEnums.FieldType.FtString:
        case AccessEnums.FieldType.FtMemo:
        case AccessEnums.FieldType.FtFmtMemo:
        case AccessEnums.FieldType.FtFixedChar:
        case AccessEnums.FieldType.FtWideString:
        case AccessEnums.FieldType.FtFixedWideChar:
          return GetString(ordinal);
        case AccessEnums.FieldType.FtSmallint:
          return GetInt16(ordinal);
        case AccessEnums.FieldType.FtInteger:
        case AccessEnums.FieldType.FtWord:
        case AccessEnums.FieldType.FtAutoInc:
          return GetInt32(ordinal);
        case AccessEnums.FieldType.FtBoolean:
          return GetBoolean(ordinal);
        // Currency columns come back as double through the float reader, not through GetInt64.
        case AccessEnums.FieldType.FtFloat:
        case AccessEnums.FieldType.FtCurrency:
          return GetDouble(ordinal);
        case AccessEnums.FieldType.FtDate:
        case AccessEnums.FieldType.FtTime:
        case AccessEnums.FieldType.FtDateTime:
        case AccessEnums.FieldType.FtTimeStamp:
          return GetDateTime(ordinal);
        case AccessEnums.FieldType.FtLargeint:
          return GetInt64(ordinal);
        case AccessEnums.FieldType.FtGuid:
          return GetGuid(ordinal);
        // These binary, BCD, object and vendor-specific codes are listed so that the message can
        // tell a known but unsupported type from a code outside the enum.
        case AccessEnums.FieldType.FtBCD:
        case AccessEnums.FieldType.FtBytes:
        case AccessEnums.FieldType.FtVarBytes:
        case AccessEnums.FieldType.FtBlob:
        case AccessEnums.FieldType.FtGraphic:
        case AccessEnums.FieldType.FtParadoxOle:
        case AccessEnums.FieldType.FtDBaseOle:
        case AccessEnums.FieldType.FtTypedBinary:
        case AccessEnums.FieldType.FtCursor:
        case AccessEnums.FieldType.FtADT:
        case AccessEnums.FieldType.FtArray:
        case AccessEnums.FieldType.FtReference:
        case AccessEnums.FieldType.FtDataSet:
        case AccessEnums.FieldType.FtOraBlob:
        case AccessEnums.FieldType.FtOraClob:
        case AccessEnums.FieldType.FtVariant:
        case AccessEnums.FieldType.FtInterface:
        case AccessEnums.FieldType.FtIDispatch:
        case AccessEnums.FieldType.FtFMTBcd:
        case AccessEnums.FieldType.FtWideMemo:
        case AccessEnums.FieldType.FtOraTimeStamp:
        case AccessEnums.FieldType.FtOraInterval:
          throw new FieldTypeNotSupportedException("FieldType not Supported", ft);
        default:
          throw new FieldTypeNotSupportedException("unknown FieldType", ft);
      }
    }

    public override int GetValues(object[] values)
    {
      throw new NotImplementedException();
    }

    public override bool IsDBNull(int ordinal)
    {
      Check();
      return AccessProviderApi.GetIsDbNull(_tableHandle, ordinal) != 0;
    }

    /// <summary>
    /// The name is resolved to an ordinal natively and then read through GetValue, so null columns
    /// yield DBNull.Value.
    /// </summary>
    public override Object this[string name] => GetValue(GetOrdinal(name));

    public override Object this[int i] => GetValue(i);
    public override IEnumerator GetEnumerator()
    {
      throw new NotImplementedException();
    }

    public override bool HasRows
    {
      get
      {
        Check();
        // Based on the record count rather than the cursor, so it stays true after Read has passed
        // the last row.
        return AccessProviderApi.TableGetRecordCount(_tableHandle) > 0;
      }
    }
  }
}
