namespace AIVideoStudio.Core.Services;

/// <summary>The payment's return link is still on its way (the provider defers it); the result is confirmed later.</summary>
public sealed class DeferredPaymentCallbackException(string message) : PaymentCallbackTransactionException(message);
