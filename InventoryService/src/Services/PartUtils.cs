namespace InventoryService.Services;

public static class PartUtils
{
    /// <summary>
    /// Keeps only the letters and digits of a part number, upper-cased, so "ab-12 3" gives "AB123".
    /// A null part number gives an empty string.
    /// </summary>
    public static string CleanPn(string? partNumber)
    {
        return new string((partNumber ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
    }
}
