// Sends each line of a file of messages through the library as a service would, then prints the
// rows that they leave. A line is a message name, a space, then the message as JSON.
using System.Text.Json;
using Example;
using MassTransit;
using MassTransit.Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

await using var services = Wiring.Build(Environment.GetEnvironmentVariable("ROLE_CORE_DB") ?? Wiring.DefaultConnection);
await using (var scope = services.CreateAsyncScope())
    await scope.ServiceProvider.GetRequiredService<RoleDbContext>().Database.EnsureCreatedAsync();

var mediator = services.GetRequiredService<IMediator>();
var correlationId = NewId.NextGuid();
var lineNumber = 0;
foreach (var line in File.ReadLines(args[0]))
{
    lineNumber++;
    if (string.IsNullOrWhiteSpace(line))
        continue;
    try
    {
        var (name, json) = (line[..line.IndexOf(' ')], line[(line.IndexOf(' ') + 1)..]);
        await mediator.Send(JsonSerializer.Deserialize(json, Wiring.Messages[name], Wiring.Json)!, correlationId);
    }
    catch (Exception e)
    {
        Console.WriteLine($"line {lineNumber}: {e.Message}");
    }
}

await using (var scope = services.CreateAsyncScope())
{
    var db = scope.ServiceProvider.GetRequiredService<RoleDbContext>();
    Console.WriteLine("role.\"Role\":");
    foreach (var role in await db.Set<Role>().OrderBy(x => x.Name).ToListAsync())
        Console.WriteLine(JsonSerializer.Serialize(role, Wiring.Json));
    Console.WriteLine("role.\"Profile\":");
    foreach (var profile in await db.Set<Profile>().OrderBy(x => x.Name).ToListAsync())
        Console.WriteLine(JsonSerializer.Serialize(profile, Wiring.Json));
}
