using dalrimex.Bus.Contracts;
using dalrimex.Core.Interfaces.Entity;
using dalrimex.Role.Core.Domain.Profiles;

namespace dalrimex.Role.Core.Bus.Replication.Profiles;

/// <summary>
/// Nested type names form the message keys, for example "ProfileEvent.Created".
/// </summary>
public static class ProfileEvent
{
    #region Events

    /// <summary>
    /// System.Text.Json treats required members as mandatory, so JSON lacking any of these
    /// properties fails to deserialize.
    /// </summary>
    public sealed record Created : IProfile, IAuditable
    {
        public required Guid Id { get; set; }
        public required Guid EventId { get; set; }
        public required string Name { get; set; } = string.Empty;
        public required string CreatedBy { get; set; } = string.Empty;
        public required DateTime CreatedAt { get; set; }
        /// <summary>
        /// Because the property is required, the empty default is always overwritten and null can
        /// still arrive.
        /// </summary>
        public required string? LastModifiedBy { get; set; } = string.Empty;
        public required DateTime LastModifiedAt { get; set; }
    }

    public sealed record Updated : IProfile, IAuditable
    {
        public required Guid Id { get; set; }
        public required Guid EventId { get; set; }
        public required string Name { get; set; } = string.Empty;
        public required string CreatedBy { get; set; } = string.Empty;
        public required DateTime CreatedAt { get; set; }
        public required string? LastModifiedBy { get; set; } = string.Empty;
        public required DateTime LastModifiedAt { get; set; }
    }

    public sealed record Deleted
    {
        public required Guid Id { get; set; }
    }

    /// <summary>
    /// Data starts as an empty list, so a body without "data" is an empty batch.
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
