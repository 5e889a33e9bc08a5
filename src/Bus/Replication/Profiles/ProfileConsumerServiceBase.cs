/*
 * Keeps a local table of TProfile entities in step with incoming profile messages, using an Entity
 * Framework DbContext for storage and AutoMapper to copy message fields onto entities. Each method
 * looks up existing rows by Id, stages adds, updates or removals in the context, then commits them
 * with one SaveChangesAsync call. The methods are virtual, so a derived service can replace any of
 * them.
 */
using Ardalis.Specification.EntityFrameworkCore;
using AutoMapper;
using dalrimex.Bus.Contracts;
using dalrimex.Role.Core.Domain.Profiles;
using dalrimex.Role.Core.Domain.Profiles.Specifications;
using Microsoft.EntityFrameworkCore;

namespace dalrimex.Role.Core.Bus.Replication.Profiles;

/// <summary>
/// Base consumer service responsible for creating and updating profiles.
/// </summary>
public class ProfileConsumerServiceBase<TProfile> : IProfileConsumerService
    where TProfile : class, IProfile
{
    /// <summary>
    /// Every method shares this context, and updates persist only because the mapper writes onto
    /// entities the context is already tracking.
    /// </summary>
    protected readonly DbContext DbContext;
    protected readonly IMapper Mapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProfileConsumerServiceBase{TProfile}"/> class.
    /// </summary>
    public ProfileConsumerServiceBase(DbContext dbContext, IMapper mapper)
    {
        DbContext = dbContext;
        Mapper = mapper;
    }

    /// <summary>
    /// Adds or updates profile including changes to the database.
    /// </summary>
    public virtual async Task<IProfile> AddOrUpdateAsync<TMessage>(TMessage message, CancellationToken cancellationToken)
        where TMessage : IProfile
    {
        var entity = await DbContext.Set<TProfile>().WithSpecification(new ProfileByIdSpec(message.Id))
            .FirstOrDefaultAsync(cancellationToken);

        if (entity is null)
        {
            // A new entity is built only when no stored row has message.Id; otherwise the message
            // is mapped onto the tracked row so its changed fields are saved.
            entity = Mapper.Map<TProfile>(message);
            await DbContext.AddAsync(entity, cancellationToken);
        }
        else
        {
            Mapper.Map(message, entity);
        }

        await DbContext.SaveChangesAsync(cancellationToken);

        return entity;
    }

    /// <summary>
    /// Adds or updates multiple profiles including changes to the database.
    /// </summary>
    public virtual async Task<(IEnumerable<IProfile>, IEnumerable<IProfile>)> AddOrUpdateRangeAsync<
        TMessage, TData>(TMessage message, CancellationToken cancellationToken)
        where TMessage : IDataMessage<TData>
        where TData : IProfile
    {
        // Loads every stored row whose Id appears in the message data in a single query.
        var dbEntities = await DbContext.Set<TProfile>().Where(x => message.Data.Select(x => x.Id).Contains(x.Id))
            .ToListAsync(cancellationToken);

        // This is a deferred query, run again by the Map call and by Except. For example, data Ids
        // A, B, C with only B stored gives A and C as new and B as an update.
        var newEntities = message.Data.Where(x => !dbEntities.Exists(y => x.Id == y.Id));

        var added = Mapper.Map<IEnumerable<TProfile>>(newEntities);
        var updated = new List<TProfile>();

        foreach (var entityToUpdate in message.Data.Except(newEntities))
        {
            // First always finds a row here, because any item not in newEntities has a matching
            // entry in dbEntities.
            var entity = dbEntities.First(s => s.Id == entityToUpdate.Id);
            Mapper.Map(entityToUpdate, entity);
            updated.Add(entity);
        }

        await DbContext.AddRangeAsync(added, cancellationToken);
        await DbContext.SaveChangesAsync(cancellationToken);

        return (added, updated);
    }

    /// <summary>
    /// Removes a profile including changes to the database.
    /// </summary>
    public virtual async Task<bool> RemoveAsync(Guid id, CancellationToken cancellationToken)
    {
        var entityToRemove = await DbContext.Set<TProfile>().WithSpecification(new ProfileByIdSpec(id))
            .FirstOrDefaultAsync(cancellationToken);

        if (entityToRemove is not null)
        {
            DbContext.Remove(entityToRemove);

            await DbContext.SaveChangesAsync(cancellationToken);
        }

        // Returns true even when no row matched, so a missing profile is treated as already
        // removed.
        return true;
    }

    /// <summary>
    /// Removes multiple profiles including changes to the database.
    /// </summary>
    public virtual async Task<bool> RemoveRangeAsync(IEnumerable<Guid> ids,
        CancellationToken cancellationToken)
    {
        var entitiesToRemove = await DbContext.Set<TProfile>().WithSpecification(new ProfileByIdSpec(ids))
            .ToListAsync(cancellationToken);

        // With an empty result nothing is removed, and the save that follows writes no rows.
        DbContext.RemoveRange(entitiesToRemove);

        await DbContext.SaveChangesAsync(cancellationToken);

        return true;
    }
}
