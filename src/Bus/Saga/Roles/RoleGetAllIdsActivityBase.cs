/*
 * Reconciles stored roles with the role records in a get-all ids response. It deletes every stored
 * role whose id is not in the message, saves, and then continues the pipeline.
 */
using dalrimex.Bus.Saga;
using dalrimex.Bus.Saga.Persistence.Base;
using dalrimex.Role.Core.Domain.Roles;
using MassTransit;
using Microsoft.EntityFrameworkCore;

namespace dalrimex.Role.Core.Bus.Saga.Roles;

public class RoleGetAllIdsActivityBase<TRole>
    : ActivityBase<SagaState, RoleGetAll.IdsResponse>
    where TRole : class, IRole
{
    #region Constructor

    private readonly DbContext _dbContext;

    public RoleGetAllIdsActivityBase(DbContext dbContext)
    {
        _dbContext = dbContext;
    }

    #endregion
    
    #region Execute

    public override async Task Execute(BehaviorContext<SagaState, RoleGetAll.IdsResponse> context, IBehavior<SagaState, RoleGetAll.IdsResponse> next)
    {
        var dbIds = await _dbContext.Set<TRole>()
            .AsNoTracking()
            .Select(x => x.Id)
            .ToListAsync(context.CancellationToken);

        // The message carries role objects rather than bare ids, so their ids are projected into a
        // list before the comparison.
        var messageIds = context.Message.Data.Select(x => x.Id).ToList();

        var toDelete = _dbContext.Set<TRole>()
            .Where(x => dbIds.Except(messageIds).Contains(x.Id));

        _dbContext.RemoveRange(toDelete);

        // Deletions are saved before base.Execute, so later steps see the pruned set.
        await _dbContext.SaveChangesAsync(context.CancellationToken);

        await base.Execute(context, next);
    }

    #endregion
}
