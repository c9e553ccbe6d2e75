namespace InventoryService.Services;

/// <summary>
/// Writes one line per call to standard output: local time, level and message.
/// </summary>
public static class AppLogger
{
    public static void Info(string message) => Write("INFO", message);

    public static void Warning(string message) => Write("WARN", message);

    public static void Error(string message) => Write("ERROR", message);

    public static void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");

    private static void Write(string level, string message)
    {
        Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}");
    }
}
