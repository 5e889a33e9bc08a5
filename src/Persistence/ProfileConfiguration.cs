/*
 * EF Core mapping for a profile entity. Configure sets the Profile table in the configured schema,
 * then calls ConfigureEntity. ConfigureEntity sets the key, a unique index on EventId and Name,
 * the column names, a database default for Id, and the audit properties. A derived class can
 * override Configure to use another table and still call ConfigureEntity.
 */
using dalrimex.Role.Core.Domain.Profiles;
using dalrimex.Role.Core.Domain.Profiles.Specifications;
using dalrimex.Core.Extensions.Persistence;
using dalrimex.Role.Core.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace dalrimex.Role.Core.Persistence;

public abstract class ProfileConfiguration<TProfile> : IEntityTypeConfiguration<TProfile>
    where TProfile : class, IProfile
{
    public virtual void Configure(EntityTypeBuilder<TProfile> builder)
    {
        builder.ToTable(Table.Name, schema: Table.Schema);

        ConfigureEntity(builder);
    }

    protected void ConfigureEntity(EntityTypeBuilder<TProfile> builder)
    {
        builder.HasKey(t => t.Id);

        // Two profiles can share a Name only if their EventIds differ, and the database rejects a
        // repeated pair.
        builder.HasIndex(t => new { t.EventId, t.Name })
            .IsUnique();

        builder.Property(t => t.Id)
            .HasColumnName(Columns.Id)
            .HasDefaultValueSql("uuid_generate_v4()")
            .IsRequired();

        builder.Property(t => t.EventId)
            .HasColumnName(Columns.EventId)
            .IsRequired();

        builder.Property(t => t.Name)
            .HasColumnName(Columns.Name);

        builder.AddAuditableProperties();
    }

    internal struct Table
    {
        public const string Schema = Constants.Postgres.Schema;
        public const string Name = "Profile";
    }

    internal struct Columns
    {
        public const string Id = "Id";
        public const string EventId = "EventId";
        public const string Name = "Name";
    }
}
