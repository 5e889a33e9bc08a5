/*
 * Defines the replication messages for role changes as nested records under one static container:
 * full-state Created and Updated messages, an identity-only Deleted message, and bulk wrappers
 * that carry lists of each. Created and Updated declare the same properties, so a consumer can map
 * either onto the same role state.
 */
using dalrimex.Bus.Contracts;
using dalrimex.Core.Interfaces.Entity;
using dalrimex.Role.Core.Domain.Roles;

namespace dalrimex.Role.Core.Bus.Replication.Roles;

public static class RoleEvent
{
    #region Events

    /// <summary>
    /// Every property is required, so an object initializer must set each one, and the string.Empty
    /// initializers are then overwritten.
    /// </summary>
    public sealed record Created : IRole, IExternalReference, IAuditable
    {
        public required Guid Id { get; set; }
        public required Guid OperationId { get; set; }
        public required Guid? ParentId { get; set; }
        public required RoleScope Scope { get; set; }
        public required string Name { get; set; } = string.Empty;
        public required RoleType Type { get; set; }
        public required string? Color { get; set; }
        public required string? Icon { get; set; }
        public required Guid? SearchFilterId { get; set; }
        public required string? ExternalReference { get; set; }
        public required string CreatedBy { get; set; } = string.Empty;
        public required DateTime CreatedAt { get; set; }
        /// <summary>
        /// Nullable, so null is accepted here even though the initializer gives an empty string.
        /// </summary>
        public required string? LastModifiedBy { get; set; } = string.Empty;
        public required DateTime LastModifiedAt { get; set; }
    }

    public sealed record Updated : IRole, IExternalReference, IAuditable
    {
        public required Guid Id { get; set; }
        public required Guid OperationId { get; set; }
        public required Guid? ParentId { get; set; }
        public required RoleScope Scope { get; set; }
        public required string Name { get; set; } = string.Empty;
        public required RoleType Type { get; set; }
        public required string? Color { get; set; }
        public required string? Icon { get; set; }
        public required Guid? SearchFilterId { get; set; }
        public required string? ExternalReference { get; set; }
        public required string CreatedBy { get; set; } = string.Empty;
        public required DateTime CreatedAt { get; set; }
        public required string? LastModifiedBy { get; set; } = string.Empty;
        public required DateTime LastModifiedAt { get; set; }
    }

    /// <summary>
    /// Carries only Id, OperationId and Scope, which is enough to identify the removed role without
    /// its other fields.
    /// </summary>
    public sealed record Deleted : Interfaces.IRoleDeleted
    {
        public required Guid Id { get; set; }
        public required Guid OperationId { get; set; }
        public required RoleScope Scope { get; set; }
    }

    /// <summary>
    /// Data starts as an empty list. Record equality compares this list by reference, so two
    /// batches with equal items are equal only if they share one list.
    /// </summary>
    public sealed record BulkCreated : IDataMessage<Created>
    {
        public IList<Created> Data { get; set; } = new List<Created>();
    }

    public sealed record BulkUpdated : IDataMessage<Updated>
    {
        public IList<Updated> Data { get; set; } = new List<Updated>();
    }

    public sealed record BulkDeleted : IDataMessage<Deleted>
    {
        public IList<Deleted> Data { get; set; } = new List<Deleted>();
    }


    #endregion
}
