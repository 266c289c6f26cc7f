using Xunit;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class LockTests
{
    private const string Secret = "KRSXG5CTMVRXEZLUKRSXG5CTMVRXEZLU";

    // Starts the program on the folder, types the lines on its console, and returns its exit code once it runs or stops.
    internal static int Start(string folder, string typed, Func<bool>? whileRunning = null)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(typeof(Program).Assembly.Location);
        info.ArgumentList.Add("--settings");
        info.ArgumentList.Add(folder);
        info.Environment.Remove("DALDEVEL_SETTINGS_DIR");
        using var process = Process.Start(info)!;
        process.StandardInput.Write(typed);
        process.StandardInput.Close();
        string log = Path.Combine(folder, "Logs", "RemoteDesktopManager.log");
        int runs = Runs(log);
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (Runs(log) == runs && !process.HasExited && DateTime.UtcNow < deadline)
            Thread.Sleep(100);
        if (!process.HasExited)
        {
            Assert.True(whileRunning?.Invoke() ?? true);
            process.Kill();
        }
        process.WaitForExit();
        return Runs(log) > runs ? 0 : process.ExitCode;
    }

    private static int Runs(string log) => File.Exists(log) ? File.ReadAllText(log).Split("Run loop started").Length - 1 : 0;

    [Fact]
    public void TheStartAsksForTheApplicationPasswordAndTheAuthenticatorCode()
    {
        using var settings = new Settings();
        LockManager.SaveApplicationLogon("app password", 1000);
        LockManager.GoogleAuthenticatorKey = Secret;
        Assert.DoesNotContain("app password", File.ReadAllText(FileManager.OptionEncryptionFileName));

        Assert.Equal(0, Start(settings.Folder, "not it\napp password\n" + PasswordManagerTests.Totp(Secret) + "\n"));
        Assert.Contains("Unable to unlock the application", settings.Log);
        Assert.Contains("Application unlocked", settings.Log);

        Assert.Equal(4, Start(settings.Folder, "app password\n" + PasswordManagerTests.Totp("MFRGGZDFMZTWQ2LK") + "\n"));
        Assert.Contains("The application stays locked", settings.Log);
        Assert.Equal(1, settings.Log.Split("Application unlocked").Length - 1);
    }

    [Fact]
    public void TouchIdIsUnavailableSoAFingerprintLockStaysLocked()
    {
        using var settings = new Settings();
        try
        {
            LockManager.ProtectWithFingerprint = true;
            Kernel.LockService.EnsureLockedIfNeeded();
            Assert.True(Kernel.LockService.IsLocked);
            Assert.False(Kernel.LockService.EnsureApplicationUnlocked(string.Empty));
            Assert.True(Kernel.LockService.IsLocked);
            Assert.Contains("Biometry is not available", settings.Log);

            LockManager.ProtectWithFingerprint = false;
            Assert.True(Kernel.LockService.EnsureApplicationUnlocked(string.Empty));
            Assert.False(Kernel.LockService.IsLocked);
        }
        finally
        {
            LockManager.IsLocked = false;
        }
    }
}
