using System.Windows;

namespace InventoryService.Services;

/// <summary>
/// Gives each window type back the size, position and state it had when its last window closed.
/// Kept in memory for the app's run.
/// </summary>
public static class WindowStateManager
{
    private static readonly Dictionary<Type, (Rect Bounds, WindowState State)> States = new();

    public static void Attach(Window window)
    {
        if (States.TryGetValue(window.GetType(), out var saved))
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = saved.Bounds.Left;
            window.Top = saved.Bounds.Top;
            window.Width = saved.Bounds.Width;
            window.Height = saved.Bounds.Height;
            window.WindowState = saved.State;
        }

        // RestoreBounds holds the normal size and position even while the window is maximized.
        window.Closing += (_, _) => States[window.GetType()] = (window.RestoreBounds, window.WindowState);
    }
}
