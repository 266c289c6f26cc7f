using System.Runtime.CompilerServices;

namespace Daldevel.RemoteDesktopManager.Tests;

internal static class ModuleSetup
{
    // What the program's start registers before anything types keys.
    [ModuleInitializer]
    internal static void RegisterServices()
    {
        ServiceContainer.Register<BaseKeyboardSimulator>(new MacKeyboardSimulator());
    }
}
