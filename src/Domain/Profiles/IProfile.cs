namespace dalrimex.Role.Core.Domain.Profiles;

/// <summary>
/// A profile as the replicated messages and the local table hold it.
/// </summary>
public interface IProfile
{
    Guid Id { get; set; }
    Guid EventId { get; set; }
    string Name { get; set; }
}
