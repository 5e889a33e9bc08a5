/*
 * Contract for role replication. Single upserts take the event message itself as the role, and
 * bulk calls take an IDataMessage of roles. Removals take IRoleDeleted records that carry both Id
 * and Scope.
 */
using dalrimex.Bus.Contracts;
using dalrimex.Role.Core.Bus.Replication.Roles.Interfaces;
using dalrimex.Role.Core.Domain.Roles;

namespace dalrimex.Role.Core.Bus.Replication.Roles;

public interface IRoleConsumerService
{ 
    Task<IRole> AddOrUpdateAsync<TMessage>(TMessage message, CancellationToken cancellationToken) where TMessage : IRole;
    Task<(IEnumerable<IRole>, IEnumerable<IRole>)> AddOrUpdateRangeAsync<TMessage, TData>(TMessage message, CancellationToken cancellationToken)
        where TMessage : IDataMessage<TData> where TData : IRole;
    Task<bool> RemoveAsync(IRoleDeleted roleDeleted, CancellationToken cancellationToken);
    Task<bool> RemoveRangeAsync(IEnumerable<IRoleDeleted> rolesDeleted, CancellationToken cancellationToken);
}
