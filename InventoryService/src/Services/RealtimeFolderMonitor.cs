/*
 * Watches folders for .env, .lin, .veh and .ad1 files and groups them by a shared base name. When
 * every file in a group exists and can be opened exclusively, it raises OnFileGroupReadyAsync with
 * the .lin path. Watcher events record a group key with a timestamp in _pendingFiles. A one-second
 * timer takes out keys that have been quiet for longer than the debounce delay and checks each
 * group on the thread pool. A group that is incomplete or locked goes back into _pendingFiles, and
 * _retryCounts tracks how often until the group is dropped.
 */
using System.Collections.Concurrent;

namespace InventoryService.Services;

public class RealtimeFolderMonitor : IDisposable
{
    private readonly ConcurrentBag<FileSystemWatcher> _watchers = new();
    /// <summary>
    /// The key is the folder joined with the base name, compared without regard to case. The value
    /// is the UTC time of the last event, so a burst of writes counts as one.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _pendingFiles = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Counts how many times each group has been put back in the queue. The entry is removed when
    /// the group is handed on or dropped.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _retryCounts = new(StringComparer.OrdinalIgnoreCase);
    private readonly TimeSpan _debounceDelay = TimeSpan.FromSeconds(3);
    private readonly Timer _processTimer;
    /// <summary>
    /// Retries 0 through 10 each get a check, so a group gets 11 checks, each at least 3 s apart,
    /// before it is dropped.
    /// </summary>
    private const int MaxRetries = 10;

    /// <summary>
    /// Receives the .lin path of a complete group. A handler's exception is logged and not passed
    /// on.
    /// </summary>
    public event Func<string, Task>? OnFileGroupReadyAsync;

    public RealtimeFolderMonitor(IEnumerable<string> folders)
    {
        foreach (var folder in folders)
        {
            // A folder that doesn't exist at construction is skipped and is never watched later.
            if (!Directory.Exists(folder)) continue;

            var watcher = new FileSystemWatcher(folder)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                EnableRaisingEvents = true
            };

            watcher.Changed += OnFileEvent;
            watcher.Created += OnFileEvent;
            watcher.Renamed += OnFileEvent;

            _watchers.Add(watcher);
            AppLogger.Info($"Realtime monitor attached to folder: {folder}");
        }

