/*
 * Applies replicated profile messages to an Entity Framework store for any profile type and
 * context. Each method queries the profile set by id, uses AutoMapper either to copy message
 * fields onto the loaded entity or to build a new one, and then calls SaveChanges once. All
 * methods share the injected context and mapper, so the changes they track are flushed together by
 * that single save. Removal methods delete only the rows that are found.
 */
using Ardalis.Specification.EntityFrameworkCore;
using AutoMapper;
using dalrimex.Bus.Contracts;
using dalrimex.Role.Core.Domain.Profiles;
using dalrimex.Role.Core.Domain.Profiles.Specifications;
using Microsoft.EntityFrameworkCore;

namespace dalrimex.Role.Core.Bus.Replication.Profiles;

public class ProfileConsumerServiceBase<TProfile, TDbContext> :
    IProfileConsumerService

    where TProfile : class, IProfile
    where TDbContext : DbContext
{

    protected readonly TDbContext DbContext;
    protected readonly IMapper Mapper;

    public ProfileConsumerServiceBase(TDbContext dbContext, IMapper mapper)
    {
        DbContext = dbContext;
        Mapper = mapper;
    }

    public virtual async Task<IProfile> AddOrUpdateAsync<TMessage>(TMessage message, CancellationToken cancellationToken)
        where TMessage : IProfile
    {
        var entityToUpdate =
            await
                DbContext.Set<TProfile>()
                    .WithSpecification(new ProfileByIdSpec(message.Id))
                    .FirstOrDefaultAsync(cancellationToken);

        // A found entity is already tracked, so mapping the message onto it lets the change
        // tracker detect the changed columns without any explicit Update call.
        if (entityToUpdate != null)
        {
            Mapper.Map(message, entityToUpdate);
        }
        else
        {
            entityToUpdate = Mapper.Map<TProfile>(message);
             
            // AddAsync only marks the new entity as Added; nothing is written until the save
            // below.
            await DbContext.AddAsync(entityToUpdate, cancellationToken); 
        }

        await DbContext.SaveChangesAsync(cancellationToken);

        // Returns the tracked entity in both branches, so the caller sees the stored state after
        // mapping.
        return entityToUpdate;
    }



    public virtual async Task<(IEnumerable<IProfile>, IEnumerable<IProfile>)> AddOrUpdateRangeAsync<TMessage, TData>(TMessage message,
        CancellationToken cancellationToken)
        where TMessage : IDataMessage<TData>
        where TData : IProfile
    {
        // Loads, in one query, every stored profile whose Id appears in the message, so the
        // add-or-update split below is done in memory.
        var dbEntities = 
            await 
                DbContext.Set<TProfile>()
                    .Where(x => message.Data.Select(y => y.Id).Contains(x.Id))
                    .ToListAsync(cancellationToken);
        
        // For example, with message ids A, B and C where only B is stored, A and C are mapped to
        // new entities here, and B goes to the update loop.
        var entitiesToAdd =
             Mapper.Map<IEnumerable<TProfile>>(
                message.Data
                    .Where(x =>
                        !dbEntities.Any(y => x.Id == y.Id)) // workaround. We trust a producer, the set
                                                        //should not contain duplicates
                );


        var entitiesToUpdate = new List<TProfile>();

        foreach (var entityToUpdate in message.Data.Except(
                         message.Data.Where(x =>
                             !dbEntities.Any(y => x.Id == y.Id)))) // workaround. We trust a producer, the set
                                                                    //should not contain duplicates
        {
            // First cannot miss here, because the loop only visits items whose Id matched a loaded
            // entity.
            var existingEntity = dbEntities.First(s => s.Id == entityToUpdate.Id); 

            Mapper.Map(entityToUpdate, existingEntity);

            entitiesToUpdate.Add(existingEntity);
        }
        
        // Inserts and the in-place updates are persisted by the same SaveChanges call.
        await DbContext.AddRangeAsync(entitiesToAdd, cancellationToken);
        await DbContext.SaveChangesAsync(cancellationToken);

        return (entitiesToAdd, entitiesToUpdate);
    }



    public virtual async Task<bool> RemoveAsync(Guid id, CancellationToken cancellationToken)
    {
        var entityToRemove =
            await
                DbContext.Set<TProfile>()
                    .WithSpecification(new ProfileByIdSpec(id))
                    .FirstOrDefaultAsync(cancellationToken);

        if (entityToRemove != null)
        {
            DbContext.Remove(entityToRemove);
            await DbContext.SaveChangesAsync(cancellationToken);
        }

        // Returns true whether or not a row existed, so a missing profile counts as already
        // removed.
        return true;
    }



    public virtual async Task<bool> RemoveRangeAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken)
    {
        // Ids with no stored row are simply not loaded; an empty result makes the save below write
        // nothing.
        var entities = await DbContext.Set<TProfile>().WithSpecification(new ProfileByIdSpec(ids)).ToListAsync(cancellationToken);
        DbContext.RemoveRange(entities);
        
        await DbContext.SaveChangesAsync(cancellationToken);

        return true;
    }
}
