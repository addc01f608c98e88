/*
 * Keeps one running copy of the app per data root. TryAcquire takes a named mutex whose name comes
 * from the data-root environment variable; if another process holds it, the method probes that
 * holder's named pipe to decide whether to step aside or start anyway. TryAcquire must run before
 * the other calls, because the static fields carry the mutex name and ownership forward. An owner
 * then listens through StartActivationServer, and a later launch sends its message there with
 * TryForwardActivation. The owner also writes an instance.json marker, which DescribeHolder reads
 * so the notice from ShowAlreadyRunningNotice can name the holding process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

internal static class AppSingleInstance
{
    /// <summary>
    /// Holds the guard returned by SingleInstanceGuard.Acquire; stays null when the environment
    /// override skips the check.
    /// </summary>
    private static SingleInstanceGuard? _guard;
    private static string? _mutexName;
    /// <summary>
    /// True only when this process acquired the mutex; StartActivationServer refuses to listen
    /// otherwise, so forced starts and starts past an unresponsive holder never run a pipe server.
    /// </summary>
    private static bool _ownsMutex;

    private const uint MB_OK = 0x00000000;
    private const uint MB_ICONINFORMATION = 0x00000040;
    private const uint MB_TOPMOST = 0x00040000;
    /// <summary>
    /// The value -1 as an int, which AllowSetForegroundWindow takes to mean any process may take
    /// the foreground.
    /// </summary>
    private const int ASFW_ANY = unchecked((int)0xFFFFFFFF);
    /// <summary>
    /// Eight seconds, after which the already-running message box closes on its own.
    /// </summary>
    private const uint NoticeTimeoutMs = 8000;

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int dwProcessId);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxTimeoutW(IntPtr hWnd, string text, string caption, uint type, uint languageId, uint timeout);

    public static bool TryAcquire()
    {
        // 逃生口：占用者意外残留、支付回跳就再也链不上的时候，用环境变量开第二个实例续上。
        var escapeHatch = Environment.GetEnvironmentVariable("AIVIDEO_FORCE_INSTANCE");
        // Only the exact strings "1" or "true" count; "TRUE" or "yes" fall through to the normal
        // mutex check. The name is still derived so TryForwardActivation can reach an existing
        // holder, but no listener starts.
        if (escapeHatch == "1" || escapeHatch == "true")
        {
            _mutexName = DeriveMutexName();
            _ownsMutex = false;
            LogActivation("单实例：AIVIDEO_FORCE_INSTANCE=1，跳过单实例检查。");
            return true;
        }

        _mutexName = DeriveMutexName();
        _guard = SingleInstanceGuard.Acquire(_mutexName);
        if (_guard.Acquired)
        {
            _ownsMutex = true;
            WriteInstanceMarker();
            return true;
        }

        // 活着的占用者要么在收激活，要么没来得及收——有响应就老老实实不开新窗（双开会互相覆盖彼此的任务记录）。
        // 进不去的，是已经僵死的老实例：占着锁但没人接回跳，挡的只剩下次启动。
        if (!HolderAcceptingPipe())
        {
            _ownsMutex = false;
            LogActivation("单实例：占用者没有响应（疑似僵死），已忽略锁继续启动。");
            return true;
        }

        // The holder answered its pipe, so the caller should not open a window of its own.
        return false;
    }

    /// <summary>
    /// True if a client connection opens within 1500 ms on either of two tries, so an unresponsive
    /// holder can delay startup by about three seconds. The probe writes nothing, and the server
    /// ignores the null line it reads.
    /// </summary>
    private static bool HolderAcceptingPipe()
    {
        if (_mutexName is null)
        {
            return true;
        }

        var pipe = PayReturnActivation.PipeNameFor(_mutexName);
        // 连一次可能撞见“恰好退出”那一瞬间，留一次重试。
        for (var attempt = 0; attempt < 2; attempt++)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", pipe, PipeDirection.Out, PipeOptions.CurrentUserOnly);
                client.Connect(1500);
                return true;
            }
            catch (Exception)
            {
            }
        }

        return false;
    }

    private static string? MarkerPath => Path.Combine(AppPaths.RootDirectory, "instance.json");

    private static void WriteInstanceMarker()
    {
        try
        {
            var marker = new
            {
                pid = Environment.ProcessId,
                startedAt = DateTimeOffset.Now.ToString("O"),
                path = Environment.ProcessPath ?? ""
            };
            // Overwritten on each acquire, so it describes the latest owner; a failure is only
            // logged because the marker serves diagnostics alone.
            File.WriteAllText(MarkerPath!, JsonSerializer.Serialize(marker));
        }
        catch (Exception exception)
        {
            LogActivation("写实例标记失败：" + exception.Message);
        }
    }

    /// <summary>有人占着锁时，说明这台机器上还活着几个冒泡AI，顺手点名 pid 与安装路径给用户/排查看。</summary>
    public static string DescribeHolder()
    {
        try
        {
            var file = MarkerPath;
            if (file is null || !File.Exists(file))
            {
                return "";
            }

            using var document = JsonDocument.Parse(File.ReadAllText(file));
            var root = document.RootElement;
            // A missing, non-integer or non-positive pid yields an empty description rather than a
            // guess.
            if (!root.TryGetProperty("pid", out var pidElement) || !pidElement.TryGetInt32(out var pid) || pid <= 0)
            {
                return "";
            }

            var path = root.TryGetProperty("path", out var pathElement) ? pathElement.GetString() : "";
            bool alive;
            try
            {
                // GetProcessById throws ArgumentException when no process has that id; the id may
                // have been reused by another program, so alive only means some process currently
                // has it.
                using var process = Process.GetProcessById(pid);
                alive = true;
            }
            catch (ArgumentException)
            {
                // 标记是上一轮会话的，锁却还没放——只是这一句说不准，后面仍如实写出 pid 与路径。
                alive = false;
            }

            // For pid 4120 and a stored path this gives "占用进程：PID 4120 · <path>"; the exited
            // suffix is appended when no process had that id.
            return $"占用进程：PID {pid}{(string.IsNullOrWhiteSpace(path) ? "" : " · " + path)}"
                   + (alive ? "" : "（已退出，可忽略）");
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Returns at once unless this process owns the mutex. Otherwise a background loop serves one
    /// client at a time and reads one UTF-8 line per connection. It calls onActivated on a
    /// thread-pool thread, so the callback must marshal to the UI itself.
    /// </summary>
    public static void StartActivationServer(Action<string> onActivated)
    {
        if (_mutexName is null || !_ownsMutex)
        {
            return;
        }

        var pipeName = PayReturnActivation.PipeNameFor(_mutexName);
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    // A new single-instance server is made on each pass; disposing it at the end
                    // of the pass frees the name for the next connection.
                    using var server = new NamedPipeServerStream(
                        pipeName,
                        PipeDirection.In,
                        maxNumberOfServerInstances: 1,
                        PipeTransmissionMode.Byte,
                        PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous
                    );
                    await server.WaitForConnectionAsync().ConfigureAwait(false);
                    using var reader = new StreamReader(server, new UTF8Encoding(false));
                    var message = await reader.ReadLineAsync().ConfigureAwait(false);
                    // Empty lines are skipped, and so are probe connections that close without
                    // writing, which read as null.
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        onActivated(message);
                    }
                }
                catch (Exception exception)
                {
                    LogActivation("支付回跳监听失败：" + exception.Message);
                    // The one-second pause keeps a repeating failure from spinning the loop.
                    await Task.Delay(1000).ConfigureAwait(false);
                }
            }
        });
    }

    /// <summary>
    /// Sends the message as one line to the owner's pipe. False means no listener accepted within
    /// 1500 ms or the write failed.
    /// </summary>
    public static bool TryForwardActivation(string message)
    {
        if (_mutexName is null)
        {
            return false;
        }

        var pipeName = PayReturnActivation.PipeNameFor(_mutexName);
        try
        {
            using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            client.Connect(1500);
            using var writer = new StreamWriter(client, new UTF8Encoding(false)) { AutoFlush = true };
            writer.WriteLine(message);
            try
            {
                // Lets the receiving process bring its window forward, which Windows otherwise
                // blocks; a failure here does not change the result.
                AllowSetForegroundWindow(ASFW_ANY);
            }
            catch
            {
            }

            return true;
        }
        catch (Exception exception)
        {
            LogActivation("支付回跳转发失败：" + exception.Message);
            return false;
        }
    }

    /// <summary>单实例的诊断只写返回日志，不弹窗打断用户。</summary>
    private static void LogActivation(string message)
    {
        try { Services.Logger.Write(message); } catch { }
    }

    /// <summary>
    /// Without a data-root override, every launch shares one fixed session-local name. With one,
    /// the full path is upper-cased before hashing, so case differences or a relative form of the
    /// same folder map to the same mutex. The first 8 bytes of the SHA-256 hash become 16 hex
    /// characters in the suffix.
    /// </summary>
    private static string DeriveMutexName()
    {
        var dataRoot = Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT");
        if (string.IsNullOrWhiteSpace(dataRoot))
        {
            return "Local\\AIVideoStudio.AVIDEO.SingleInstance";
        }

        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(dataRoot).ToUpperInvariant()));
        return "Local\\AIVideoStudio.AVIDEO.SingleInstance.data-" + Convert.ToHexString(bytes, 0, 8);
    }

    public static void ShowAlreadyRunningNotice()
    {
        // 顺手点出占用者是谁：双击图标却盯着一个什么都没开的窗口，就这么冒出来的。
        var holder = DescribeHolder();
        var message = "冒泡AI 已经在运行了。\n\n同一时间只允许开一个窗口：任务列表由多个实例共享，\n开两个会互相覆盖彼此的任务记录。\n\n请切换到已经打开的那个窗口。"
                      + (string.IsNullOrWhiteSpace(holder) ? "" : "\n\n" + holder);
        try
        {
            // Blocks until the user presses OK or the timeout elapses; any failure of the native
            // call is swallowed.
            MessageBoxTimeoutW(IntPtr.Zero, message, "冒泡AI 已在运行", MB_OK | MB_ICONINFORMATION | MB_TOPMOST, 0, NoticeTimeoutMs);
        }
        catch (Exception)
        {
        }
    }
}