        // Starts after the watchers exist; the first tick comes after 1000 ms and it repeats every
        // 1000 ms.
        _processTimer = new Timer(ProcessPendingFiles, null, 1000, 1000);
    }

    private void OnFileEvent(object sender, FileSystemEventArgs e)
    {
        if (e.Name == null) return;

        // Lower-casing lets upper-case extensions such as .LIN pass the filter.
        var ext = Path.GetExtension(e.Name).ToLower();
        if (ext != ".env" && ext != ".lin" && ext != ".veh" && ext != ".ad1")
        {
            return;
        }
        
        var folderPath = Path.GetDirectoryName(e.FullPath) ?? "";
        var nameWithoutExt = Path.GetFileNameWithoutExtension(e.Name);
        
        string? baseName = null;
        
        if (ext == ".env")
        {
            baseName = nameWithoutExt;
        }
        else
        {
            try
            {
                // Picks the longest .env name that this file's name starts with, ignoring case.
                // With A.env and AB.env present, AB1.veh maps to AB. The folder is scanned again
                // on every non-.env event.
                baseName = Directory.GetFiles(folderPath, "*.env")
                    .Select(f => Path.GetFileNameWithoutExtension(f))
                    .Where(envName => nameWithoutExt.StartsWith(envName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(envName => envName.Length)
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                AppLogger.Error($"Error scanning for .ENV files in {folderPath}", ex);
            }
            
            // A .lin with no matching .env uses its own name as the base; an unmatched .veh or
            // .ad1 is ignored.
            if (baseName == null)
            {
                if (ext == ".lin")
                {
                    baseName = nameWithoutExt;
                }
                else
                {
                    return;
                }
            }
        }

        var key = Path.Combine(folderPath, baseName);
        // Resetting the timestamp on each event restarts the debounce window for the group.
        _pendingFiles.AddOrUpdate(key, DateTime.UtcNow, (_, _) => DateTime.UtcNow);
    }

    private void ProcessPendingFiles(object? state)
    {
        var now = DateTime.UtcNow;
        foreach (var kvp in _pendingFiles)
        {
            var basePath = kvp.Key;
            var lastModified = kvp.Value;

            if ((now - lastModified) > _debounceDelay)
            {
                // Only the caller that wins TryRemove starts an evaluation, so overlapping timer
                // ticks can't check the same group twice.
                if (_pendingFiles.TryRemove(basePath, out _))
                {
                    // Runs on the thread pool so a slow check or handler doesn't hold up the timer
                    // callback.
                    _ = Task.Run(() => EvaluateAndProcessFileGroup(basePath));
                }
            }
        }
    }

    private async Task EvaluateAndProcessFileGroup(string basePath)
    {
        var folder = Path.GetDirectoryName(basePath) ?? "";
        var filename = Path.GetFileName(basePath);

        var envFile = Directory.GetFiles(folder, $"{filename}.env").FirstOrDefault()
                   ?? Directory.GetFiles(folder, $"{filename}.ENV").FirstOrDefault();

        // .lin, .veh and .ad1 take a wildcard so suffixed names match; if several match, the first
        // returned is used.
        var linFile = Directory.GetFiles(folder, $"{filename}*.lin").FirstOrDefault()
                   ?? Directory.GetFiles(folder, $"{filename}*.LIN").FirstOrDefault();

        var vehFile = Directory.GetFiles(folder, $"{filename}*.VEH").FirstOrDefault()
                   ?? Directory.GetFiles(folder, $"{filename}*.veh").FirstOrDefault();

        var ad1File = Directory.GetFiles(folder, $"{filename}*.AD1").FirstOrDefault()
                   ?? Directory.GetFiles(folder, $"{filename}*.ad1").FirstOrDefault();

        var retries = _retryCounts.GetValueOrDefault(basePath, 0);

        if (string.IsNullOrEmpty(envFile) || string.IsNullOrEmpty(linFile) || string.IsNullOrEmpty(vehFile) || string.IsNullOrEmpty(ad1File))
        {
            // Logs only on the first miss, so the retries don't repeat the message.
            if (retries == 0) AppLogger.Info($"[Realtime] Group {filename} identified. Waiting for all files...");
            
            if (retries < MaxRetries)
            {
                _retryCounts[basePath] = retries + 1;
                // The group goes back with a fresh time and waits another debounce window. TryAdd
                // keeps a newer timestamp if an event came in meanwhile.
                _pendingFiles.TryAdd(basePath, DateTime.UtcNow);
            }
            else
            {
                _retryCounts.TryRemove(basePath, out _);
                AppLogger.Info($"[Realtime] Group {filename} dropped after {MaxRetries} retries. Missing: {(string.IsNullOrEmpty(envFile) ? ".ENV " : "")}{(string.IsNullOrEmpty(linFile) ? ".LIN " : "")}{(string.IsNullOrEmpty(vehFile) ? ".VEH " : "")}{(string.IsNullOrEmpty(ad1File) ? ".AD1 " : "")}");
            }
            return;
        }

        AppLogger.Info($"[Realtime] Group {filename} complete. (ENV: {Path.GetFileName(envFile)}, LIN: {Path.GetFileName(linFile)}, VEH: {Path.GetFileName(vehFile)}, AD1: {Path.GetFileName(ad1File)})");

        // Opens each file without sharing, so a file still being written counts as not ready. The
        // .env file is not checked here.
        if (!IsFileReady(linFile) || !IsFileReady(vehFile) || !IsFileReady(ad1File))
        {
            if (retries < MaxRetries)
            {
                _retryCounts[basePath] = retries + 1;
                _pendingFiles.TryAdd(basePath, DateTime.UtcNow);
            }
            else
            {
                _retryCounts.TryRemove(basePath, out _);
                AppLogger.Info($"[Realtime] Group {filename} dropped after {MaxRetries} retries (file locked).");
            }
            return;
        }

        // Clearing the count before the handler runs means a later event for the same base starts
        // again from zero retries.
        _retryCounts.TryRemove(basePath, out _);

        if (OnFileGroupReadyAsync != null)
        {
            try
            {
                await OnFileGroupReadyAsync(linFile);
            }
            catch (Exception ex)
            {
                AppLogger.Error($"Realtime upload failed for {linFile}", ex);
            }
        }
    }

    /// <summary>
    /// Returns true only when the file opens with no sharing and is not empty. An IOException, such
    /// as a lock, gives false.
    /// </summary>
    private bool IsFileReady(string filePath)
    {
        try
        {
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                return stream.Length > 0;
            }
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Stops the timer first so no new checks start, then releases every watcher.
    /// </summary>
    public void Dispose()
    {
        _processTimer?.Dispose();
        foreach (var watcher in _watchers)
        {
            watcher.Dispose();
        }
    }
}
