namespace Daldevel.RemoteDesktopManager.Tests;

// Puts the stand-in of the macOS open command (stubs/integrations/open) first on PATH; it records each call in a file.
public sealed class OpenRecorder : IDisposable
{
    private readonly string path = Environment.GetEnvironmentVariable("PATH") ?? "";
    private readonly string file = Path.Combine(Path.GetTempPath(), "rdm-open-" + Guid.NewGuid().ToString("N"));

    public OpenRecorder()
    {
        File.SetUnixFileMode(Path.Combine(AppContext.BaseDirectory, "open"), (UnixFileMode)0b111_101_101);
        Environment.SetEnvironmentVariable("PATH", AppContext.BaseDirectory + ":" + path);
        Environment.SetEnvironmentVariable("OPEN_RECORD", file);
    }

    // The calls recorded, once there are at least the given number (or after 10 seconds).
    public string[] Calls(int count)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        string[] calls;
        while ((calls = File.Exists(file) ? File.ReadAllLines(file) : Array.Empty<string>()).Length < count && DateTime.UtcNow < deadline)
            Thread.Sleep(50);
        return calls;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PATH", path);
        Environment.SetEnvironmentVariable("OPEN_RECORD", null);
        File.Delete(file);
    }
}
