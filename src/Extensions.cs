/*
 * Maps the RoleScope and RoleType enums to Postgres enum types under a schema. One method does
 * this for the Npgsql data source and the other for the EF Core options, so both should be called.
 */
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using dalrimex.Core.Extensions.Persistence;
using dalrimex.Role.Core.Configuration;
using dalrimex.Role.Core.Domain.Roles;

namespace dalrimex.Role.Core;

public static class Extensions
{
    public static void RegisterRoleEnums(this NpgsqlDataSourceBuilder builder, string schema = Constants.Postgres.Schema)
    {
        // The whole schema-qualified string goes through ToSnakeCase, so the schema prefix is
        // converted along with the type name.
        builder.MapEnum<RoleScope>($"{schema}.{nameof(RoleScope)}".ToSnakeCase());
        builder.MapEnum<RoleType>($"{schema}.{nameof(RoleType)}".ToSnakeCase());
    }

    public static void MapRoleEnums(this NpgsqlDbContextOptionsBuilder builder, string schema = Constants.Postgres.Schema)
    {
        builder.MapEnum<RoleScope>(nameof(RoleScope).ToSnakeCase(), schema);
        builder.MapEnum<RoleType>(nameof(RoleType).ToSnakeCase(), schema);
    }
}
