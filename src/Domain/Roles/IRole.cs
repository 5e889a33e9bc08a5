namespace dalrimex.Role.Core.Domain.Roles;

/// <summary>
/// A role as the replicated messages and the local table hold it.
/// </summary>
public interface IRole
{
    Guid Id { get; set; }
    Guid OperationId { get; set; }
    Guid? ParentId { get; set; }
    RoleScope Scope { get; set; }
    string Name { get; set; }
    RoleType Type { get; set; }
    string? Color { get; set; }
    string? Icon { get; set; }
    Guid? SearchFilterId { get; set; }
    string? ExternalReference { get; set; }
}
