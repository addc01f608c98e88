namespace AIVideoStudio.Core.Services;

/// <summary>
/// Money in and out of the account's balance (api/pay): top-up orders paid through the payment
/// provider, and direct deductions that are refunded when the work they paid for produced nothing.
/// </summary>
public sealed class PaymentService(HttpClient http, Func<AppSettings> settings)
{
    private static readonly HttpClient SharedHttp = new();

    /// <summary>A placed order: where to pay it and for how long it stays open.</summary>
    public sealed record Creation(CloudPayStatus.PayOrder Order, string PayUrl, string TimeoutExpress, bool Sandbox, string Channel);

    private sealed record Reservation(string ReservationId);

    /// <summary>Why the last <see cref="TryDeductAsync"/> was refused.</summary>
    public static string LastFailureReason { get; private set; } = "";

    public async Task<Creation> CreateAsync(int amountCent, CancellationToken cancellationToken) =>
        await Send<Creation>(HttpMethod.Post, "api/pay/orders", new { amountCent }, cancellationToken)
        ?? throw new InvalidDataException("云端没有返回订单。");

    /// <summary>The order's payment QR code as a PNG.</summary>
    public async Task<byte[]> QrPngAsync(long orderId, CancellationToken cancellationToken)
    {
        var (baseUrl, token) = Session();
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, baseUrl, $"api/pay/orders/{orderId}/qr.png", token, null,
            cancellationToken);
        return await response.Content.ReadAsByteArrayAsync(cancellationToken);
    }

    public async Task<CloudPayStatus> StatusAsync(long orderId, CancellationToken cancellationToken) =>
        await Send<CloudPayStatus>(HttpMethod.Get, $"api/pay/orders/{orderId}", null, cancellationToken)
        ?? throw new InvalidDataException("云端没有返回订单状态。");

    /// <summary>Has the cloud ask the payment provider about the order now; null when that fails.</summary>
    public async Task<CloudPayStatus?> SyncAsync(long orderId, CancellationToken cancellationToken)
    {
        try
        {
            return await Send<CloudPayStatus>(HttpMethod.Post, $"api/pay/orders/{orderId}/sync", null, cancellationToken);
        }
        catch (Exception error) when (error is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Deducts <paramref name="amountCent"/> from the signed-in account's balance and hands the
    /// reservation to <paramref name="reserved"/>; false, with <see cref="LastFailureReason"/>, when refused.
    /// </summary>
    public static async Task<bool> TryDeductAsync(string kind, string title, int amountCent, Action<string> reserved)
    {
        try
        {
            var reservation = await Saved().Send<Reservation>(HttpMethod.Post, "api/pay/deductions", new { kind, title, amountCent },
                CancellationToken.None) ?? throw new InvalidDataException("云端没有返回扣费记录。");
            reserved(reservation.ReservationId);
            return true;
        }
        catch (Exception error) when (error is HttpRequestException or InvalidOperationException or InvalidDataException)
        {
            LastFailureReason = "扣费失败：" + error.Message;
            return false;
        }
    }

    /// <summary>Gives a deduction back; a failure only goes to the log, the cloud reconciles it.</summary>
    public static async Task RefundAsync(string reservationId, string reason)
    {
        try
        {
            await Saved().Send<object>(HttpMethod.Post, $"api/pay/deductions/{Uri.EscapeDataString(reservationId)}/refund",
                new { reason }, CancellationToken.None);
        }
        catch (Exception error) when (error is HttpRequestException or InvalidOperationException)
        {
            LogManager.LogWarning($"退款失败（{reservationId}）：{error.Message}");
        }
    }

    /// <summary>Signed in as the saved settings say, for the static deductions.</summary>
    private static PaymentService Saved() => new(SharedHttp, SettingsStore.Load);

    private (string BaseUrl, string? Token) Session()
    {
        var current = settings();
        return (CloudEndpointConfiguration.RequireConfiguredBaseUrl(current.CloudBaseUrl), CloudIdentity.ActiveToken(current));
    }

    private Task<T?> Send<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        var (baseUrl, token) = Session();
        return CloudHttp.SendAsync<T>(http, method, baseUrl, path, token, body, cancellationToken);
    }
}
