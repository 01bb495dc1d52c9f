/*
 * Stand-in for the native Access provider library, built as libAccessProvider.so. It keeps its
 * data in SQLite files: a database is an existing SQLite file, a table is a query over it. The
 * password is passed on but not checked (SQLite has none). Field types come from the columns'
 * declared types in Access's type names; dates are stored as text 'YYYY-MM-DD HH:MM:SS'.
 */
#include <math.h>
#include <sqlite3.h>
#include <stdio.h>
#include <string.h>

#define MAX_HANDLES 256

/* Codes of AccessEnums.FieldType. */
enum { FT_UNKNOWN = 0, FT_STRING = 1, FT_SMALLINT = 2, FT_INTEGER = 3, FT_BOOLEAN = 5, FT_FLOAT = 6,
       FT_CURRENCY = 7, FT_DATETIME = 11, FT_AUTOINC = 14, FT_BLOB = 15, FT_MEMO = 16,
       FT_LARGEINT = 25, FT_GUID = 35 };

static const struct { const char *name; int type; } type_names[] = {
  { "TEXT", FT_STRING }, { "VARCHAR", FT_STRING }, { "CHAR", FT_STRING }, { "MEMO", FT_MEMO },
  { "SMALLINT", FT_SMALLINT }, { "SHORT", FT_SMALLINT }, { "INTEGER", FT_INTEGER },
  { "INT", FT_INTEGER }, { "LONG", FT_INTEGER }, { "COUNTER", FT_AUTOINC },
  { "AUTOINCREMENT", FT_AUTOINC }, { "YESNO", FT_BOOLEAN }, { "BIT", FT_BOOLEAN },
  { "BOOLEAN", FT_BOOLEAN }, { "DOUBLE", FT_FLOAT }, { "FLOAT", FT_FLOAT }, { "REAL", FT_FLOAT },
  { "CURRENCY", FT_CURRENCY }, { "MONEY", FT_CURRENCY }, { "DATETIME", FT_DATETIME },
  { "DATE", FT_DATETIME }, { "BIGINT", FT_LARGEINT }, { "GUID", FT_GUID },
  { "LONGBINARY", FT_BLOB }, { "BLOB", FT_BLOB }
};

typedef struct
{
  sqlite3_stmt *stmt;
  int count;
  int eof;
} table_t;

static sqlite3 *databases[MAX_HANDLES];
static table_t tables[MAX_HANDLES];
static char last_error[4096];
static char log_file[4096];

static void log_line(const char *what, const char *text)
{
  FILE *file;
  if (!log_file[0] || !(file = fopen(log_file, "a")))
    return;
  fprintf(file, "%s: %s\n", what, text ? text : "");
  fclose(file);
}

static int fail(const char *message)
{
  snprintf(last_error, sizeof last_error, "%s", message);
  log_line("Error", last_error);
  return 0;
}

/* Copies text when it fits into size characters; else returns 0 with the length needed in size. */
static int copy_text(const char *text, char *buffer, int *size)
{
  int length = (int) strlen(text);
  if (length > *size)
  {
    *size = length;
    return 0;
  }
  memcpy(buffer, text, length + 1);
  return 1;
}

static int free_database(void)
{
  for (int i = 1; i < MAX_HANDLES; i++)
    if (!databases[i])
      return i;
  return 0;
}

static int free_table(void)
{
  for (int i = 1; i < MAX_HANDLES; i++)
    if (!tables[i].stmt)
      return i;
  return 0;
}

/* The database's connection, or NULL for a handle that is not open. */
static sqlite3 *database(int handle)
{
  return handle > 0 && handle < MAX_HANDLES ? databases[handle] : NULL;
}

/* The table's statement, or NULL for a handle that is not open. */
static sqlite3_stmt *table(int handle)
{
  return handle > 0 && handle < MAX_HANDLES ? tables[handle].stmt : NULL;
}

/* The table's statement while it stands on a row, else NULL. */
static sqlite3_stmt *row(int handle)
{
  return table(handle) && !tables[handle].eof ? tables[handle].stmt : NULL;
}

int OpenDatabase(const char *database_name, const char *password, int *database_handle)
{
  sqlite3 *db = NULL;
  int handle = free_database();
  (void) password;
  *database_handle = 0;
  log_line("OpenDatabase", database_name);
  if (!handle)
    return fail("too many open databases");
  if (!database_name || !*database_name)
    return fail("unable to open database file");
  if (sqlite3_open_v2(database_name, &db, SQLITE_OPEN_READWRITE, NULL) != SQLITE_OK)
  {
    fail(db ? sqlite3_errmsg(db) : "out of memory");
    sqlite3_close(db);
    return 0;
  }
  databases[handle] = db;
  *database_handle = handle;
  return 1;
}

void CloseDatabase(int database_handle)
{
  if (database(database_handle))
  {
    sqlite3_close_v2(databases[database_handle]);
    databases[database_handle] = NULL;
  }
}

int GetLastError(char *buffer, int *size)
{
  return copy_text(last_error, buffer, size);
}

void SetLogFile(const char *file_name)
{
  snprintf(log_file, sizeof log_file, "%s", file_name ? file_name : "");
}

