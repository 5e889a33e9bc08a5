using System.Text.Json;
using AutoMapper;
using dalrimex.Role.Core;
using dalrimex.Role.Core.Bus.Replication.Profiles;
using dalrimex.Role.Core.Domain.Roles;
using Example;
using MassTransit.Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Profile = Example.Profile;

namespace Tests;

/// <summary>A fresh database for the run, wired as the example wires it.</summary>
public sealed class Database : IAsyncLifetime
{
    public ServiceProvider Services { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // The database name is always replaced, so the tests never touch role_core. ROLE_CORE_DB
        // only changes host and credentials.
        var connection = new NpgsqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("ROLE_CORE_DB") ?? Wiring.DefaultConnection) { Database = "role_core_tests" };
        Services = Wiring.Build(connection.ConnectionString);
        await using var scope = Services.CreateAsyncScope();
        var database = scope.ServiceProvider.GetRequiredService<RoleDbContext>().Database;
        // The whole test database is dropped and recreated, so each run starts empty.
        await database.EnsureDeletedAsync();
        await database.EnsureCreatedAsync();
    }

    public Task DisposeAsync() => Services.DisposeAsync().AsTask();
}

/// <summary>One test for each thing the library does, then the error paths; each test has its own CorrelationId.</summary>
public class RoleCoreTests(Database database) : IClassFixture<Database>
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own saga instance and row ids.
    /// The database and saga repository stay shared.
    /// </summary>
    private readonly Guid _correlationId = Guid.NewGuid();
    private readonly Guid _operationId = Guid.NewGuid();
    private readonly Guid _a = Guid.NewGuid(), _b = Guid.NewGuid(), _c = Guid.NewGuid();

    /// <summary>
    /// A JSON round trip turns an anonymous body into the real message type, just as a received
    /// message would be.
    /// </summary>
    private static object Message(string name, object body) =>
        JsonSerializer.Deserialize(JsonSerializer.Serialize(body, Wiring.Json), Wiring.Messages[name], Wiring.Json)!;

    private Task Send(string name, object body) =>
        database.Services.GetRequiredService<IMediator>().Send(Message(name, body), _correlationId);

    /// <summary>
    /// All roles in one test share an operationId, and scope defaults to Participant, so name
    /// uniqueness applies within the test.
    /// </summary>
    private object RoleBody(Guid id, string name, RoleScope scope = RoleScope.Participant) => new
    {
        id, operationId = _operationId, parentId = default(Guid?), scope, name, type = RoleType.Query,
        color = "red", icon = "star", searchFilterId = default(Guid?), externalReference = "x",
        createdBy = "test", createdAt = DateTime.UtcNow, lastModifiedBy = "test", lastModifiedAt = DateTime.UtcNow
    };

    private object ProfileBody(Guid id, string name) => new
    {
        id, eventId = _operationId, name,
        createdBy = "test", createdAt = DateTime.UtcNow, lastModifiedBy = "test", lastModifiedAt = DateTime.UtcNow
    };

    /// <summary>
    /// A fresh scope and DbContext per query read the database rather than entities already
    /// tracked.
    /// </summary>
    private async Task<string[]> RoleNames(params Guid[] ids)
    {
        await using var scope = database.Services.CreateAsyncScope();
        return await scope.ServiceProvider.GetRequiredService<RoleDbContext>().Set<Role>()
            .Where(x => ids.Contains(x.Id)).OrderBy(x => x.Name).Select(x => x.Name).ToArrayAsync();
    }

    private async Task<string[]> ProfileNames(params Guid[] ids)
    {
        await using var scope = database.Services.CreateAsyncScope();
        return await scope.ServiceProvider.GetRequiredService<RoleDbContext>().Set<Profile>()
            .Where(x => ids.Contains(x.Id)).OrderBy(x => x.Name).Select(x => x.Name).ToArrayAsync();
    }

    [Fact]
    public async Task Role_replication_adds_updates_and_removes_rows()
    {
        await Send("RoleEvent.Created", RoleBody(_a, "a"));
        Assert.Equal(["a"], await RoleNames(_a));
        await Send("RoleEvent.Updated", RoleBody(_a, "a2"));
        Assert.Equal(["a2"], await RoleNames(_a));
        await Send("RoleEvent.Deleted", new { id = _a, operationId = _operationId, scope = RoleScope.Participant });
        Assert.Empty(await RoleNames(_a));

        await Send("RoleEvent.BulkCreated", new { data = new[] { RoleBody(_a, "a"), RoleBody(_b, "b") } });
        Assert.Equal(["a", "b"], await RoleNames(_a, _b));
        await Send("RoleEvent.BulkUpdated", new { data = new[] { RoleBody(_a, "a3"), RoleBody(_c, "c") } });
        Assert.Equal(["a3", "b", "c"], await RoleNames(_a, _b, _c));
        await Send("RoleEvent.BulkDeleted", new { data = new[] { _a, _b }.Select(id => new { id, operationId = _operationId, scope = RoleScope.Participant }) });
        Assert.Equal(["c"], await RoleNames(_a, _b, _c));
    }

    [Fact]
    public async Task Profile_replication_adds_updates_and_removes_rows()
    {
        await Send("ProfileEvent.Created", ProfileBody(_a, "a"));
        Assert.Equal(["a"], await ProfileNames(_a));
        await Send("ProfileEvent.Updated", ProfileBody(_a, "a2"));
        Assert.Equal(["a2"], await ProfileNames(_a));
        await Send("ProfileEvent.Deleted", new { id = _a });
        Assert.Empty(await ProfileNames(_a));

        await Send("ProfileEvent.BulkCreated", new { data = new[] { ProfileBody(_a, "a"), ProfileBody(_b, "b") } });
        Assert.Equal(["a", "b"], await ProfileNames(_a, _b));
        await Send("ProfileEvent.BulkUpdated", new { data = new[] { ProfileBody(_a, "a3"), ProfileBody(_c, "c") } });
        Assert.Equal(["a3", "b", "c"], await ProfileNames(_a, _b, _c));
        await Send("ProfileEvent.BulkDeleted", new { data = new[] { new { id = _a }, new { id = _b } } });
        Assert.Equal(["c"], await ProfileNames(_a, _b, _c));
    }

    [Fact]
    public async Task Role_full_sync_updates_known_roles_and_adds_new_ones()
    {
        await Send("RoleEvent.Created", RoleBody(_a, "a"));
        // This creates the saga instance for this CorrelationId. The GetAll responses below depend
        // on it.
        await Send("RoleIsUp", new { });
        await Send("RoleGetAll.Response", new { data = new[] { RoleBody(_a, "a2"), RoleBody(_b, "b") } });
        Assert.Equal(["a2", "b"], await RoleNames(_a, _b));
    }

    [Fact]
    public async Task Role_id_sync_deletes_roles_missing_from_the_ids()
    {
        await Send("RoleEvent.BulkCreated", new { data = new[] { RoleBody(_a, "a"), RoleBody(_b, "b") } });
        await Send("RoleIsUp", new { });
        // Role ids carry id and scope. Profile ids are plain Guids.
        await Send("RoleGetAll.IdsResponse", new { data = new[] { new { id = _a, scope = RoleScope.Participant } } });
        Assert.Equal(["a"], await RoleNames(_a, _b));
    }

    [Fact]
    public async Task Profile_full_sync_updates_known_profiles_and_adds_new_ones()
    {
        await Send("ProfileEvent.Created", ProfileBody(_a, "a"));
        await Send("RoleIsUp", new { });
        await Send("ProfileGetAll.Response", new { data = new[] { ProfileBody(_a, "a2"), ProfileBody(_b, "b") } });
        Assert.Equal(["a2", "b"], await ProfileNames(_a, _b));
    }

    [Fact]
    public async Task Profile_id_sync_deletes_profiles_missing_from_the_ids()
    {
        await Send("ProfileEvent.BulkCreated", new { data = new[] { ProfileBody(_a, "a"), ProfileBody(_b, "b") } });
        await Send("RoleIsUp", new { });
        await Send("ProfileGetAll.IdsResponse", new { data = new[] { _a } });
        Assert.Equal(["a"], await ProfileNames(_a, _b));
    }

    [Fact]
    public async Task Table_mapping_keeps_names_unique_per_operation_scope_and_event()
    {
        await Send("RoleEvent.Created", RoleBody(_a, "same"));
        // Same name, operationId and scope as _a hits the unique index. _c differs only in scope
        // and is stored, which gives ["same", "same"].
        await Assert.ThrowsAsync<DbUpdateException>(() => Send("RoleEvent.Created", RoleBody(_b, "same")));
        await Send("RoleEvent.Created", RoleBody(_c, "same", RoleScope.Contact));
        Assert.Equal(["same", "same"], await RoleNames(_a, _b, _c));

        await Send("ProfileEvent.Created", ProfileBody(_a, "same"));
        await Assert.ThrowsAsync<DbUpdateException>(() => Send("ProfileEvent.Created", ProfileBody(_b, "same")));
    }

    [Fact]
    public async Task Enum_mapping_stores_scope_and_type_as_postgres_enums()
    {
        await Send("RoleEvent.Created", RoleBody(_a, "a"));
        await using var scope = database.Services.CreateAsyncScope();
        // The interpolated id is sent as a parameter. For a scalar SqlQuery, EF requires the
        // column to be named "Value".
        var stored = await scope.ServiceProvider.GetRequiredService<RoleDbContext>().Database.SqlQuery<string>(
            $"""SELECT concat_ws(' ', "Scope", pg_typeof("Scope"), "Type", pg_typeof("Type")) AS "Value" FROM role."Role" WHERE "Id" = {_a}""")
            .SingleAsync();
        Assert.Equal("participant role.role_scope query role.role_type", stored);
    }

    [Fact]
    public async Task Availability_a_full_sync_before_RoleIsUp_fails_and_stores_nothing()
    {
        // No RoleIsUp came first, so no instance exists and the fault surfaces as an exception
        // whose type is not pinned.
        await Assert.ThrowsAnyAsync<Exception>(() => Send("RoleGetAll.Response", new { data = new[] { RoleBody(_a, "a") } }));
        Assert.Empty(await RoleNames(_a));
    }

    [Fact]
    public async Task Deleted_of_an_unknown_id_changes_nothing()
    {
        await Send("RoleEvent.Created", RoleBody(_a, "a"));
        await Send("ProfileEvent.Created", ProfileBody(_a, "a"));
        await Send("RoleEvent.Deleted", new { id = _b, operationId = _operationId, scope = RoleScope.Participant });
        await Send("ProfileEvent.Deleted", new { id = _b });
        Assert.Equal(["a"], await RoleNames(_a));
        Assert.Equal(["a"], await ProfileNames(_a));
    }

    [Fact]
    public async Task Profile_service_with_its_own_DbContext_adds_updates_and_removes()
    {
        await using (var scope = database.Services.CreateAsyncScope())
        {
            // Built by hand with an explicit RoleDbContext instead of the registered service.
            var service = new ProfileConsumerServiceBase<Profile, RoleDbContext>(
                scope.ServiceProvider.GetRequiredService<RoleDbContext>(), scope.ServiceProvider.GetRequiredService<IMapper>());
            await service.AddOrUpdateAsync((ProfileEvent.Created)Message("ProfileEvent.Created", ProfileBody(_a, "a")), default);
            // _a already exists and so lands in updated. _b is new and lands in added.
            var (added, updated) = await service.AddOrUpdateRangeAsync<ProfileEvent.BulkUpdated, ProfileEvent.Updated>(
                (ProfileEvent.BulkUpdated)Message("ProfileEvent.BulkUpdated", new { data = new[] { ProfileBody(_a, "a2"), ProfileBody(_b, "b") } }), default);
            Assert.Equal(["b"], added.Select(x => x.Name));
            Assert.Equal(["a2"], updated.Select(x => x.Name));
            Assert.Equal(["a2", "b"], await ProfileNames(_a, _b));
            await service.RemoveAsync(_a, default);
            await service.RemoveRangeAsync([_b], default);
        }
        // Checked after the scope is disposed, through a separate scope.
        Assert.Empty(await ProfileNames(_a, _b));
    }
}
