/*
 * Extension helpers that return false with 0 for a non-number JSON element, instead of letting
 * TryGetDouble or TryGetInt32 throw on other value kinds.
 */
using System.Text.Json;
namespace AIVideoStudio.App.Pages;
internal static class WorkflowJsonNumbers
{
    public static bool TryGetDoubleSafe(this JsonElement value, out double number)
    {
        number = 0;
        return value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out number);
    }
    public static bool TryGetInt32Safe(this JsonElement value, out int number)
    {
        number = 0;
        // Also false for a number that does not fit an Int32 exactly, such as 2.5.
        return value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out number);
    }
}
