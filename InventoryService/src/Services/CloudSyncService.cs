/*
 * Talks to a portal web API for this installation using JSON POSTs. It registers the installation,
 * requests a consumer session with a queue URL, and searches or fetches inventory results. Each
 * call reads the client credentials and machine id through RegistryService, builds its URL from
 * configuration, and sends them along with the machine name. Failed HTTP statuses are logged and
 * turned into null, while transport errors and malformed JSON are not caught here. A successful
 * registration writes the returned consumer id, queue URL and region back through RegistryService.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using InventoryService.Data;
using InventoryService.Models;

namespace InventoryService.Services;

public sealed class CloudSyncService
{
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Responses are matched to model properties regardless of letter case, but requests are
    /// serialized with default options, so property names go out exactly as declared.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public CloudSyncService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// Returns null without any network call when either stored credential is missing or
    /// whitespace, and otherwise delegates to the overload that takes explicit credentials.
    /// </summary>
    public async Task<RegisterInstallationResponse?> RegisterInstallationAsync(
        CancellationToken cancellationToken = default)
    {
        var clientId = RegistryService.ReadValue("ClientId");
        var clientKey = RegistryService.ReadValue("ClientKey");

        if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientKey))
        {
            AppLogger.Info("Cloud registration skipped because ClientId/ClientKey are not configured.");
            return null;
        }

        return await RegisterInstallationAsync(clientId, clientKey, cancellationToken);
    }

    /// <summary>
    /// Posts the credentials, machine identity and app version. Null means either a non-success
    /// status or a body that deserializes to null, and only a non-null result is persisted through
    /// SaveRegistrationMetadata before being returned.
    /// </summary>
    public async Task<RegisterInstallationResponse?> RegisterInstallationAsync(
        string clientId,
        string clientKey,
        CancellationToken cancellationToken = default)
    {
        var request = new RegisterInstallationRequest
        {
            ClientId = clientId,
            ClientSecret = clientKey,
            Workstation = Environment.MachineName,
            MachineId = RegistryService.ReadMachineId(),
            AppVersion = GetAppVersion()
        };

        var url = BuildPortalUrl("Api:RegisterInstallationPath", "/api/service/inventory-service/register-installation");
        // A new HttpClient is created and disposed on every call, so no client state is shared
        // between requests.
        using var client = new HttpClient();

        using var content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
        using var response = await client.PostAsync(url, content, cancellationToken);
        // The body is read before the status check so that it can be included in the failure log.
        var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            AppLogger.Warning($"Cloud registration failed: {(int)response.StatusCode} {response.ReasonPhrase}. {responseBody}");
            return null;
        }

        var result = JsonSerializer.Deserialize<RegisterInstallationResponse>(responseBody, _jsonOptions);
        if (result is null)
        {
            AppLogger.Warning("Cloud registration returned an empty response.");
            return null;
        }

        SaveRegistrationMetadata(result);
        return result;
    }

    /// <summary>
    /// Uses the same credential guard as registration but writes nothing back, and a response
    /// counts as usable only when it carries a non-blank QueueUrl.
    /// </summary>
    public async Task<ConsumerSessionResponse?> GetConsumerSessionAsync(CancellationToken cancellationToken = default)
    {
        var clientId = RegistryService.ReadValue("ClientId");
        var clientKey = RegistryService.ReadValue("ClientKey");

        if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientKey))
        {
            AppLogger.Info("Consumer session skipped because ClientId/ClientKey are not configured.");
            return null;
        }

        var request = new ConsumerSessionRequest
        {
            ClientId = clientId,
            ClientSecret = clientKey,
            Workstation = Environment.MachineName,
            MachineId = RegistryService.ReadMachineId()
        };

        var url = BuildPortalUrl("Api:ConsumerSessionPath", "/api/service/inventory-service/consumer-session");

        using var client = new HttpClient();
        using var content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
        using var response = await client.PostAsync(url, content, cancellationToken);
        var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            AppLogger.Warning($"Consumer session request failed: {(int)response.StatusCode} {response.ReasonPhrase}. {responseBody}");
            return null;
        }

        var result = JsonSerializer.Deserialize<ConsumerSessionResponse>(responseBody, _jsonOptions);
        if (result is null || string.IsNullOrWhiteSpace(result.QueueUrl))
        {
            AppLogger.Warning("Consumer session returned an empty queue URL.");
            return null;
        }

        return result;
    }

    public async Task<InventoryResultSearchResponse?> SearchInventoryResultsAsync(
        InventoryResultSearchRequest request,
        CancellationToken cancellationToken = default)
    {
        // Overwrites the client id, secret, machine name and machine id on the caller's request
        // object, sending the stored credentials as read without the blank check the session
        // methods use.
        AddCredentials(request);

        var url = BuildPortalUrl("Api:InventoryResultsSearchPath", "/api/service/inventory-service/results/search");
        return await PostPortalAsync<InventoryResultSearchRequest, InventoryResultSearchResponse>(url, request, cancellationToken);
    }

    public async Task<InventoryResultDetailResponse?> GetInventoryResultDetailAsync(
        long uploadId,
        CancellationToken cancellationToken = default)
    {
        var request = new InventoryResultDetailRequest { UploadId = uploadId };
        AddCredentials(request);

        // The configured or built-in path, with trailing slashes removed, becomes the fallback
        // handed to BuildPortalUrl, which looks up the same key first.
        var detailPath = _configuration["Api:InventoryResultDetailPath"] ?? "/api/service/inventory-service/results/detail";
        var url = BuildPortalUrl("Api:InventoryResultDetailPath", detailPath.TrimEnd('/'));

        return await PostPortalAsync<InventoryResultDetailRequest, InventoryResultDetailResponse>(url, request, cancellationToken);
    }

    /// <summary>
    /// Joins the required base URL and a configured or default path with exactly one slash, so
    /// "host/" and "/api/x" give "host/api/x". A missing base URL throws InvalidOperationException
    /// instead of producing a partial URL.
    /// </summary>
    private string BuildPortalUrl(string pathConfigKey, string defaultPath)
    {
        var baseUrl = _configuration["Api:PkPortalBaseUrl"]
            ?? throw new InvalidOperationException("Api:PkPortalBaseUrl is not configured.");
        var path = _configuration[pathConfigKey] ?? defaultPath;
        return baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');
    }

    /// <summary>
    /// Shared POST helper for the result endpoints. Unlike the registration and session calls, it
    /// logs only the status on failure, not the body, and returns default, which is null for
    /// reference response types.
    /// </summary>
    private async Task<TResponse?> PostPortalAsync<TRequest, TResponse>(
        string url,
        TRequest request,
        CancellationToken cancellationToken)
    {
        using var client = new HttpClient();
        using var content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
        using var response = await client.PostAsync(url, content, cancellationToken);
        var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            AppLogger.Warning($"Portal request failed: {(int)response.StatusCode} {response.ReasonPhrase}");
            return default;
        }

        // A success status with a malformed body throws JsonException from here rather than
        // returning null.
        return JsonSerializer.Deserialize<TResponse>(responseBody, _jsonOptions);
    }

    /// <summary>
    /// Both overloads have identical bodies, one per request type, and each re-reads the registry
    /// on every call.
    /// </summary>
    private static void AddCredentials(InventoryResultSearchRequest request)
    {
        request.ClientId = RegistryService.ReadValue("ClientId");
        request.ClientSecret = RegistryService.ReadValue("ClientKey");
        request.Workstation = Environment.MachineName;
        request.MachineId = RegistryService.ReadMachineId();
    }

    private static void AddCredentials(InventoryResultDetailRequest request)
    {
        request.ClientId = RegistryService.ReadValue("ClientId");
        request.ClientSecret = RegistryService.ReadValue("ClientKey");
        request.Workstation = Environment.MachineName;
        request.MachineId = RegistryService.ReadMachineId();
    }

    /// <summary>
    /// Only meaningful values are stored, so a ConsumerId of zero or less, or a blank queue URL or
    /// region, leaves any previously saved value untouched.
    /// </summary>
    private static void SaveRegistrationMetadata(RegisterInstallationResponse result)
    {
        if (result.ConsumerId > 0)
        {
            RegistryService.SaveValue("ConsumerId", result.ConsumerId.ToString());
        }

        if (!string.IsNullOrWhiteSpace(result.QueueUrl))
        {
            RegistryService.SaveValue("QueueUrl", result.QueueUrl);
        }

        if (!string.IsNullOrWhiteSpace(result.Region))
        {
            RegistryService.SaveValue("QueueRegion", result.Region);
        }
    }

    /// <summary>
    /// Prefers the entry assembly's version, which can be null when there is no managed entry
    /// point, then this assembly's version, then the literal "0.0.0", so the request always carries
    /// a string.
    /// </summary>
    private static string GetAppVersion()
    {
        return Assembly.GetEntryAssembly()?.GetName().Version?.ToString()
            ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString()
            ?? "0.0.0";
    }
}
