// Stand-in for the Windows registry (Microsoft.Win32.Registry and RegistryKey), compiled into
// InventoryService only where the build is not on Windows. Keys and their string values are kept
// in one JSON file under the common application data folder, read on every call, so a second run
// and the other program see what was written.
using System.Text.Json;

namespace Microsoft.Win32;

internal static class Registry
{
    public static readonly RegistryKey LocalMachine = new("");
}

internal sealed class RegistryKey : IDisposable
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "WindowsRegistry",
        "LocalMachine.json");

    private readonly string _path;

    internal RegistryKey(string path)
    {
        _path = path;
    }

    public RegistryKey CreateSubKey(string subkey)
    {
        var path = Combine(subkey);
        Update(keys => keys.TryAdd(path, new Dictionary<string, string>()));
        return new RegistryKey(path);
    }

    public RegistryKey? OpenSubKey(string name) => OpenSubKey(name, false);

    public RegistryKey? OpenSubKey(string name, bool writable)
    {
        var path = Combine(name);
        return Load().ContainsKey(path) ? new RegistryKey(path) : null;
    }

    public object? GetValue(string name)
    {
        return Load().TryGetValue(_path, out var values) && values.TryGetValue(name, out var value) ? value : null;
    }

    public void SetValue(string name, object value)
    {
        Update(keys => keys[_path][name] = value.ToString() ?? "");
    }

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        Update(keys =>
        {
            if (!keys[_path].Remove(name) && throwOnMissingValue)
            {
                throw new ArgumentException($"No value named {name} exists.");
            }
        });
    }

    public void Dispose()
    {
    }

    private string Combine(string name) => _path.Length == 0 ? name : _path + "\\" + name;

    private static Dictionary<string, Dictionary<string, string>> Load()
    {
        return File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath)) ?? new()
            : new();
    }

    private static void Update(Action<Dictionary<string, Dictionary<string, string>>> change)
    {
        var keys = Load();
        change(keys);
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(keys, new JsonSerializerOptions { WriteIndented = true }));
    }
}
