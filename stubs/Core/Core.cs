// Stand-in for the maker's core package, which no registry serves: only the members that
// Role.Core calls.
using System.Text;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using dalrimex.Core.Interfaces.Entity;

namespace dalrimex.Core.Interfaces.Entity
{
    public interface IExternalReference
    {
        string? ExternalReference { get; set; }
    }

    public interface IAuditable
    {
        string CreatedBy { get; set; }
        DateTime CreatedAt { get; set; }
        string? LastModifiedBy { get; set; }
        DateTime LastModifiedAt { get; set; }
    }
}

namespace dalrimex.Core.Extensions.Persistence
{
    public static class PersistenceExtensions
    {
        /// <summary>
        /// "RoleScope" becomes "role_scope": an underscore goes before an upper-case letter only
        /// where a lower-case letter or a digit stands before it, so "role.RoleScope" becomes
        /// "role.role_scope".
        /// </summary>
        public static string ToSnakeCase(this string text)
        {
            var result = new StringBuilder(text.Length + 8);
            for (var i = 0; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]) && i > 0 && (char.IsLower(text[i - 1]) || char.IsDigit(text[i - 1])))
                    result.Append('_');
                result.Append(char.ToLowerInvariant(text[i]));
            }
            return result.ToString();
        }

        /// <summary>Maps the four audit columns of an <see cref="IAuditable"/> entity.</summary>
        public static void AddAuditableProperties<T>(this EntityTypeBuilder<T> builder) where T : class
        {
            builder.Property<string>(nameof(IAuditable.CreatedBy)).IsRequired();
            builder.Property<DateTime>(nameof(IAuditable.CreatedAt)).IsRequired();
            builder.Property<string?>(nameof(IAuditable.LastModifiedBy));
            builder.Property<DateTime>(nameof(IAuditable.LastModifiedAt)).IsRequired();
        }
    }
}
