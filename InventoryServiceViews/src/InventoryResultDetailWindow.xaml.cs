/*
 * Shows the per-line parts results of one inventory upload and opens a per-line match breakdown on
 * double-click. The constructor starts an asynchronous fetch of the upload's detail record.
 * LoadDetailsFromPayload then fills the header, deserializes the portal response into _dto, and
 * reads the original upload payload into per-line lookups keyed by estimate line number. Summary
 * rows come from _dto.Parts, with quantity and description taken from those lookups. The
 * double-click handler reads the same _dto and lookups again to build MatchDetailItem rows, so it
 * depends on the load having completed; until then _dto is null and a double-click does nothing.
 */
using InventoryService.Models;
using InventoryService.Services;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;

namespace InventoryService.Views;

/// <summary>Single-row entry in the parts summary ListView.</summary>
public class PartsSummaryItem
{
    /// <summary>
    /// Estimate line number; also the string key used to find this row again in _dto.Parts and in
    /// the picture lookup.
    /// </summary>
    public int LineNumber { get; set; }
    public string PartsNumber { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Sum of the match-result and vendor-part entries for the line.
    /// </summary>
    public int MatchCount { get; set; }
    public int Qty { get; set; }
}

public partial class InventoryResultDetailWindow : Window
{
    private readonly long _uploadId;
    /// <summary>
    /// Deserialized portal response; null until the fetch completes, or when the detail text is
    /// blank.
    /// </summary>
    private EmsPartsMatchDto? _dto;
    private string _vin = "";
    private string _fileName = "";
    private List<PartsSummaryItem> _summaryItems = new();
    /// <summary>
    /// The four lookups below are keyed by estimate line number and filled from the upload payload;
    /// if the payload repeats a line number, the last item's values are kept.
    /// </summary>
    private Dictionary<int, string> _lineDescriptions = new();
    private Dictionary<int, int> _lineQtys = new();
    private Dictionary<int, string> _linePartNumbers = new();
    private Dictionary<int, string> _lineCleanPns = new();

    /// <summary>
    /// The load is started without awaiting, so the window can appear before its list is filled.
    /// </summary>
    public InventoryResultDetailWindow(long uploadId, bool loadFromPortal)
    {
        InitializeComponent();
        WindowStateManager.Attach(this);
        _uploadId = uploadId;
        LoadDetails();
    }

    /// <summary>
    /// Declared async void so the constructor can start it; every exception, including a missing
    /// configuration or a failed fetch, is caught here and shown in a message box.
    /// </summary>
    private async void LoadDetails()
    {
        try
        {
            var cloudService = new CloudSyncService(((App)Application.Current).Configuration
                ?? throw new InvalidOperationException("Application configuration is not available."));
            var detail = await cloudService.GetInventoryResultDetailAsync(_uploadId);
            // A null detail leaves the window empty without any message.
            if (detail == null) return;

            LoadDetailsFromPayload(detail.EstimateFile, detail.Vin, detail.Year, detail.Make, detail.Model,
                detail.Detail, detail.UploadPayload);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Failed to load details: " + ex.Message);
        }
    }

