/*
 * Reads and writes string settings under one subkey of HKEY_LOCAL_MACHINE. It creates and keeps a
 * machine id, and turns raw values into a retention day count and an auto-update flag with
 * defaults. Writing usually needs administrator rights, which IsAdministrator checks.
 */
using System.Security.Principal;
using Microsoft.Win32;

namespace InventoryService.Services;

public static class RegistryService
{
    private const string RegistryKeyPath = @"SOFTWARE\ZenbeVo\InventoryService";
    public const int DefaultRetentionDays = 90;

    /// <summary>
    /// True when the current Windows identity is in the built-in Administrators role; under UAC
    /// that means an elevated process.
    /// </summary>
    public static bool IsAdministrator()
    {
        using var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    public static void SaveValue(string keyName, string value)
    {
        try
        {
            // CreateSubKey opens the key for writing and creates it if it is missing. A failure is
            // logged and rethrown so the caller sees it.
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath))
            {
                key?.SetValue(keyName, value);
            }
        }
        catch (Exception ex)
        {
            AppLogger.Error("Failed to save to HKLM registry: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// A missing key or value gives an empty string, and other value kinds come back through
    /// ToString.
    /// </summary>
    public static string ReadValue(string keyName)
    {
        using (var key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
        {
            var val = key?.GetValue(keyName);
            return val?.ToString() ?? "";
        }
    }

    /// <summary>
    /// On the first call it makes a hyphenated GUID and saves it, so later calls return the same
    /// id. It throws if the save fails.
    /// </summary>
    public static string ReadMachineId()
    {
        var machineId = ReadValue("MachineId");
        if (!string.IsNullOrWhiteSpace(machineId))
        {
            return machineId;
        }

        machineId = Guid.NewGuid().ToString("D");
        SaveValue("MachineId", machineId);
        return machineId;
    }

    /// <summary>
    /// A missing value is ignored. Errors are logged and swallowed, unlike in SaveValue.
    /// </summary>
    public static void DeleteValue(string keyName)
    {
        try
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath, true))
            {
                key?.DeleteValue(keyName, throwOnMissingValue: false);
            }
        }
        catch (Exception ex)
        {
            AppLogger.Error("Failed to delete from HKLM registry: " + ex.Message);
        }
    }

    /// <summary>
    /// Parsed values are clamped into 1..365, so 0 gives 1 and 500 gives 365. A missing or
    /// unparsable value gives 90.
    /// </summary>
    public static int GetRetentionDaysFromRegistry()
    {
        try
        {
            var val = ReadValue("RetentionDays");
            if (int.TryParse(val, out int days))
            {
                return Math.Clamp(days, 1, 365);
            }
        }
        catch { }
        return DefaultRetentionDays;
    }

    public static bool GetAutoUpdateEnabledFromRegistry()
    {
        var val = ReadValue("AutoUpdateEnabled");
        if (string.IsNullOrWhiteSpace(val)) return true; // Default to true
        // Only "1" or "true" in any case turns it on; any other non-blank value, such as "yes",
        // turns it off.
        return val == "1" || val.Equals("true", StringComparison.OrdinalIgnoreCase);
    }
}
