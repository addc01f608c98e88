/*
 * Stores which subaccounts of each account may manage all buyer-show material, as a JSON object
 * mapping the account id as text to a list of subaccount ids. Each change reads the whole file,
 * edits the map and rewrites it, while checks only read it.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>买家秀素材管理的端本地账号/子账号授权。写入应用根目录下的 buyer-show\permissions.json。</summary>
public static class BuyerShowPermissions
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    public static string FilePath => Path.Combine(AppPaths.RootDirectory, "buyer-show", "permissions.json");

    public static bool CanManageAll(int accountId, int subaccountId)
        => Read().TryGetValue(Key(accountId), out var ids) && ids.Contains(subaccountId);

    public static void SetCanManageAll(int accountId, int subaccountId, bool allowed)
    {
        // Unlike Read, this path lets a malformed or unreadable file throw, so a damaged file is
        // not silently overwritten by a map holding only this one change.
        var map = ReadForWrite();
        var key = Key(accountId);
        if (!map.TryGetValue(key, out var ids))
        {
            ids = [];
            map[key] = ids;
        }

        if (allowed)
        {
            // The Contains check keeps each subaccount at most once, and RemoveAll below clears
            // every copy if duplicates already exist in the file.
            if (!ids.Contains(subaccountId)) ids.Add(subaccountId);
        }
        else
        {
            ids.RemoveAll(id => id == subaccountId);
        }

        // Accounts left with no subaccounts are dropped, so revoking 7 from {"3":[7]} writes {}
        // rather than {"3":[]}.
        if (ids.Count == 0) map.Remove(key);
        Write(map);
    }

    private static string Key(int accountId) => accountId.ToString();

    private static Dictionary<string, List<int>> Read()
    {
        // A missing file, bad JSON or a read error all yield an empty map, so CanManageAll then
        // answers false.
        try
        {
            if (!File.Exists(FilePath)) return [];
            return JsonSerializer.Deserialize<Dictionary<string, List<int>>>(File.ReadAllText(FilePath)) ?? [];
        }
        catch
        {
            return [];
        }
    }

    private static Dictionary<string, List<int>> ReadForWrite()
        => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, List<int>>>(File.ReadAllText(FilePath)) ?? []
            : [];

    private static void Write(Dictionary<string, List<int>> value)
    {
        // Creates the buyer-show folder on the first write; the file is then replaced in full.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(value, Options));
    }
}
