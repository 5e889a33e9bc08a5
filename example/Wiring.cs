using System.Text.Json;
using System.Text.Json.Serialization;
using dalrimex.Bus.Saga.Persistence.Base;
using dalrimex.Bus.Saga.Services;
using dalrimex.Core.Interfaces.Entity;
using dalrimex.Role.Core;
using dalrimex.Role.Core.Bus.Replication.Profiles;
using dalrimex.Role.Core.Bus.Replication.Roles;
using dalrimex.Role.Core.Bus.Saga.Profiles;
using dalrimex.Role.Core.Bus.Saga.Roles;
using dalrimex.Role.Core.Domain.Profiles;
using dalrimex.Role.Core.Domain.Roles;
using dalrimex.Role.Core.Persistence;
using MassTransit;
using MassTransit.Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Example;

public class Role : IRole, IExternalReference, IAuditable
{
    public Guid Id { get; set; }
    public Guid OperationId { get; set; }
    public Guid? ParentId { get; set; }
    public RoleScope Scope { get; set; }
    public string Name { get; set; } = string.Empty;
    public RoleType Type { get; set; }
    public string? Color { get; set; }
    public string? Icon { get; set; }
    public Guid? SearchFilterId { get; set; }
    public string? ExternalReference { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public string? LastModifiedBy { get; set; }
    public DateTime LastModifiedAt { get; set; }
}

public class Profile : IProfile, IAuditable
{
    public Guid Id { get; set; }
    public Guid EventId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public string? LastModifiedBy { get; set; }
    public DateTime LastModifiedAt { get; set; }
}

public class RoleEntityConfiguration : RoleConfiguration<Role>;

public class ProfileEntityConfiguration : ProfileConfiguration<Profile>;

public class RoleDbContext(DbContextOptions<RoleDbContext> options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Declaring the uuid-ossp extension makes EnsureCreated and migrations create it before
        // any tables that are built from this model.
        modelBuilder.HasPostgresExtension("uuid-ossp");
        modelBuilder.ApplyConfiguration(new RoleEntityConfiguration());
        modelBuilder.ApplyConfiguration(new ProfileEntityConfiguration());
    }
}

/// <summary>
/// Starts on RoleIsUp; during the instance it stores the GetAll responses and deletes what the id
/// lists lack.
/// </summary>
public class SyncStateMachine : MassTransitStateMachine<SagaState>
{
    public State Syncing { get; private set; } = null!;
    public Event<RoleIsUp> IsUp { get; private set; } = null!;
    public Event<RoleGetAll.Response> Roles { get; private set; } = null!;
    public Event<RoleGetAll.IdsResponse> RoleIds { get; private set; } = null!;
    public Event<ProfileGetAll.Response> Profiles { get; private set; } = null!;
    public Event<ProfileGetAll.IdsResponse> ProfileIds { get; private set; } = null!;

    public SyncStateMachine()
    {
        // The current state name is stored on CurrentState of the SagaState instance.
        InstanceState(x => x.CurrentState);
        Event(() => IsUp, ByCorrelationId);
        Event(() => Roles, ByCorrelationId);
        Event(() => RoleIds, ByCorrelationId);
        Event(() => Profiles, ByCorrelationId);
        Event(() => ProfileIds, ByCorrelationId);

        // Only RoleIsUp can create an instance. A GetAll response sent before it finds no instance
        // and faults through ByCorrelationId.
        Initially(When(IsUp).TransitionTo(Syncing));
        // No transition leaves Syncing. Every later response with the same CorrelationId reaches
        // the same instance, and RoleIsUp is handled only in Initially.
        During(Syncing,
            When(Roles).Activity(x => x.OfType<RoleGetAllActivityBase>()),
            When(RoleIds).Activity(x => x.OfType<RoleGetAllIdsActivityBase<Role>>()),
            When(Profiles).Activity(x => x.OfType<ProfileGetAllActivityBase>()),
            When(ProfileIds).Activity(x => x.OfType<ProfileGetAllIdsActivityBase<Profile>>()));
    }