    /// <summary>
    /// Order matters: _dto must be parsed before the payload loop because the PnMapping branch is
    /// chosen from it, and both must be in place before the summary is built.
    /// </summary>
    private void LoadDetailsFromPayload(string? estimateFile, string vin, string? year, string? make, string? model,
        string? detail, string? uploadPayload)
    {
        // Header info
        txtFile.Text    = estimateFile;
        txtVin.Text     = vin;
        _vin            = vin ?? "";
        _fileName       = estimateFile ?? "";
        // Blank parts leave inner spaces, e.g. year 2019, make null and model Civic give "2019
        // Civic"; Trim only strips the ends.
        txtVehicle.Text = $"{year} {make} {model}".Trim();

        // Parse the portal response (what the portal returned once processing completed).
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        if (!string.IsNullOrWhiteSpace(detail))
            _dto = JsonSerializer.Deserialize<EmsPartsMatchDto>(detail, options);

        // Use durable upload_payload as the sole source of truth for qty + description.
        // detail only gives us part numbers (PnId); payload gives us per-line qty & desc.
        var lineQtys = new Dictionary<long, int>();   // PnId -> qty from payload
        _lineDescriptions.Clear();
        if (!string.IsNullOrWhiteSpace(uploadPayload))
        {
            // Malformed JSON here or in the detail text throws, and LoadDetails shows the error in
            // its message box; the list is left unfilled.
            var payloadDto = JsonSerializer.Deserialize<EmsVehicleDto>(uploadPayload, options);
            if (payloadDto?.PartsItemList != null)
            {
                // Use EmsPartsMatchDto's PnMapping to resolve line_number → pn_id
                if (_dto?.PnMapping != null)
                {
                    foreach (var item in payloadDto.PartsItemList)
                    {
                        _lineDescriptions[item.LineNumber] = item.Desc;
                        _lineQtys[item.LineNumber] = item.Qty;
                        _linePartNumbers[item.LineNumber] = item.PartsNum;
                        _lineCleanPns[item.LineNumber] = item.CleanPn;
                        // PnMapping is looked up by cleaned part number: the payload's CleanPn
                        // when present, otherwise PartUtils.CleanPn applied to the raw part
                        // number.
                        string key = item.CleanPn;
                        if (string.IsNullOrWhiteSpace(key))
                            key = PartUtils.CleanPn(item.PartsNum);
                        if (_dto.PnMapping.TryGetValue(key, out var pkPn) && pkPn.Id.HasValue)
                        {
                            long pnId = pkPn.Id.Value;
                            // Quantities of lines that map to the same PnId are summed, e.g. two
                            // lines with Qty 2 and 3 on one PnId give 5.
                            lineQtys[pnId] = lineQtys.TryGetValue(pnId, out var existing) ? existing + item.Qty : item.Qty;
                        }
                    }
                }
                else
                {
                    // Fallback: no PnMapping from portal, just capture line descriptions and qty by part number
                    foreach (var item in payloadDto.PartsItemList)
                    {
                        _lineDescriptions[item.LineNumber] = item.Desc;
                        _lineQtys[item.LineNumber] = item.Qty;
                        _linePartNumbers[item.LineNumber] = item.PartsNum;
                        _lineCleanPns[item.LineNumber] = item.CleanPn;
                    }
                }
            }
        }

        // Build summary from parts dictionary keyed by line number
        if (_dto?.Parts == null) return;

        var items = new List<PartsSummaryItem>();
        foreach (var entry in _dto.Parts)
        {
            // Parts keys are strings; a key that is not an integer, e.g. "A1", is skipped, so that
            // entry never gets a row.
            if (!int.TryParse(entry.Key, out var lineNumber)) continue;
            var info = entry.Value;

            // Resolve part number and description.
            string partNumber = "";
            // The part number prefers the first match result, then the first vendor part, taking
            // PartsNumber before CleanPn. When neither yields text, the raw payload part number is
            // used when the row is added.
            _lineDescriptions.TryGetValue(lineNumber, out var desc);
            // Use part_number or clean_pn from match/vendor results.
            if (info.MatchResult != null && info.MatchResult.Count > 0)
                partNumber = info.MatchResult[0].PartsNumber ?? info.MatchResult[0].CleanPn ?? "";
            else if (info.VendorParts != null && info.VendorParts.Count > 0)
                partNumber = info.VendorParts[0].PartsNumber ?? info.VendorParts[0].CleanPn ?? "";

            // E.g. two match results and one vendor part give 3.
            int matchCount = (info.MatchResult?.Count ?? 0) + (info.VendorParts?.Count ?? 0);

            // Resolve Qty — fallback to match/vendor results when payload line doesn't exist.
            int qty = _lineQtys.TryGetValue(lineNumber, out var pqty) ? pqty : 0;
            if (qty == 0)
            {
                // Fallback: use qty from match results or vendor parts.
                if (info.MatchResult != null && info.MatchResult.Count > 0)
                    qty = info.MatchResult[0].Qty ?? 0;
                else if (info.VendorParts != null && info.VendorParts.Count > 0)
                    qty = info.VendorParts[0].Qty ?? 0;
            }

            items.Add(new PartsSummaryItem
            {
                LineNumber = lineNumber,
                PartsNumber = !string.IsNullOrEmpty(partNumber) ? partNumber : (_linePartNumbers.TryGetValue(lineNumber, out var opn) ? opn : ""),
                Description = !string.IsNullOrEmpty(desc) ? desc : "",
                MatchCount = matchCount,
                Qty = qty
            });
        }

        // Dictionary order is not defined, so rows are sorted by line number for display.
        _summaryItems = items.OrderBy(p => p.LineNumber).ToList();
        PartsListView.ItemsSource = _summaryItems;
    }

    /// <summary>
    /// Builds one MatchDetailItem per match result and per vendor part of the selected line, then
    /// opens them in a modal MatchDetailWindow owned by this window.
    /// </summary>
    private void PartsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Double-click applies to the selected row.
        if (PartsListView.SelectedItem is not PartsSummaryItem item) return;
        if (_dto?.Parts == null) return;

        var matchDetails = new List<MatchDetailItem>();

