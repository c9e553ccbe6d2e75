// Stand-in for the Windows user's identity and role (WindowsIdentity, WindowsPrincipal,
// WindowsBuiltInRole), compiled into InventoryService only where the build is not on Windows.
// The administrator role is held only by a process running as root.
namespace System.Security.Principal;

internal enum WindowsBuiltInRole
{
    Administrator
}

internal sealed class WindowsIdentity : IDisposable
{
    public static WindowsIdentity GetCurrent() => new();

    public void Dispose()
    {
    }
}

internal sealed class WindowsPrincipal
{
    public WindowsPrincipal(WindowsIdentity identity)
    {
    }

    public bool IsInRole(WindowsBuiltInRole role)
    {
        return role == WindowsBuiltInRole.Administrator && Environment.IsPrivilegedProcess;
    }
}
