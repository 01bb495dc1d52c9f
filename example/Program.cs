using System;
using System.Linq;
using Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider;
using Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider.Exceptions;

// Usage: dotnet run --project example -- "<connection string>" "<sql>"
// Prints one line a row, each field as name=value, separated by tabs.
try
{
  using var connection = AccessProviderFactory.Instance.CreateConnection();
  connection.ConnectionString = args[0];
  connection.Open();
  using var command = connection.CreateCommand();
  command.CommandText = args[1];
  using var reader = command.ExecuteReader();
  while (reader.Read())
    Console.WriteLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetName(i) + "=" + reader.GetValue(i))));
  return 0;
}
catch (AccessDatabaseException e)
{
  Console.Error.WriteLine(e.Message);
  return 1;
}
