using System.Windows;
using InventoryService.Services;

namespace InventoryService.Views;

/// <summary>Single-row entry in the match detail ListView: one match or vendor row of a part line.</summary>
public class MatchDetailItem
{
    public bool IsDirect { get; set; }
    public bool HasPhoto { get; set; }
    public long? InventoryId { get; set; }
    public long? PnId { get; set; }
    public string PartNumber { get; set; } = string.Empty;
    public string PartDescription { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Contact { get; set; } = string.Empty;
    public int Qty { get; set; }
    public double Price { get; set; }
    public double Cost { get; set; }
    public string Location { get; set; } = string.Empty;
}

public partial class MatchDetailWindow : Window
{
    /// <summary>
    /// qty only fills the header label, as "Qty: 2"; each row shows its own Qty.
    /// </summary>
    public MatchDetailWindow(string partNumber, string description, List<MatchDetailItem> matchDetails,
        string vin, string fileName, int qty)
    {
        InitializeComponent();
        // Runs after InitializeComponent, so a saved size and position override those set in the
        // XAML.
        WindowStateManager.Attach(this);
        txtPartNumber.Text = partNumber;
        txtDescription.Text = description;
        txtQty.Text = $"Qty: {qty}";
        txtVin.Text = vin;
        txtFile.Text = fileName;
        // Bound as given. A plain List raises no change events, so rows added after opening do not
        // appear.
        MatchesListView.ItemsSource = matchDetails;
    }
}
