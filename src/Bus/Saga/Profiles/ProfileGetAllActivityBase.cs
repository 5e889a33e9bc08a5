/*
 * Stores the profiles carried by a get-all response, inserting new ones and updating existing ones
 * through the consumer service. It then passes control on to the rest of the saga pipeline and
 * returns both sets.
 */
using dalrimex.Bus.Saga;
using dalrimex.Bus.Saga.Persistence.Base;
using dalrimex.Role.Core.Bus.Replication.Profiles;
using dalrimex.Role.Core.Domain.Profiles;
using MassTransit;

namespace dalrimex.Role.Core.Bus.Saga.Profiles;

public class ProfileGetAllActivityBase
    : ActivityBase<SagaState, ProfileGetAll.Response>
{
    #region Constructor

    private readonly IProfileConsumerService _consumerService;

    public ProfileGetAllActivityBase(IProfileConsumerService consumerService)
    {
        _consumerService = consumerService;
    }

    #endregion
    
    #region Execute

    public override async Task<(IEnumerable<IProfile> entitiesInserted, IEnumerable<IProfile> entitiesUpdated)> Execute(BehaviorContext<SagaState, ProfileGetAll.Response> context, IBehavior<SagaState, ProfileGetAll.Response> next)
    {
        // Persisting first means the rest of the pipeline only runs once the profiles are saved;
        // if this call throws, base.Execute is never reached.
        var (entitiesInserted, entitiesUpdated) = await _consumerService.AddOrUpdateRangeAsync<ProfileGetAll.Response, ProfileGetAll.Data>(context.Message, context.CancellationToken);

        await base.Execute(context, next);
        return (entitiesInserted, entitiesUpdated);
    }

    #endregion
}