/* Runs the query once to count its rows, then stands on the first row. */
int OpenTable(int database_handle, const char *sql, int *table_handle)
{
  sqlite3 *db = database(database_handle);
  sqlite3_stmt *stmt = NULL;
  int handle = free_table(), count = 0, rc;
  *table_handle = 0;
  log_line("OpenTable", sql);
  if (!db)
    return fail("database not open");
  if (!handle)
    return fail("too many open tables");
  if (sqlite3_prepare_v2(db, sql ? sql : "", -1, &stmt, NULL) != SQLITE_OK)
    return fail(sqlite3_errmsg(db));
  while ((rc = sqlite3_step(stmt)) == SQLITE_ROW)
    count++;
  if (rc != SQLITE_DONE)
  {
    fail(sqlite3_errmsg(db));
    sqlite3_finalize(stmt);
    return 0;
  }
  sqlite3_reset(stmt);
  tables[handle].stmt = stmt;
  tables[handle].count = count;
  tables[handle].eof = sqlite3_step(stmt) != SQLITE_ROW;
  *table_handle = handle;
  return 1;
}

void CloseTable(int table_handle)
{
  if (table(table_handle))
  {
    sqlite3_finalize(tables[table_handle].stmt);
    memset(&tables[table_handle], 0, sizeof tables[0]);
  }
}

int TableGetRecordCount(int table_handle)
{
  return table(table_handle) ? tables[table_handle].count : 0;
}

void TableNext(int table_handle)
{
  if (row(table_handle))
    tables[table_handle].eof = sqlite3_step(tables[table_handle].stmt) != SQLITE_ROW;
}

int TableIsEof(int table_handle)
{
  return !row(table_handle);
}

int TableGetFieldCount(int table_handle)
{
  return table(table_handle) ? sqlite3_column_count(tables[table_handle].stmt) : 0;
}

int TableGetFieldName(int table_handle, int field, char *buffer, int *size)
{
  const char *name = table(table_handle) ? sqlite3_column_name(tables[table_handle].stmt, field) : NULL;
  return name ? copy_text(name, buffer, size) : 0;
}

int TableGetOrdinal(int table_handle, const char *name)
{
  for (int i = 0; i < TableGetFieldCount(table_handle); i++)
    if (sqlite3_stricmp(sqlite3_column_name(tables[table_handle].stmt, i), name) == 0)
      return i;
  return -1;
}

/* By the declared type's name (up to a '(' or blank), else by the value's storage class. */
int TableGetFieldType(int table_handle, int field)
{
  sqlite3_stmt *stmt = table(table_handle);
  const char *declared = stmt ? sqlite3_column_decltype(stmt, field) : NULL;
  if (declared)
  {
    int length = (int) strcspn(declared, "( ");
    for (size_t i = 0; i < sizeof type_names / sizeof type_names[0]; i++)
      if ((int) strlen(type_names[i].name) == length && sqlite3_strnicmp(type_names[i].name, declared, length) == 0)
        return type_names[i].type;
    return FT_UNKNOWN;
  }
  switch (row(table_handle) ? sqlite3_column_type(stmt, field) : SQLITE_NULL)
  {
    case SQLITE_INTEGER: return FT_INTEGER;
    case SQLITE_FLOAT: return FT_FLOAT;
    case SQLITE_TEXT: return FT_STRING;
    case SQLITE_BLOB: return FT_BLOB;
    default: return FT_UNKNOWN;
  }
}

int GetIsDbNull(int table_handle, int field)
{
  return !row(table_handle) || sqlite3_column_type(tables[table_handle].stmt, field) == SQLITE_NULL;
}

int GetAsString(int table_handle, int field, char *buffer, int *size)
{
  sqlite3_stmt *stmt = row(table_handle);
  const unsigned char *text = stmt ? sqlite3_column_text(stmt, field) : NULL;
  return stmt ? copy_text(text ? (const char *) text : "", buffer, size) : 0;
}

int GetAsInteger(int table_handle, int field)
{
  return row(table_handle) ? sqlite3_column_int(tables[table_handle].stmt, field) : 0;
}

int GetAsBoolean(int table_handle, int field)
{
  return GetAsInteger(table_handle, field) != 0;
}

double GetAsFloat(int table_handle, int field)
{
  return row(table_handle) ? sqlite3_column_double(tables[table_handle].stmt, field) : 0;
}

long long GetAsCurrency(int table_handle, int field)
{
  return row(table_handle) ? sqlite3_column_int64(tables[table_handle].stmt, field) : 0;
}

/*
 * Days since 30 Dec 1899 with the time of day as the fraction; before that day the whole days
 * count backwards while the fraction stays the time of day (29 Dec 1899 06:00 is -1.25).
 */
double GetAsDateTime(int table_handle, int field)
{
  sqlite3_stmt *stmt = row(table_handle), *query;
  double days = 0, whole;
  if (!stmt || sqlite3_prepare_v2(sqlite3_db_handle(stmt), "SELECT julianday(?1) - julianday('1899-12-30')",
                                  -1, &query, NULL) != SQLITE_OK)
    return 0;
  sqlite3_bind_value(query, 1, sqlite3_column_value(stmt, field));
  if (sqlite3_step(query) == SQLITE_ROW)
    days = sqlite3_column_double(query, 0);
  sqlite3_finalize(query);
  whole = floor(days);
  return whole < 0 ? whole - (days - whole) : days;
}