        if (_dto.Parts.TryGetValue(item.LineNumber.ToString(), out var partInfo))
        {
            // Positive inventory rows (MatchResult = direct catalog / internal inventory only).
            if (partInfo.MatchResult != null)
            {
                foreach (var mr in partInfo.MatchResult)
                {
                    string name = "";
                    string contact = "";
                    // Client name and contact stay empty when ClientId is blank or not in the
                    // clients lookup. Contact is the number alone when no contact person is given;
                    // otherwise person and number are joined by a space.
                    if (!string.IsNullOrWhiteSpace(mr.ClientId) && _dto.Clients.TryGetValue(mr.ClientId, out var client))
                    {
                        name = client.ClientName;
                        contact = string.IsNullOrWhiteSpace(client.ContactPerson)
                            ? client.ContactNumber
                            : (client.ContactPerson + " " + client.ContactNumber).Trim();
                    }

                    string source = mr.InventorySource ?? "UNKNOWN";
                    // Reliability is aligned to the server-side `direct_invoice` list.
                    bool isDirect = _dto.DirectInvoice.Any(di => di.Equals(source, StringComparison.OrdinalIgnoreCase));
                    // The picture lookup is keyed by line number; HasPhoto is true only when the
                    // row has an inventory id and that id is in the line's list.
                    bool hasPhoto = false;

                    // inventory_with_picture dictionary exists to indicate "positive inventory" at this line, and can contain picture ids.
                    // We only mark a row as HasPhoto if its inventory_id is present in the picture ids list.
                    if (_dto.InventoryWithPicture != null &&
                        _dto.InventoryWithPicture.TryGetValue(item.LineNumber.ToString(), out var pictureIds))
                        hasPhoto = mr.InventoryId.HasValue && pictureIds.Contains(mr.InventoryId.Value);

                    // The payload description wins; otherwise the result's PartsNames are joined
                    // with commas, and if there are none the description is empty.
                    _lineDescriptions.TryGetValue(item.LineNumber, out var desc);

                    matchDetails.Add(new MatchDetailItem
                    {
                        IsDirect       = isDirect,
                        HasPhoto       = hasPhoto,
                        InventoryId    = mr.InventoryId,
                        PnId           = mr.PnId,
                        PartNumber     = mr.PartsNumber ?? mr.CleanPn ?? "",
                        PartDescription= !string.IsNullOrEmpty(desc)
                                             ? desc
                                             : mr.PartsNames != null
                                                 ? string.Join(", ", mr.PartsNames)
                                                 : "",
                        Source         = source,
                        Name           = name,
                        Contact        = contact,
                        Qty            = mr.Qty ?? 0,
                        Price          = mr.ListPrice  ?? 0,
                        Cost           = mr.Cost       ?? 0,
                        Location       = mr.Location   ?? ""
                    });
                }
            }

            // Vendor / negative-section line rows (same kind of schema as `match_result`).
            if (partInfo.VendorParts != null)
            {
                foreach (var vp in partInfo.VendorParts)
                {
                    // Vendor name and contact come from the `vendors` lookup by vendor_id.
                    string name = "";
                    string contact = "";
                    // Vendors are keyed by the vendor id as a string, so the numeric id is
                    // converted before the lookup.
                    if (vp.VendorId.HasValue && _dto.Vendors.TryGetValue(vp.VendorId.Value.ToString(), out var vendor))
                    {
                        name = vendor.VendorName;
                        contact = string.IsNullOrWhiteSpace(vendor.ContactPerson)
                            ? vendor.ContactNumber
                            : (vendor.ContactPerson + " " + vendor.ContactNumber).Trim();
                    }

                    // The DirectInvoice check uses the part's own InventorySource, defaulting to
                    // VENDOR, while the row's displayed Source is always VENDOR.
                    string source = vp.InventorySource ?? "VENDOR";
                    // Reliability is aligned to the server-side `direct_invoice` list.
                    bool isDirect = _dto.DirectInvoice.Any(di => di.Equals(source, StringComparison.OrdinalIgnoreCase));
                    bool hasPhoto = false;

                    if (_dto.InventoryWithPicture != null &&
                        _dto.InventoryWithPicture.TryGetValue(item.LineNumber.ToString(), out var pictureIds))
                        hasPhoto = vp.InventoryId.HasValue && pictureIds.Contains(vp.InventoryId.Value);

                    _lineDescriptions.TryGetValue(item.LineNumber, out var desc);

                    matchDetails.Add(new MatchDetailItem
                    {
                        IsDirect       = isDirect,
                        HasPhoto       = hasPhoto,
                        InventoryId    = vp.InventoryId,
                        PnId           = vp.PnId,
                        PartNumber     = vp.PartsNumber ?? vp.CleanPn ?? "",
                        PartDescription= !string.IsNullOrEmpty(desc)
                                             ? desc
                                             : vp.PartsNames != null
                                                 ? string.Join(", ", vp.PartsNames)
                                                 : "",
                        Source         = "VENDOR",
                        Name           = name,
                        Contact        = contact,
                        Qty            = vp.Qty      ?? 0,
                        Price          = vp.ListPrice  ?? 0,
                        Cost           = vp.Cost       ?? 0,
                        Location       = vp.Location   ?? ""
                    });
                }
            }
        }

        // Reached when the line has no entry in _dto.Parts, or when both of its lists are null or
        // empty.
        if (matchDetails.Count == 0)
        {
            MessageBox.Show("No match details found for this part.");
            return;
        }

        // The part number, description and quantity passed on come from the summary row, not from
        // any single match.
        var screen = new MatchDetailWindow(item.PartsNumber, item.Description, matchDetails, _vin, _fileName, item.Qty);
        screen.Owner = this;
        screen.ShowDialog();
    }
}
