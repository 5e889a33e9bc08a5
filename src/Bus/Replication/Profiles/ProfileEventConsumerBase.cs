/*
 * Replicates profile events that arrive over MassTransit by forwarding each one to
 * IProfileConsumerService. Six consumers are nested in a static holder, and each derives from
 * MessageConsumerBase with its event type and the result type of its service call. Each receives
 * the SagaBusContext and the service through its constructor and overrides Consume. Each override
 * passes the context and an async delegate to the inherited Consume, and the delegate calls the
 * service with the context's message and cancellation token. Single or bulk Created and Updated
 * events go to the add-or-update methods, while deletes send only profile ids to the remove
 * methods.
 */
using dalrimex.Bus.Contracts;
using dalrimex.Bus.Saga.Services;
using dalrimex.Bus.Replication;
using dalrimex.Role.Core.Domain.Profiles;
using MassTransit;

namespace dalrimex.Role.Core.Bus.Replication.Profiles;

    /// <summary>
    /// The static holder only groups the nested consumers and has no members of its own.
    /// </summary>
    public static class ProfileEventConsumerBase
    {
        public class Created : MessageConsumerBase<ProfileEvent.Created, IProfile>
    {
        private readonly IProfileConsumerService _consumerService;
        public Created(SagaBusContext sagaBusContext, IProfileConsumerService consumerService) :
            base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        /// <summary>
        /// Created and Updated both call AddOrUpdateAsync with the whole message, because the event
        /// type itself meets the IProfile constraint.
        /// </summary>
        public override Task<IProfile> Consume(ConsumeContext<ProfileEvent.Created> context) =>
            base.Consume(
                context,
                async ctx => await _consumerService.AddOrUpdateAsync(ctx.Message, ctx.CancellationToken));
    }
        public class Updated : MessageConsumerBase<ProfileEvent.Updated, IProfile>
    {
        private readonly IProfileConsumerService _consumerService;
        public Updated(SagaBusContext sagaBusContext, IProfileConsumerService consumerService) :
            base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<IProfile> Consume(ConsumeContext<ProfileEvent.Updated> context) =>
            base.Consume(
                context,
                async ctx => await _consumerService.AddOrUpdateAsync(ctx.Message, ctx.CancellationToken));
    }
        public class Deleted : MessageConsumerBase<ProfileEvent.Deleted, bool>
    {
        private readonly IProfileConsumerService _consumerService;
        public Deleted(SagaBusContext sagaBusContext, IProfileConsumerService consumerService) : base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        /// <summary>
        /// Only the message's Id reaches the service, and the bool from RemoveAsync becomes the
        /// consumer's result.
        /// </summary>
        public override Task<bool> Consume(ConsumeContext<ProfileEvent.Deleted> context) =>
            base.Consume(
                context,
                async ctx => await _consumerService.RemoveAsync(ctx.Message.Id, ctx.CancellationToken));
    }
    
        public class BulkCreated : MessageConsumerBase<ProfileEvent.BulkCreated,
        (IEnumerable<IProfile>, IEnumerable<IProfile>)>
    {
        private readonly IProfileConsumerService _consumerService;
        public BulkCreated(SagaBusContext sagaBusContext, IProfileConsumerService consumerService) :
            base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        /// <summary>
        /// The type arguments name the batch message and its item type, and the constraints require
        /// the batch to be an IDataMessage of Created items, each an IProfile.
        /// </summary>
        public override Task<(IEnumerable<IProfile>, IEnumerable<IProfile>)> Consume(
            ConsumeContext<ProfileEvent.BulkCreated> context)
            => base.Consume(
                context,
                async ctx => await _consumerService.AddOrUpdateRangeAsync<ProfileEvent.BulkCreated, ProfileEvent.Created>(
                    ctx.Message, ctx.CancellationToken));
    }

        public class BulkUpdated : MessageConsumerBase<ProfileEvent.BulkUpdated,
        (IEnumerable<IProfile>, IEnumerable<IProfile>)>
    {
        private readonly IProfileConsumerService _consumerService;
        public BulkUpdated(SagaBusContext sagaBusContext, IProfileConsumerService consumerService) : base(sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<(IEnumerable<IProfile>, IEnumerable<IProfile>)> Consume(
            ConsumeContext<ProfileEvent.BulkUpdated> context)
            => base.Consume(
                context,
                async ctx => await _consumerService.AddOrUpdateRangeAsync<ProfileEvent.BulkUpdated, ProfileEvent.Updated>(
                    ctx.Message, ctx.CancellationToken));
    }

        public class BulkDeleted : MessageConsumerBase<ProfileEvent.BulkDeleted, bool>
    {
        private readonly IProfileConsumerService _consumerService;

        public BulkDeleted(SagaBusContext sagaBusContext, IProfileConsumerService consumerService) : base(
            sagaBusContext)
        {
            _consumerService = consumerService;
        }

        public override Task<bool> Consume(ConsumeContext<ProfileEvent.BulkDeleted> context)
        {
            return base.Consume(
                context,
                async ctx => await _consumerService.RemoveRangeAsync(ctx.Message.Data.Select(x => x.Id),
                    ctx.CancellationToken));
            
        }
    }
    }

    /// <summary>
    /// Unlike the role contract, removals here need only Guid ids.
    /// </summary>
    public interface IProfileConsumerService
    {
        Task<IProfile> AddOrUpdateAsync<TMessage>(TMessage message, CancellationToken cancellationToken) where TMessage : IProfile;
        /// <summary>
        /// Returns two profile sequences, and what each holds is decided by the implementation.
        /// </summary>
        Task<(IEnumerable<IProfile>, IEnumerable<IProfile>)> AddOrUpdateRangeAsync<TMessage, TData>(TMessage message, CancellationToken cancellationToken)
            where TMessage : IDataMessage<TData> where TData : IProfile;
        Task<bool> RemoveAsync(Guid id, CancellationToken cancellationToken);
        Task<bool> RemoveRangeAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken);
    }
