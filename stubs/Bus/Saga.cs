// Stand-in for the maker's saga package, which no registry serves: only the members that
// Role.Core calls, handing on to MassTransit.
using dalrimex.Bus.Contracts;
using MassTransit;

namespace dalrimex.Bus.Saga;

/// <summary>
/// A saga step; subclasses do their work in Execute and then call this one, which runs the next
/// step.
/// </summary>
public abstract class ActivityBase<TState, TMessage> : IStateMachineActivity<TState, TMessage>
    where TState : class, SagaStateMachineInstance
    where TMessage : class
{
    public virtual Task Execute(BehaviorContext<TState, TMessage> context, IBehavior<TState, TMessage> next) =>
        next.Execute(context);

    public virtual Task Faulted<TException>(BehaviorExceptionContext<TState, TMessage, TException> context,
        IBehavior<TState, TMessage> next) where TException : Exception =>
        next.Faulted(context);

    public void Probe(ProbeContext context) => context.CreateScope(GetType().Name);

    public void Accept(StateMachineVisitor visitor) => visitor.Visit(this);
}

/// <summary>A response that carries every entity of a kind.</summary>
public abstract record EntityResponseGetAllBase<T> : IDataMessage<T>
{
    public IList<T> Data { get; set; } = new List<T>();
}
