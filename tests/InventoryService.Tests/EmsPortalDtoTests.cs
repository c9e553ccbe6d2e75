using System.Text.Json;
using InventoryService.Models;
using InventoryService.Services;
using Xunit;

namespace InventoryService.Tests;

/// <summary>
/// The detail window parses the portal's snake_case detail and payload with these options.
/// </summary>
public sealed class EmsPortalDtoTests
{
    /// <summary>
    /// No naming policy is set. Matching "match_result" to MatchResult therefore depends on the
    /// DTOs' own mapping, not on these options.
    /// </summary>
    private static readonly JsonSerializerOptions WindowOptions = new() { PropertyNameCaseInsensitive = true };

    [Fact]
    public void DetailAndPayload_ParseFromSnakeCase()
    {
        // In this data, the parts key "1" matches line_number 1 in the payload, pn_mapping is
        // keyed by the clean_pn "AB12", and vendor_id 3 appears as the vendors key "3".
        const string detail = """
            {"parts":{"1":{"match_result":[{"parts_number":"AB-12","clean_pn":"AB12","qty":2,"client_id":"c1","inventory_source":"SHOP","inventory_id":5,"pn_id":9,"parts_names":["Bumper"],"list_price":10.5,"cost":4.25,"location":"A1"}],
                           "vendor_parts":[{"parts_number":"AB-12","vendor_id":3}]}},
             "pn_mapping":{"AB12":{"id":9}},
             "clients":{"c1":{"client_name":"Body Shop","contact_person":"Ann","contact_number":"555"}},
             "vendors":{"3":{"vendor_name":"Parts Co","contact_person":"","contact_number":"777"}},
             "direct_invoice":["SHOP"],
             "inventory_with_picture":{"1":[5]}}
            """;
        // clean_pn "AB12" is "AB-12" with the dash removed, the same key used in pn_mapping.
        const string payload = """{"parts_item_list":[{"line_number":1,"desc":"Front bumper","qty":2,"parts_num":"AB-12","clean_pn":"AB12"}]}""";

        var dto = JsonSerializer.Deserialize<EmsPartsMatchDto>(detail, WindowOptions)!;
        var vehicle = JsonSerializer.Deserialize<EmsVehicleDto>(payload, WindowOptions)!;

        var row = Assert.Single(dto.Parts!["1"].MatchResult!);
        Assert.Equal(("AB-12", 2, "c1", 5L, 9L, 10.5, 4.25, "A1"),
            (row.PartsNumber, row.Qty, row.ClientId, row.InventoryId, row.PnId, row.ListPrice, row.Cost, row.Location));
        Assert.Equal("Bumper", Assert.Single(row.PartsNames!));
        Assert.Equal(3, Assert.Single(dto.Parts["1"].VendorParts!).VendorId);
        Assert.Equal(9, dto.PnMapping!["AB12"].Id);
        Assert.Equal("Body Shop", dto.Clients["c1"].ClientName);
        Assert.Equal("777", dto.Vendors["3"].ContactNumber);
        Assert.Equal("SHOP", Assert.Single(dto.DirectInvoice));
        Assert.Equal(5, Assert.Single(dto.InventoryWithPicture!["1"]));
        var line = Assert.Single(vehicle.PartsItemList!);
        Assert.Equal((1, "Front bumper", 2, "AB-12", "AB12"), (line.LineNumber, line.Desc, line.Qty, line.PartsNum, line.CleanPn));
    }

    [Theory]
    [InlineData("ab-12 3", "AB123")]
    [InlineData(null, "")]
    public void CleanPn_KeepsLettersAndDigitsUpperCased(string? partNumber, string expected)
    {
        Assert.Equal(expected, PartUtils.CleanPn(partNumber));
    }
}
