/*
 * Receives role events from a MassTransit bus and forwards each one to IRoleConsumerService. Six
 * nested consumers cover single and bulk create, update and delete. Each passes its SagaBusContext
 * to MessageConsumerBase and stores the service. Each Consume override hands the base Consume
 * overload a lambda that calls the service with the message and the delivery's cancellation token,
 * and leaves running that lambda to the base class.
 */
using dalrimex.Bus.Replication;
using dalrimex.Bus.Saga.Services;
using dalrimex.Role.Core.Domain.Roles;

namespace dalrimex.Role.Core.Bus.Replication.Roles;

/// <summary>
/// Only groups the consumers; it holds no state, and each nested class is registered and built on
/// its own.
/// </summary>
public static class RoleEventConsumerBase
{
    public class Created : MessageConsumerBase<RoleEvent.Created, IRole>
    {
        private readonly IRoleConsumerService _consumerService;

        public Created
        (
            SagaBusContext sagaBusContext,
            IRoleConsumerService consumerService
        ) : base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<IRole> Consume(MassTransit.ConsumeContext<RoleEvent.Created> context)
        {
            // Created and Updated both call AddOrUpdateAsync, and only the generic argument tells
            // the service which event type it was given.
            return Consume(context, ctx => _consumerService.AddOrUpdateAsync<RoleEvent.Created>(ctx.Message, ctx.CancellationToken));
        }
    }

    public class Updated : MessageConsumerBase<RoleEvent.Updated, IRole>
    {
        private readonly IRoleConsumerService _consumerService;

        public Updated
        (
            SagaBusContext sagaBusContext,
            IRoleConsumerService consumerService
        ) : base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<IRole> Consume(MassTransit.ConsumeContext<RoleEvent.Updated> context)
        {
            return Consume(context, ctx => _consumerService.AddOrUpdateAsync<RoleEvent.Updated>(ctx.Message, ctx.CancellationToken));
        }
    }

    /// <summary>
    /// The result is the bool from RemoveAsync, not a role, because a delete yields no entity.
    /// </summary>
    public class Deleted : MessageConsumerBase<RoleEvent.Deleted, bool>
    {
        private readonly IRoleConsumerService _consumerService;

        public Deleted
        (
            SagaBusContext sagaBusContext,
            IRoleConsumerService consumerService
        ) : base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<bool> Consume(MassTransit.ConsumeContext<RoleEvent.Deleted> context)
        {
            // The whole Deleted message goes to RemoveAsync with no type argument, unlike the
            // add-or-update path.
            return Consume(context, ctx => _consumerService.RemoveAsync(ctx.Message, ctx.CancellationToken));
        }
    }

    /// <summary>
    /// The result is the pair of role sequences that AddOrUpdateRangeAsync returns, passed through
    /// unchanged.
    /// </summary>
    public class BulkCreated : MessageConsumerBase<RoleEvent.BulkCreated, (IEnumerable<IRole>,
        IEnumerable<IRole>)>
    {
        private readonly IRoleConsumerService _consumerService;

        public BulkCreated(
            SagaBusContext sagaBusContext,
            IRoleConsumerService consumerService) : base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<(IEnumerable<IRole>, IEnumerable<IRole>)> Consume(
            MassTransit.ConsumeContext<RoleEvent.BulkCreated> context)
        {
            return Consume(context,
                ctx => _consumerService.AddOrUpdateRangeAsync<RoleEvent.BulkCreated, RoleEvent.Created>(ctx.Message,
                    ctx.CancellationToken));
        }
    }

    public class BulkUpdated : MessageConsumerBase<RoleEvent.BulkUpdated, (IEnumerable<IRole>,
        IEnumerable<IRole>)>
    {
        private readonly IRoleConsumerService _consumerService;

        public BulkUpdated
        (
            SagaBusContext sagaBusContext,
            IRoleConsumerService consumerService
        ) : base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<(IEnumerable<IRole>, IEnumerable<IRole>)> Consume(
            MassTransit.ConsumeContext<RoleEvent.BulkUpdated> context)
        {
            return Consume(context,
                ctx => _consumerService.AddOrUpdateRangeAsync<RoleEvent.BulkUpdated, RoleEvent.Updated>(ctx.Message,
                    ctx.CancellationToken));
        }
    }

    public class BulkDeleted :
        MessageConsumerBase<RoleEvent.BulkDeleted, bool>
    {
        private readonly IRoleConsumerService _consumerService;

        public BulkDeleted(
            SagaBusContext sagaBusContext,
            IRoleConsumerService consumerService) : base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<bool> Consume(MassTransit.ConsumeContext<RoleEvent.BulkDeleted> context)
        {
            // Unlike the other consumers, only the message's Data goes to the service, not the
            // message itself.
            return Consume(context, ctx => _consumerService.RemoveRangeAsync(ctx.Message.Data, ctx.CancellationToken));
        }
    }
}
