namespace InventoryService.Models;

/// <summary>
/// Match event carried as JSON; property names follow System.Text.Json defaults unless the
/// serializer options say otherwise.
/// </summary>
public sealed class InventoryMatchNotification
{
    public string EventType { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;
    public long UploadId { get; set; }
    public string EstimateFile { get; set; } = string.Empty;
    public string Vin { get; set; } = string.Empty;
    public int MatchedPartsCount { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }

    /// <summary>
    /// Set locally when the store adds the item, so it records arrival time, not the sender's time;
    /// it is saved in the store's file, which orders and trims by it.
    /// </summary>
    public DateTimeOffset ReceivedAt { get; set; } = DateTimeOffset.UtcNow;
}
