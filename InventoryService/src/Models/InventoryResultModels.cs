/*
 * Defines the response shapes for searching and viewing inventory results, and two Entity
 * Framework table mappings: a result row and its part rows. The detail response inherits every
 * summary field and adds the detail, upload payload and error text. Each part row points back to
 * its result through EmsInventoryResultId, and the result's Parts collection is the other side of
 * that one-to-many link.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace InventoryService.Models;

public sealed class InventoryResultSearchResponse
{
    public List<InventoryResultSummary> Results { get; set; } = new();
    public bool Limited { get; set; }
}

public sealed class InventoryResultDetailResponse : InventoryResultSummary
{
    public string Detail { get; set; } = string.Empty;
    public string UploadPayload { get; set; } = string.Empty;
    public string ErrorMessage { get; set; } = string.Empty;
}

[Table("ems_inventory_result")]
public class EmsInventoryResult
{
    /// <summary>
    /// The database assigns Id on insert, so a new row is added with Id left at zero.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    public long Id { get; set; }
    
    [Column("updated_at")]
    public DateTime UpdatedAt { get; set; }
    
    [Column("is_match_found")]
    public bool IsMatchFound { get; set; }
    
    [Column("is_success")]
    public bool IsSuccess { get; set; }

    [Column("estimate_file")]
    public string EstimateFile { get; set; } = string.Empty;
    
    [Column("year")]
    public string Year { get; set; } = string.Empty;
    
    [Column("make")]
    public string Make { get; set; } = string.Empty;
    
    [Column("model")]
    public string Model { get; set; } = string.Empty;

    [Column("vin")]
    public string Vin { get; set; } = string.Empty;

    [Column("detail")]
    public string Detail { get; set; } = string.Empty;

    [Column("upload_payload")]
    public string UploadPayload { get; set; } = string.Empty;
    
    [Column("error_message")]
    public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>
    /// Starts as an empty list, so parts can be added to a new result with no null check; virtual
    /// lets Entity Framework proxies load it lazily when that feature is turned on.
    /// </summary>
    public virtual ICollection<EmsInventoryResultPart> Parts { get; set; } = new List<EmsInventoryResultPart>();
}

[Table("ems_inventory_result_parts")]
public class EmsInventoryResultPart
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    public long Id { get; set; }
    
    [Column("ems_inventory_result_id")]
    public long EmsInventoryResultId { get; set; }

    /// <summary>
    /// PnId and InventoryId are NotMapped, so they exist only in memory and are never saved to or
    /// loaded from the table.
    /// </summary>
    [NotMapped]
    public long? PnId { get; set; }
    
    [NotMapped]
    public long? InventoryId { get; set; }

    /// <summary>
    /// Nullable, so a part can be stored with no price.
    /// </summary>
    [Column("price")]
    public double? Price { get; set; }

    [Column("parts_number")]
    public string PartsNumber { get; set; } = string.Empty;

    [Column("description")]
    public string Description { get; set; } = string.Empty;

    [Column("source")]
    public string? Source { get; set; }

    /// <summary>
    /// Ties this navigation to EmsInventoryResultId; null! only silences the nullable warning, and
    /// Entity Framework fills the value when it loads the row.
    /// </summary>
    [ForeignKey("EmsInventoryResultId")]
    public virtual EmsInventoryResult EmsInventoryResult { get; set; } = null!;
}
