/*
 * Lists received inventory match notifications, newest received first, and opens the detail window
 * for a row's upload on double-click. The rows are built once in the constructor, so the list does
 * not change while the window is open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using InventoryService.Models;
using InventoryService.Services;

namespace InventoryService.Views;

public partial class InventoryResultsWindow : Window
{
    private sealed class InventoryResultRow
    {
        public long Id { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string EstimateFile { get; set; } = string.Empty;
        public string Vin { get; set; } = string.Empty;
        public string VehicleInfo { get; set; } = string.Empty;
    }

    public InventoryResultsWindow(IReadOnlyList<InventoryMatchNotification> notifications)
    {
        InitializeComponent();
        WindowStateManager.Attach(this);
        // UpdatedAt shows CreatedAt in local time, falling back to ReceivedAt when CreatedAt is
        // the default value; the sort order still uses ReceivedAt.
        ResultsListView.ItemsSource = notifications
            .OrderByDescending(n => n.ReceivedAt)
            .Select(n => new InventoryResultRow
            {
                Id = n.UploadId,
                UpdatedAt = (n.CreatedAt == default(DateTimeOffset) ? n.ReceivedAt : n.CreatedAt).LocalDateTime,
                EstimateFile = n.EstimateFile,
                Vin = n.Vin,
                VehicleInfo = $"{n.MatchedPartsCount} matched parts"
            })
            .ToList();
    }

    private void ResultsListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The cast relies on the item source holding only InventoryResultRow objects, as set in
        // the constructor.
        if (this.ResultsListView.SelectedItem != null)
        {
            // The row's upload id is what the detail window fetches by; the loadFromPortal flag
            // is not read by the detail window.
            var detailScreen = new InventoryResultDetailWindow(((InventoryResultRow)this.ResultsListView.SelectedItem).Id, loadFromPortal: true);
            detailScreen.Owner = this;
            detailScreen.ShowDialog();
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
