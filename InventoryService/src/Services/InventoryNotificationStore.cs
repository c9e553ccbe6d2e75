/*
 * Keeps at most 100 inventory match notifications as indented JSON in a file under the common
 * application data folder. Every read and write runs inside WithFileLock, so a read-modify-write
 * from one caller, including another process, never interleaves with another. Writes go to a
 * temporary file that then replaces the main one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using InventoryService.Data;
using InventoryService.Models;

namespace InventoryService.Services;

public sealed class InventoryNotificationStore
{
    /// <summary>
    /// Add keeps only this many of the newest entries, so adding a 101st entry drops the oldest.
    /// </summary>
    private const int MaxItems = 100;

    private readonly string _filePath;

    public InventoryNotificationStore()
    {
        var directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "ZenbeVo",
            "InventoryService");

        Directory.CreateDirectory(directory);
        _filePath = Path.Combine(directory, "unseen-inventory-notifications.json");
    }

    public IReadOnlyList<InventoryMatchNotification> Snapshot()
    {
        return WithFileLock(() => ReadItemsUnsafe()
            .OrderByDescending(i => i.ReceivedAt)
            .ToList());
    }

    public void Add(InventoryMatchNotification notification)
    {
        WithFileLock(() =>
        {
            // The timestamp set here overwrites any value the caller supplied, and it decides both
            // the ordering and which entries survive the cap.
            notification.ReceivedAt = DateTimeOffset.UtcNow;

            var items = ReadItemsUnsafe();
            // An entry with the same UploadId is replaced rather than duplicated, so a repeated
            // notification moves to the newest position.
            items.RemoveAll(i => i.UploadId == notification.UploadId);
            items.Add(notification);

            // Entries are ranked newest first to apply the cap, then stored oldest first.
            items = items
                .OrderByDescending(i => i.ReceivedAt)
                .Take(MaxItems)
                .OrderBy(i => i.ReceivedAt)
                .ToList();

            WriteItemsUnsafe(items);
        });
    }

    /// <summary>
    /// Writes an empty list rather than deleting the file, so later reads see an empty array.
    /// </summary>
    public void Clear()
    {
        WithFileLock(() =>
        {
            WriteItemsUnsafe(new List<InventoryMatchNotification>());
        });
    }

    /// <summary>
    /// The caller must already hold the file lock. A missing file or whitespace-only content reads
    /// as an empty list, while malformed JSON throws.
    /// </summary>
    private List<InventoryMatchNotification> ReadItemsUnsafe()
    {
        if (!File.Exists(_filePath))
        {
            return new List<InventoryMatchNotification>();
        }

        var json = File.ReadAllText(_filePath);
        if (string.IsNullOrWhiteSpace(json))
        {
            return new List<InventoryMatchNotification>();
        }

        return JsonSerializer.Deserialize<List<InventoryMatchNotification>>(json)
            ?? new List<InventoryMatchNotification>();
    }

    private void WriteItemsUnsafe(List<InventoryMatchNotification> items)
    {
        // The full JSON is written to a side file first, then moved over the main file in one
        // step, so the main file is only replaced by a complete copy.
        var tempPath = _filePath + ".tmp";
        var json = JsonSerializer.Serialize(items, JsonOptions);

        File.WriteAllText(tempPath, json);
        File.Move(tempPath, _filePath, overwrite: true);
    }

    /// <summary>
    /// Opening the lock file with FileShare.None throws IOException while another handle holds it.
    /// Up to 10 attempts are made with 50 ms between them, about 450 ms of sleeping at worst, and
    /// the last attempt's exception propagates. The lock lasts until the stream is disposed after
    /// action returns, and an IOException from action itself is caught too, so action can run
    /// again.
    /// </summary>
    private T WithFileLock<T>(Func<T> action)
    {
        var lockPath = _filePath + ".lock";
        Directory.CreateDirectory(Path.GetDirectoryName(lockPath)!);

        const int maxAttempts = 10;

        for (var attempt = 0; attempt < maxAttempts; attempt++)
        {
            try
            {
                using var stream = new FileStream(
                    lockPath,
                    FileMode.OpenOrCreate,
                    FileAccess.ReadWrite,
                    FileShare.None);

                return action();
            }
            catch (IOException) when (attempt < maxAttempts - 1)
            {
                Thread.Sleep(50);
            }
        }

        using var fallbackStream = new FileStream(
            lockPath,
            FileMode.OpenOrCreate,
            FileAccess.ReadWrite,
            FileShare.None);

        return action();
    }

    private void WithFileLock(Action action)
    {
        WithFileLock<bool>(() =>
        {
            action();
            return true;
        });
    }

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };
}
