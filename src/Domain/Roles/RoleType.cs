/*
 * Four kinds whose numeric values run 0 to 3 in declared order.
 */
namespace dalrimex.Role.Core.Domain.Roles;

public enum RoleType
{
    External,
    Manual,
    Programme,
    Query
}
