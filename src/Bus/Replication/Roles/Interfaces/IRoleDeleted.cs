/*
 * Identifies a deleted role by its Id together with its RoleScope.
 */
using dalrimex.Role.Core.Domain.Roles;

namespace dalrimex.Role.Core.Bus.Replication.Roles.Interfaces;

public interface IRoleDeleted
{
    Guid Id { get; set; }
    RoleScope Scope { get; set; }
}
