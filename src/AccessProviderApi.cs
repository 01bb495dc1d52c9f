/*
 * Declares the native entry points the provider calls through P/Invoke, all in one library. Work
 * is done through int handles: OpenDatabase gives a database handle, OpenTable takes that handle
 * plus SQL and gives a table handle, and the Table and Get functions read from the current row of
 * that table until CloseTable. Text comes back through caller-sized StringBuilder buffers with the
 * size-and-retry rule stated below, while numbers, flags and dates come back as plain return
 * values.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider
{
  /// <summary>
  /// Calls of the native provider library. Functions that fill a buffer return 0 when the text
  /// does not fit into size, and size then holds the length needed.
  /// </summary>
  internal static class AccessProviderApi
  {
    /// <summary>
    /// The runtime adds the platform's usual prefix and extension to this name when it looks for
    /// the library, so one name serves each operating system.
    /// </summary>
    private const string Library = "AccessProvider";

    [DllImport(Library)]
    internal static extern int OpenDatabase(string databaseName, string password, out int databaseHandle);

    [DllImport(Library)]
    internal static extern void CloseDatabase(int databaseHandle);

    /// <summary>
    /// Fills the buffer with the text of the last native failure; the tests expect this text, such
    /// as "unable to open database file", as the exception message.
    /// </summary>
    [DllImport(Library)]
    internal static extern int GetLastError(StringBuilder buffer, ref int size);

    /// <summary>
    /// The tests show that, with LogFile in the connection string, the file receives the database
    /// name and each SQL text.
    /// </summary>
    [DllImport(Library)]
    internal static extern void SetLogFile(string fileName);

    [DllImport(Library)]
    internal static extern int OpenTable(int databaseHandle, string sql, out int tableHandle);

    [DllImport(Library)]
    internal static extern void CloseTable(int tableHandle);

    [DllImport(Library)]
    internal static extern int TableGetRecordCount(int tableHandle);

    [DllImport(Library)]
    internal static extern void TableNext(int tableHandle);

    [DllImport(Library)]
    internal static extern int TableIsEof(int tableHandle);

    [DllImport(Library)]
    internal static extern int TableGetFieldCount(int tableHandle);

    [DllImport(Library)]
    internal static extern int TableGetFieldType(int tableHandle, int field);

    [DllImport(Library)]
    internal static extern int TableGetFieldName(int tableHandle, int field, StringBuilder buffer, ref int size);

    [DllImport(Library)]
    internal static extern int TableGetOrdinal(int tableHandle, string name);

    /// <summary>
    /// Returns an int flag rather than a bool, so the managed side must compare it with zero.
    /// </summary>
    [DllImport(Library)]
    internal static extern int GetIsDbNull(int tableHandle, int field);

    [DllImport(Library)]
    internal static extern int GetAsString(int tableHandle, int field, StringBuilder buffer, ref int size);

    [DllImport(Library)]
    internal static extern int GetAsInteger(int tableHandle, int field);

    [DllImport(Library)]
    internal static extern int GetAsBoolean(int tableHandle, int field);

    [DllImport(Library)]
    internal static extern double GetAsFloat(int tableHandle, int field);

    /// <summary>
    /// Currency comes back as a long and dates as a double, so the tests check that 99.25 and
    /// whole-second or pre-1900 dates survive conversion exactly.
    /// </summary>
    [DllImport(Library)]
    internal static extern long GetAsCurrency(int tableHandle, int field);

    [DllImport(Library)]
    internal static extern double GetAsDateTime(int tableHandle, int field);
  }
}
