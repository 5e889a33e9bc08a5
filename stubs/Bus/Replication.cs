// Stand-in for the maker's replication package, which no registry serves: only the members that
// Role.Core calls, handing on to MassTransit.
using dalrimex.Bus.Saga.Services;
using MassTransit;

namespace dalrimex.Bus.Replication;

/// <summary>
/// A MassTransit consumer whose handler returns a result; subclasses pass their handler to the
/// protected Consume.
/// </summary>
public abstract class MessageConsumerBase<TMessage, TResult> : IConsumer<TMessage>
    where TMessage : class
{
    protected MessageConsumerBase(SagaBusContext sagaBusContext)
    {
    }

    public abstract Task<TResult> Consume(ConsumeContext<TMessage> context);

    Task IConsumer<TMessage>.Consume(ConsumeContext<TMessage> context) => Consume(context);

    protected Task<TResult> Consume(ConsumeContext<TMessage> context,
        Func<ConsumeContext<TMessage>, Task<TResult>> handler) => handler(context);
}
