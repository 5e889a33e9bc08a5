using dalrimex.Bus.Saga;
using dalrimex.Core.Interfaces.Entity;
using dalrimex.Role.Core.Domain.Profiles;

namespace dalrimex.Role.Core.Bus.Saga.Profiles;

/// <summary>
/// Profile get all command.
/// </summary>
public static class ProfileGetAll
{
    /// <summary>
    /// Id command.
    /// </summary>
    public sealed record IdsCommand;

    /// <summary>
    /// Profile id response.
    /// </summary>
    public sealed record IdsResponse : EntityResponseGetAllBase<Guid>;

    /// <summary>
    /// Profile get all command.
    /// </summary>
    public sealed record Command;

    /// <summary>
    /// Profile get all response.
    /// </summary>
    public sealed record Response : EntityResponseGetAllBase<Data>;

    /// <summary>
    /// Profile data.
    /// </summary>
    public sealed record Data : IProfile, IAuditable
    {
        public Guid Id { get; set; }
        public Guid EventId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string CreatedBy { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public string? LastModifiedBy { get; set; }
        public DateTime LastModifiedAt { get; set; }
    }
}
