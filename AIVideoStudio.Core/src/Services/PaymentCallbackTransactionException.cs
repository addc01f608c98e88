namespace AIVideoStudio.Core.Services;

/// <summary>
/// The payment went through the provider but its return to the app was interrupted, so whether it
/// settled is not known yet: the caller queries instead of paying or submitting again.
/// </summary>
public class PaymentCallbackTransactionException(string message) : Exception(message);
