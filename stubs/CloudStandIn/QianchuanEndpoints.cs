// Stand-in for the cloud's Qianchuan promotion service (api/qianchuan): the shared pool of promoted
// products a main account keeps, read shop by shop and page by page. A signed-in caller reads only its
// own main account's pool. Nothing fills the pool here but a test's own call (POST api/test/qianchuan/pool); no
// Qianchuan host is ever called.
using System.Text.Json.Nodes;
using static CloudStandIn.AccountEndpoints;

namespace CloudStandIn;

internal static class QianchuanEndpoints
{
    private sealed record Shop(string Id, string Name, string AccountId);
    private sealed record Seed(string UserId, Shop Shop, List<JsonObject> Products);

    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        var pools = new Dictionary<string, List<(Shop Shop, JsonObject Product)>>();

        // The pool of the caller's own main account, or a refusal.
        IResult With(HttpRequest request, string userId, Func<List<(Shop Shop, JsonObject Product)>, IResult> handler) => book.Locked(() =>
            book.Principal(request) is not { } who ? Fail(401, "请先登录。")
            : who.Account.Id.ToString() != userId ? Fail(403, "只能读取自己主账号的共享池。")
            : handler(pools.TryGetValue(userId, out var pool) ? pool : []));

        static object ShopInfo(Shop shop, int count) => new { id = shop.Id, name = shop.Name, accountId = shop.AccountId, selectedProductCount = count };
        static IEnumerable<object> Shops(List<(Shop Shop, JsonObject Product)> pool) =>
            pool.GroupBy(item => item.Shop).Select(group => ShopInfo(group.Key, group.Count()));

        app.MapGet("/api/qianchuan/pool/shops", (HttpRequest request, string userId) => With(request, userId, pool => Results.Json(Shops(pool))));
        app.MapGet("/api/qianchuan/pool/products", (HttpRequest request, string userId, string? shopId, int? page, int? pageSize) =>
            With(request, userId, pool =>
            {
                var size = Math.Clamp(pageSize ?? 20, 1, 100);
                var matching = pool.Where(item => string.IsNullOrEmpty(shopId) || item.Shop.Id == shopId).Select(item => item.Product).ToList();
                var items = new JsonArray([.. matching.Skip((Math.Max(1, page ?? 1) - 1) * size).Take(size).Select(p => p.DeepClone())]);
                return Results.Content(new JsonObject { ["items"] = items, ["total"] = matching.Count }.ToJsonString(), "application/json");
            }));
        app.MapPost("/api/test/qianchuan/pool", (Seed seed) => book.Locked(() =>
        {
            if (!pools.TryGetValue(seed.UserId, out var pool)) pools[seed.UserId] = pool = [];
            foreach (var product in seed.Products)
            {
                product["shop"] ??= new JsonObject { ["id"] = seed.Shop.Id, ["name"] = seed.Shop.Name };
                pool.Add((seed.Shop, product));
            }
            return Results.NoContent();
        }));
    }
}
