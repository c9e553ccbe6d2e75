// Stand-in for the cloud portal that CloudSyncService posts to. It answers the four routes at the
// service's default paths from portal-data.json beside it: one client (id and secret) and that
// client's results, with each result's detail and upload payload. Consumers registered by machine
// id are kept in memory for the run.
using System.Collections.Concurrent;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();

var data = JsonSerializer.Deserialize<PortalData>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "portal-data.json")),
    new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
var region = app.Configuration["Portal:Region"];
var queueBaseUrl = app.Configuration["Portal:QueueBaseUrl"] ?? "";
var searchLimit = app.Configuration.GetValue<int>("Portal:SearchLimit");
var consumers = new ConcurrentDictionary<string, long>();
long lastConsumerId = 0;

bool IsClient(PortalRequest request) =>
    request.ClientId == data.Client.ClientId && request.ClientSecret == data.Client.ClientSecret;
string QueueUrl(long consumerId) => $"{queueBaseUrl.TrimEnd('/')}/consumer-{consumerId}";
IResult Refused() => Results.Text("Client id or secret is not valid.", statusCode: StatusCodes.Status401Unauthorized);

var api = app.MapGroup("/api/service/inventory-service");

api.MapPost("/register-installation", (PortalRequest request) =>
{
    if (!IsClient(request)) return Refused();
    var consumerId = consumers.GetOrAdd(request.MachineId, _ => Interlocked.Increment(ref lastConsumerId));
    return Results.Ok(new { ConsumerId = consumerId, QueueUrl = QueueUrl(consumerId), Region = region });
});

api.MapPost("/consumer-session", (PortalRequest request) =>
{
    if (!IsClient(request)) return Refused();
    return consumers.TryGetValue(request.MachineId, out var consumerId)
        ? Results.Ok(new { QueueUrl = QueueUrl(consumerId) })
        : Results.NotFound("This machine has not registered.");
});

api.MapPost("/results/search", (PortalRequest request) =>
{
    if (!IsClient(request)) return Refused();
    var summaries = data.Results
        .Select(r => new { r.UploadId, r.EstimateFile, r.Vin, r.Year, r.Make, r.Model })
        .ToList();
    return Results.Ok(new { Results = summaries.Take(searchLimit), Limited = summaries.Count > searchLimit });
});

api.MapPost("/results/detail", (PortalRequest request) =>
{
    if (!IsClient(request)) return Refused();
    var result = data.Results.FirstOrDefault(r => r.UploadId == request.UploadId);
    return result is null
        ? Results.NotFound($"No result {request.UploadId}.")
        : Results.Ok(new
        {
            result.UploadId, result.EstimateFile, result.Vin, result.Year, result.Make, result.Model,
            Detail = result.Detail.GetRawText(),
            UploadPayload = result.UploadPayload.GetRawText()
        });
});

app.Run();

record PortalRequest(string? ClientId, string? ClientSecret, string? Workstation, string MachineId, long UploadId);

record PortalClient(string ClientId, string ClientSecret);

record PortalResult(long UploadId, string EstimateFile, string Vin, string Year, string Make, string Model,
    JsonElement Detail, JsonElement UploadPayload);

record PortalData(PortalClient Client, List<PortalResult> Results);
