using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using InventoryService.Models;
using InventoryService.Services;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace InventoryService.Tests;

public sealed class CloudSyncServiceTests : IDisposable
{
    /// <summary>
    /// A field initializer runs before the constructor body, and xUnit disposes the class after
    /// each test.
    /// </summary>
    private readonly RegistryValues _registry = new();

    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts with both credentials saved.
    /// Tests that need one missing delete it themselves.
    /// </summary>
    public CloudSyncServiceTests()
    {
        RegistryService.SaveValue("ClientId", "client-1");
        RegistryService.SaveValue("ClientKey", "secret-1");
    }

    public void Dispose() => _registry.Dispose();

    [Fact]
    public async Task Register_PostsRegistryCredentials_AndSavesTheAnswer()
    {
        // The portal answers every request with this one status and body.
        using var portal = new LoopbackPortal(200, """{"consumerId":42,"queueUrl":"http://queue/42","region":"local-1"}""");

        var result = await Service(portal).RegisterInstallationAsync();

        Assert.Equal(42, result!.ConsumerId);
        var (path, body) = Assert.Single(portal.Requests);
        Assert.Equal("/api/service/inventory-service/register-installation", path);
        Assert.Equal("client-1", body.GetProperty("ClientId").GetString());
        Assert.Equal("secret-1", body.GetProperty("ClientSecret").GetString());
        // MachineId is not taken from configuration; it must equal the id RegistryService reports.
        Assert.Equal(RegistryService.ReadMachineId(), body.GetProperty("MachineId").GetString());
        Assert.Equal("42", RegistryService.ReadValue("ConsumerId"));
        Assert.Equal("http://queue/42", RegistryService.ReadValue("QueueUrl"));
        Assert.Equal("local-1", RegistryService.ReadValue("QueueRegion"));
    }

    [Fact]
    public async Task Register_WithoutClientKey_AnswersNullAndSendsNothing()
    {
        // Removing only the key is enough for the service to skip the call; the empty request list
        // below proves nothing was sent.
        RegistryService.DeleteValue("ClientKey");
        using var portal = new LoopbackPortal(200, "{}");

        Assert.Null(await Service(portal).RegisterInstallationAsync());
        Assert.Empty(portal.Requests);
    }

    [Fact]
    public async Task Register_RefusedByThePortal_AnswersNull()
    {
        using var portal = new LoopbackPortal(401, "bad credentials");

        Assert.Null(await Service(portal).RegisterInstallationAsync());
    }

    [Fact]
    public async Task ConsumerSession_WithBlankQueueUrl_AnswersNull()
    {
        // A whitespace-only queue URL counts as no session even though the portal answered 200.
        // The single recorded request shows the call was still made.
        using var portal = new LoopbackPortal(200, """{"queueUrl":" "}""");

        Assert.Null(await Service(portal).GetConsumerSessionAsync());
        Assert.Single(portal.Requests);
    }

    [Fact]
    public async Task Search_PostsCredentials_AndParsesResults()
    {
        using var portal = new LoopbackPortal(200, """{"results":[{"estimateFile":"EST1","vin":"VIN1"}],"limited":true}""");

        var result = await Service(portal).SearchInventoryResultsAsync(new InventoryResultSearchRequest());

        Assert.True(result!.Limited);
        Assert.Equal("VIN1", Assert.Single(result.Results).Vin);
        var (path, body) = Assert.Single(portal.Requests);
        Assert.Equal("/api/service/inventory-service/results/search", path);
        Assert.Equal("secret-1", body.GetProperty("ClientSecret").GetString());
    }

    [Fact]
    public async Task Detail_PostsCredentialsAndUploadId_AndParsesTheDetail()
    {
        // detail and uploadPayload arrive as JSON text inside strings, so Detail is expected to be
        // the literal text "{}".
        using var portal = new LoopbackPortal(200, """{"estimateFile":"EST1","detail":"{}","uploadPayload":"[]"}""");

        var result = await Service(portal).GetInventoryResultDetailAsync(7);

        Assert.Equal("EST1", result!.EstimateFile);
        Assert.Equal("{}", result.Detail);
        var (path, body) = Assert.Single(portal.Requests);
        Assert.Equal("/api/service/inventory-service/results/detail", path);
        Assert.Equal(7, body.GetProperty("UploadId").GetInt64());
        Assert.Equal("client-1", body.GetProperty("ClientId").GetString());
    }

    [Fact]
    public async Task NoPortalBaseUrl_Throws()
    {
        // No Api:PkPortalBaseUrl is configured. Construction does not throw; the
        // InvalidOperationException comes from the call.
        var service = new CloudSyncService(new ConfigurationBuilder().Build());

        await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetInventoryResultDetailAsync(7));
    }

    /// <summary>
    /// Only the base URL is configured; the service appends the /api/service/inventory-service/...
    /// paths asserted above.
    /// </summary>
    private static CloudSyncService Service(LoopbackPortal portal)
    {
        return new CloudSyncService(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Api:PkPortalBaseUrl"] = portal.BaseUrl })
            .Build());
    }

    /// <summary>
    /// An HTTP listener on loopback that records each request and answers with one status and body.
    /// </summary>
    private sealed class LoopbackPortal : IDisposable
    {
        private readonly HttpListener _listener = new();

        public LoopbackPortal(int status, string body)
        {
            // Port 0 lets the OS choose a free port. The TcpListener is held only long enough to
            // read that number, then stopped so HttpListener can bind it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            // HttpListener prefixes must end with '/'.
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();

            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _ = Task.Run(async () =>
            {
                // Dispose closes the listener, which makes the pending GetContextAsync throw and
                // ends this task.
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    using var reader = new StreamReader(context.Request.InputStream);
                    // A request is recorded before its response is written, so it is in the list
                    // once the client's await returns. Every body must be JSON, or the parse
                    // throws.
                    Requests.Add((context.Request.Url!.AbsolutePath, JsonDocument.Parse(await reader.ReadToEndAsync()).RootElement));
                    context.Response.StatusCode = status;
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            });
        }

        public string BaseUrl { get; }

        public List<(string Path, JsonElement Body)> Requests { get; } = new();

        public void Dispose() => _listener.Close();
    }
}
