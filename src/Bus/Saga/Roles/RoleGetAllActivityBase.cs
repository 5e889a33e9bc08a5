/*
 * Upserts the role data carried by a RoleGetAll response through the consumer service, then runs
 * the base activity with the same context, and returns the inserted and updated roles as separate
 * collections.
 */
using dalrimex.Role.Core.Domain.Roles;
using dalrimex.Role.Core.Bus.Replication.Roles;
using dalrimex.Bus.Saga;
using dalrimex.Bus.Saga.Persistence.Base;
using MassTransit;

namespace dalrimex.Role.Core.Bus.Saga.Roles;

public class RoleGetAllActivityBase(IRoleConsumerService consumerService) :
    ActivityBase<SagaState, RoleGetAll.Response>
{
    private readonly IRoleConsumerService _consumerService = consumerService;

    public override async Task<(IEnumerable<IRole> entitiesInserted, IEnumerable<IRole> entitiesUpdated)> Execute(
        BehaviorContext<SagaState, RoleGetAll.Response> context,
        IBehavior<SagaState, RoleGetAll.Response> next)
    {
        var (entitiesInserted, entitiesUpdated) = await _consumerService
            .AddOrUpdateRangeAsync<RoleGetAll.Response, RoleGetAll.Data>(context.Message, context.CancellationToken);

        // Runs only after the upsert has finished, so an upsert exception stops the base activity
        // from running.
        await base.Execute(context, next);

        return (entitiesInserted, entitiesUpdated);
    }
}
