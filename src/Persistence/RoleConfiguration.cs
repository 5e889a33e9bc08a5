/*
 * EF Core mapping for a role entity. Configure sets the Role table in the configured schema, then
 * calls ConfigureEntity. ConfigureEntity sets the key, a unique index on OperationId, Scope and
 * Name, the column names, the required fields, a database default for Id, and the audit
 * properties. Subclasses can override Configure to change the table and still call
 * ConfigureEntity.
 */
using dalrimex.Role.Core.Domain.Roles;
using dalrimex.Role.Core.Domain.Roles.Specifications;
using dalrimex.Core.Extensions.Persistence;
using dalrimex.Role.Core.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace dalrimex.Role.Core.Persistence;

public abstract class RoleConfiguration<TRole> : IEntityTypeConfiguration<TRole>
    where TRole : class, IRole
{
    public virtual void Configure(EntityTypeBuilder<TRole> builder)
    {
        builder.ToTable(Table.Name, schema: Table.Schema);

        ConfigureEntity(builder);
    }

    protected void ConfigureEntity(EntityTypeBuilder<TRole> builder)
    {
        builder.HasKey(t => t.Id);

        // Within one operation, a role name can be used once per scope, so the same name under two
        // different scopes is allowed.
        builder.HasIndex(t => new { t.OperationId, t.Scope, t.Name })
            .IsUnique();

        // Ids missing on insert are generated by the Postgres uuid-ossp function uuid_generate_v4,
        // which needs that extension installed.
        builder.Property(t => t.Id)
            .HasColumnName(Columns.Id)
            .HasDefaultValueSql("uuid_generate_v4()")
            .IsRequired();

        builder.Property(t => t.OperationId)
            .HasColumnName(Columns.OperationId)
            .IsRequired();

        // ParentId is optional, so a role with no parent is stored with a null ParentId.
        builder.Property(t => t.ParentId)
            .HasColumnName(Columns.ParentId);

        // If MapRoleEnums is applied to the context options, Scope and Type are stored in the
        // Postgres enum types registered there.
        builder.Property(t => t.Scope)
            .HasColumnName(Columns.Scope)
            .IsRequired();

        builder.Property(t => t.Name)
            .HasColumnName(Columns.Name);

        builder.Property(t => t.Color)
            .HasColumnName(Columns.Color);

        builder.Property(t => t.Icon)
            .HasColumnName(Columns.Icon);

        builder.Property(t => t.Type)
            .HasColumnName(Columns.Type)
            .IsRequired();

        builder.Property(t => t.SearchFilterId)
            .HasColumnName(Columns.SearchFilterId);

        builder.Property(t => t.ExternalReference)
            .HasColumnName(Columns.ExternalReference);

        builder.AddAuditableProperties();
    }

    /// <summary>
    /// Table and Columns hold the names used by ToTable and HasColumnName, so a change here renames
    /// the mapped table or columns.
    /// </summary>
    internal struct Table
    {
        public const string Schema = Constants.Postgres.Schema;
        public const string Name = "Role";
    }

    internal struct Columns
    {
        public const string Id = "Id";
        public const string OperationId = "OperationId";
        public const string ParentId = "ParentId";
        public const string Scope = "Scope";
        public const string Name = "Name";
        public const string Color = "Color";
        public const string Icon = "Icon";
        public const string Type = "Type";
        public const string SearchFilterId = "SearchFilterId";
        public const string ExternalReference = "ExternalReference";
    }
}
