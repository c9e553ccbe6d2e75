namespace InventoryService.Models;

public sealed class RegisterInstallationRequest
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public string Workstation { get; set; } = string.Empty;
    public string MachineId { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
}

public sealed class RegisterInstallationResponse
{
    public long ConsumerId { get; set; }
    public string QueueUrl { get; set; } = string.Empty;
    public string Region { get; set; } = string.Empty;
}

public sealed class ConsumerSessionRequest
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public string Workstation { get; set; } = string.Empty;
    public string MachineId { get; set; } = string.Empty;
}

public sealed class ConsumerSessionResponse
{
    public string QueueUrl { get; set; } = string.Empty;
}

public sealed class InventoryResultSearchRequest
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public string Workstation { get; set; } = string.Empty;
    public string MachineId { get; set; } = string.Empty;
}

public sealed class InventoryResultDetailRequest
{
    public long UploadId { get; set; }
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public string Workstation { get; set; } = string.Empty;
    public string MachineId { get; set; } = string.Empty;
}

/// <summary>
/// One result as the portal lists it; InventoryResultDetailResponse adds the large text fields.
/// </summary>
public class InventoryResultSummary
{
    public string EstimateFile { get; set; } = string.Empty;
    public string Vin { get; set; } = string.Empty;
    public string Year { get; set; } = string.Empty;
    public string Make { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
}
