using System.Windows;
using InventoryService.Services;
using InventoryService.Views;
using Microsoft.Extensions.Configuration;

namespace InventoryService;

/// <summary>
/// The views' start: reads the service's appsettings.json and opens the unseen notifications.
/// </summary>
public partial class App : Application
{
    public IConfiguration? Configuration { get; private set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json")
            .Build();

        new InventoryResultsWindow(new InventoryNotificationStore().Snapshot()).Show();
    }
}
