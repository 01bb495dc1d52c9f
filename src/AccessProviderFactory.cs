/*
 * Supplies one shared factory instance that creates new, unopened connections and commands; each
 * command comes back with no connection attached.
 */
using System.Data.Common;

namespace Rendazo.MeinGeld.DatabaseAccess.AccessDatabaseProvider
{
  public class AccessProviderFactory : DbProviderFactory
  {
    public static readonly AccessProviderFactory Instance = new AccessProviderFactory ();

    public override DbConnection CreateConnection()
    {
      return new AccessDbConnection();
    }

    public override DbCommand CreateCommand()
    {
      return new AccessDbCommand();
    }
  }
}
