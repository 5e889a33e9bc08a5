/*
 * Groups constant settings, and Postgres.Schema holds the database schema name.
 */
namespace dalrimex.Role.Core.Configuration;

public static class Constants
{
    public static class Postgres
    {
        public const string Schema = "role";
    }
}
