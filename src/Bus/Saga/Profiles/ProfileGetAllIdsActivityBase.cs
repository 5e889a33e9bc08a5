/*
 * Reconciles stored profiles with a list of ids received in a response. Every stored profile whose
 * id is absent from the message is deleted, the change is saved, and the pipeline then continues.
 */
using dalrimex.Bus.Saga;
using dalrimex.Bus.Saga.Persistence.Base;
using dalrimex.Role.Core.Domain.Profiles;
using MassTransit;
using Microsoft.EntityFrameworkCore;

namespace dalrimex.Role.Core.Bus.Saga.Profiles;

public class ProfileGetAllIdsActivityBase<TProfile>
    : ActivityBase<SagaState, ProfileGetAll.IdsResponse>
    where TProfile : class, IProfile
{
    #region Constructor

    private readonly DbContext _dbContext;

    public ProfileGetAllIdsActivityBase(DbContext dbContext)
    {
        _dbContext = dbContext;
    }

    #endregion
    
    #region Execute

    public override async Task Execute(BehaviorContext<SagaState, ProfileGetAll.IdsResponse> context, IBehavior<SagaState, ProfileGetAll.IdsResponse> next)
    {
        var dbIds = await _dbContext.Set<TProfile>()
            .AsNoTracking()
            .Select(x => x.Id)
            .ToListAsync(context.CancellationToken);

        // Ids in the database but not in the message are removed. For example, stored {1,2,3}
        // against message {2,3,4} deletes 1, and 4 is ignored. An empty message deletes every
        // profile.
        var toDelete = _dbContext.Set<TProfile>()
            .Where(x => dbIds.Except(context.Message.Data).Contains(x.Id));
        _dbContext.RemoveRange(toDelete);

        await _dbContext.SaveChangesAsync(context.CancellationToken);

        await base.Execute(context, next);
    }

    #endregion
}
