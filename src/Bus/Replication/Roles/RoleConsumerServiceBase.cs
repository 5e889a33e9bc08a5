/*
 * Applies replicated role messages to the local EF Core store for one role entity type: it upserts
 * roles by id, singly or in batches, and deletes them by id. Each method looks up the affected ids
 * in the set, maps message data onto the tracked rows or creates new rows through AutoMapper, and
 * commits with one SaveChanges call. The context and mapper are shared by every method, and
 * derived classes can override each method.
 */
using AutoMapper;
using dalrimex.Bus.Contracts;
using dalrimex.Role.Core.Bus.Replication.Roles.Interfaces;
using dalrimex.Role.Core.Domain.Roles;
using dalrimex.Role.Core.Domain.Roles.Specifications;
using Microsoft.EntityFrameworkCore;
using Ardalis.Specification.EntityFrameworkCore;

namespace dalrimex.Role.Core.Bus.Replication.Roles;

public class RoleConsumerServiceBase<TRole> :
	IRoleConsumerService where TRole : class, IRole
{
	protected readonly DbContext DbContext;
	protected readonly IMapper Mapper;

	public RoleConsumerServiceBase(DbContext dbContext, IMapper mapper)
	{
		DbContext = dbContext;
		Mapper = mapper;
	}

	public virtual async Task<IRole> AddOrUpdateAsync<TMessage>(TMessage message, CancellationToken cancellationToken) where TMessage : IRole
	{
		// A match is tracked by the context, so mapping onto it below is enough for
		// SaveChanges to update it.
		var entity = await DbContext.Set<TRole>()
			.WithSpecification(new RoleByIdSpec(message.Id))
			.FirstOrDefaultAsync(cancellationToken);

		if (entity == null)
		{
			// With no stored row for this id, a new entity is built from the message and added, so
			// the same message works for both insert and update.
			entity = Mapper.Map<TRole>(message);

			await DbContext.AddAsync(entity, cancellationToken);
		}
		else
		{
			Mapper.Map(message, entity);
		}

		await DbContext.SaveChangesAsync(cancellationToken);

		return entity;
	}

	public virtual async Task<(IEnumerable<IRole>, IEnumerable<IRole>)>
		AddOrUpdateRangeAsync<TMessage, TData>(TMessage message, CancellationToken cancellationToken)
		where TMessage : IDataMessage<TData>
		where TData : IRole
	{
		// Loads every stored row whose id appears in the batch in one query, instead of one query
		// per item.
		var dbEntities = await DbContext.Set<TRole>()
			.Where(x => message.Data.Select(x => x.Id).Contains(x.Id))
			.ToListAsync(cancellationToken);

		// Example: batch ids 1, 2, 3 with only 2 stored gives new items 1 and 3, while 2 is
		// updated in the loop.
		var newEntities = message.Data.Where(x => dbEntities.Exists(y => x.Id == y.Id) == false);

		var entitiesToAdd = Mapper.Map<IEnumerable<TRole>>(newEntities);

		var entitiesToUpdate = new List<TRole>();

		foreach (var entityToUpdate in message.Data.Except(newEntities))
		{
			// First cannot fail here, because only items with a stored match reach this loop.
			var entityFromDb = dbEntities.First(s => s.Id == entityToUpdate.Id);

			Mapper.Map(entityToUpdate, entityFromDb);

			entitiesToUpdate.Add(entityFromDb);
		}

		await DbContext.AddRangeAsync(entitiesToAdd, cancellationToken);
		await DbContext.SaveChangesAsync(cancellationToken);

		// The tuple holds the added entities first and the updated ones second.
		return (entitiesToAdd, entitiesToUpdate);
	}

	public virtual async Task<bool> RemoveAsync(IRoleDeleted roleDeleted, CancellationToken cancellationToken)
	{
		var entityToDelete = await DbContext.Set<TRole>()
			.WithSpecification(new RoleByIdSpec(roleDeleted.Id))
			.FirstOrDefaultAsync(cancellationToken);

		// An unknown id is a no-op, and the method still returns true.
		if (entityToDelete is not null)
		{
			DbContext.Remove(entityToDelete);

			await DbContext.SaveChangesAsync(cancellationToken);
		}

		return true;
	}

	public virtual async Task<bool> RemoveRangeAsync(IEnumerable<IRoleDeleted> rolesDeleted, CancellationToken cancellationToken)
	{
		var entitiesToDelete = await DbContext.Set<TRole>()
			.WithSpecification(new RoleByIdSpec(rolesDeleted.Select(x => x.Id)))
			.ToListAsync(cancellationToken);

		// If no ids match, nothing is removed, but SaveChanges still runs.
		DbContext.RemoveRange(entitiesToDelete);

		await DbContext.SaveChangesAsync(cancellationToken);

		return true;
	}
}