    /// <summary>By the message's CorrelationId header; a message with no instance to go to fails.</summary>
    private static void ByCorrelationId<T>(IEventCorrelationConfigurator<SagaState, T> e) where T : class =>
        e.CorrelateById(c => c.CorrelationId!.Value).OnMissingInstance(m => m.Fault());
}

public static class Wiring
{
    /// <summary>
    /// Used when ROLE_CORE_DB is unset. The tests keep its host and credentials but swap the
    /// database name.
    /// </summary>
    public const string DefaultConnection = "Host=127.0.0.1;Username=postgres;Password=postgres;Database=role_core";

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading. The string enum converter
    /// writes RoleScope.Participant as "Participant", not 0.
    /// </summary>
    public static readonly JsonSerializerOptions Json =
        new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

    /// <summary>Message names as the code writes them, such as "RoleEvent.Created".</summary>
    public static readonly Dictionary<string, Type> Messages =
        new[] { typeof(RoleEvent), typeof(ProfileEvent), typeof(RoleGetAll), typeof(ProfileGetAll) }
            .SelectMany(t => t.GetNestedTypes().Select(n => (Name: $"{t.Name}.{n.Name}", Type: n)))
            .Append((Name: nameof(RoleIsUp), Type: typeof(RoleIsUp)))
            .ToDictionary(x => x.Name, x => x.Type);

    /// <summary>The caller's part: what a service that uses the library registers.</summary>
    public static ServiceProvider Build(string connectionString)
    {
        // Enums are registered on the builder before Build. The built data source is shared, so
        // every connection knows the role enum types.
        var dataSourceBuilder = new NpgsqlDataSourceBuilder(connectionString);
        dataSourceBuilder.RegisterRoleEnums();
        var dataSource = dataSourceBuilder.Build();

        var services = new ServiceCollection();
        services.AddSingleton(dataSource);
        // MapRoleEnums has to match RegisterRoleEnums so that EF writes Scope and Type as Postgres
        // enums instead of ints or text.
        services.AddDbContext<RoleDbContext>(o => o.UseNpgsql(dataSource, n => n.MapRoleEnums()));
        // Anything that asks for plain DbContext gets the same scoped RoleDbContext instance,
        // which keeps one unit of work per scope.
        services.AddScoped<DbContext>(s => s.GetRequiredService<RoleDbContext>());
        // Each message or data type the consumer services receive needs a map to its entity here.
        services.AddAutoMapper(cfg =>
        {
            cfg.CreateMap<RoleEvent.Created, Role>();
            cfg.CreateMap<RoleEvent.Updated, Role>();
            cfg.CreateMap<RoleGetAll.Data, Role>();
            cfg.CreateMap<ProfileEvent.Created, Profile>();
            cfg.CreateMap<ProfileEvent.Updated, Profile>();
            cfg.CreateMap<ProfileGetAll.Data, Profile>();
        });
        services.AddScoped<IRoleConsumerService, RoleConsumerServiceBase<Role>>();
        services.AddScoped<IProfileConsumerService, ProfileConsumerServiceBase<Profile>>();
        services.AddSingleton<SagaBusContext>();
        services.AddMediator(cfg =>
        {
            // Every public nested type of the two base classes is registered as a consumer. Adding
            // a nested type adds a consumer.
            cfg.AddConsumers(typeof(RoleEventConsumerBase).GetNestedTypes()
                .Concat(typeof(ProfileEventConsumerBase).GetNestedTypes()).ToArray());
            // Saga instances live only in process memory. They are lost when the provider is
            // disposed and are shared by everything using this provider.
            cfg.AddSagaStateMachine<SyncStateMachine, SagaState>().InMemoryRepository();
        });
        return services.BuildServiceProvider();
    }

    /// <summary>Sends a message through the mediator with the run's CorrelationId.</summary>
    public static Task Send(this IMediator mediator, object message, Guid correlationId) =>
        mediator.Send(message, message.GetType(), c => c.CorrelationId = correlationId);
}
