/*
 * Runs a primary async operation and, if it fails with anything but cancellation, logs the error
 * and runs a fallback. If the fallback also fails, both errors are logged and wrapped together in
 * one exception.
 */
using System;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Platform;

internal static class PickerRecovery
{
    public static async Task<T> RunAsync<T>(
        Func<Task<T>> primary,
        Func<Task<T>> fallback,
        Action<Exception> log)
    {
        try { return await primary(); }
        catch (Exception primaryError) when (primaryError is not OperationCanceledException)
        {
            log(primaryError);
            try { return await fallback(); }
            catch (Exception fallbackError) when (fallbackError is not OperationCanceledException)
            {
                log(fallbackError);
                // Both failures travel as the inner AggregateException, primary first.
                throw new InvalidOperationException(
                    "无法打开文件选择窗口，请关闭软件后重新打开；若仍失败，请将运行日志发给我们。",
                    new AggregateException(primaryError, fallbackError));
            }
        }
    }
}
