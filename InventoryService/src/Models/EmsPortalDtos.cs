using System.Text.Json.Serialization;

namespace InventoryService.Models;

/// <summary>
/// The portal's detail JSON for one result, in the portal's snake_case names.
/// </summary>
public sealed class EmsPartsMatchDto
{
    /// <summary>Keyed by line number as text.</summary>
    [JsonPropertyName("parts")]
    public Dictionary<string, EmsPartMatchInfo>? Parts { get; set; }

    /// <summary>Keyed by clean part number.</summary>
    [JsonPropertyName("pn_mapping")]
    public Dictionary<string, EmsPnMapping>? PnMapping { get; set; }

    [JsonPropertyName("clients")]
    public Dictionary<string, EmsClientInfo> Clients { get; set; } = new();

    /// <summary>Keyed by vendor id as text.</summary>
    [JsonPropertyName("vendors")]
    public Dictionary<string, EmsVendorInfo> Vendors { get; set; } = new();

    /// <summary>Inventory sources that count as direct.</summary>
    [JsonPropertyName("direct_invoice")]
    public List<string> DirectInvoice { get; set; } = new();

    /// <summary>Keyed by line number as text; the inventory ids that have a picture.</summary>
    [JsonPropertyName("inventory_with_picture")]
    public Dictionary<string, List<long>>? InventoryWithPicture { get; set; }
}

public sealed class EmsPartMatchInfo
{
    [JsonPropertyName("match_result")]
    public List<EmsPartMatchRow>? MatchResult { get; set; }

    [JsonPropertyName("vendor_parts")]
    public List<EmsPartMatchRow>? VendorParts { get; set; }
}

/// <summary>One row of match_result or vendor_parts; both lists share this schema.</summary>
public sealed class EmsPartMatchRow
{
    [JsonPropertyName("parts_number")]
    public string? PartsNumber { get; set; }

    [JsonPropertyName("clean_pn")]
    public string? CleanPn { get; set; }

    [JsonPropertyName("qty")]
    public int? Qty { get; set; }

    [JsonPropertyName("client_id")]
    public string? ClientId { get; set; }

    [JsonPropertyName("inventory_source")]
    public string? InventorySource { get; set; }

    [JsonPropertyName("inventory_id")]
    public long? InventoryId { get; set; }

    [JsonPropertyName("pn_id")]
    public long? PnId { get; set; }

    [JsonPropertyName("parts_names")]
    public List<string>? PartsNames { get; set; }

    [JsonPropertyName("list_price")]
    public double? ListPrice { get; set; }

    [JsonPropertyName("cost")]
    public double? Cost { get; set; }

    [JsonPropertyName("location")]
    public string? Location { get; set; }

    [JsonPropertyName("vendor_id")]
    public long? VendorId { get; set; }
}

public sealed class EmsPnMapping
{
    [JsonPropertyName("id")]
    public long? Id { get; set; }
}

public sealed class EmsClientInfo
{
    [JsonPropertyName("client_name")]
    public string ClientName { get; set; } = string.Empty;

    [JsonPropertyName("contact_person")]
    public string ContactPerson { get; set; } = string.Empty;

    [JsonPropertyName("contact_number")]
    public string ContactNumber { get; set; } = string.Empty;
}

public sealed class EmsVendorInfo
{
    [JsonPropertyName("vendor_name")]
    public string VendorName { get; set; } = string.Empty;

    [JsonPropertyName("contact_person")]
    public string ContactPerson { get; set; } = string.Empty;

    [JsonPropertyName("contact_number")]
    public string ContactNumber { get; set; } = string.Empty;
}

/// <summary>
/// The upload payload that the portal keeps for a result: the estimate's part lines.
/// </summary>
public sealed class EmsVehicleDto
{
    [JsonPropertyName("parts_item_list")]
    public List<EmsPartsItem>? PartsItemList { get; set; }
}

public sealed class EmsPartsItem
{
    [JsonPropertyName("line_number")]
    public int LineNumber { get; set; }

    [JsonPropertyName("desc")]
    public string Desc { get; set; } = string.Empty;

    [JsonPropertyName("qty")]
    public int Qty { get; set; }

    [JsonPropertyName("parts_num")]
    public string PartsNum { get; set; } = string.Empty;

    [JsonPropertyName("clean_pn")]
    public string CleanPn { get; set; } = string.Empty;
}
