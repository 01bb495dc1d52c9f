/*
 * Names the integer field type codes that the native API reports for table columns. The reader
 * casts raw codes straight to this enum, so the numbers must match the native numbering. A code
 * with no name here reaches the unknown-type branch of GetValue.
 */
namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider
{
    public class AccessEnums
    {
        /// <summary>
        /// Datenbankfeldtypen
        /// </summary>
#pragma warning disable 1591
        public enum FieldType
        {
            /// <summary>
            /// Code 0 has its own name, so GetValue treats it as text rather than as an unknown
            /// code.
            /// </summary>
            FtUnknown = 0,
            FtString = 1,
            FtSmallint = 2,
            FtInteger = 3,
            FtWord = 4,
            FtBoolean = 5,
            FtFloat = 6,
            FtCurrency = 7,
            FtBCD = 8,
            FtDate = 9,
            FtTime = 10,
            FtDateTime = 11,
            FtBytes = 12,
            FtVarBytes = 13,
            FtAutoInc = 14,
            FtBlob = 15,
            FtMemo = 16,
            FtGraphic = 17,
            FtFmtMemo = 18,
            FtParadoxOle = 19,
            FtDBaseOle = 20,
            FtTypedBinary = 21,
            FtCursor = 22,
            FtFixedChar = 23,
            FtWideString = 24,
            /// <summary>
            /// GetValue reads this type through GetInt64.
            /// </summary>
            FtLargeint = 25,
            FtADT = 26,
            FtArray = 27,
            FtReference = 28,
            FtDataSet = 29,
            FtOraBlob = 30,
            FtOraClob = 31,
            FtVariant = 32,
            FtInterface = 33,
            FtIDispatch = 34,
            FtGuid = 35,
            FtTimeStamp = 36,
            FtFMTBcd = 37,
            FtFixedWideChar = 38,
            FtWideMemo = 39,
            FtOraTimeStamp = 40,
            FtOraInterval = 41,
        }

    }
}
