// Stand-in for the maker's bus contracts package, which no registry serves: only the members
// that Role.Core calls.
namespace dalrimex.Bus.Contracts
{
    /// <summary>A message that carries a batch of items.</summary>
    public interface IDataMessage<T>
    {
        IList<T> Data { get; set; }
    }
}

namespace dalrimex.Bus.Saga.Contracts
{
    /// <summary>Announces that a service is available; each service sends its own subtype.</summary>
    public record IsUpCommand;
}

namespace dalrimex.Bus.Saga.Services
{
    /// <summary>The saga bus context that the consumers take in; Role.Core reads none of it.</summary>
    public class SagaBusContext;
}

namespace dalrimex.Bus.Saga.Persistence.Base
{
    using MassTransit;

    /// <summary>The state that a saga state machine keeps for one instance.</summary>
    public class SagaState : SagaStateMachineInstance
    {
        public Guid CorrelationId { get; set; }
        public string? CurrentState { get; set; }
    }
}
