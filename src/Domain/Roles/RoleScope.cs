/*
 * Two values, Contact and Participant, and IRoleDeleted carries one alongside the Id.
 */
namespace dalrimex.Role.Core.Domain.Roles;

public enum RoleScope
{
    Contact,
    Participant
}
