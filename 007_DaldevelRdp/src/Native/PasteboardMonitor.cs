/*
 * Polls the general pasteboard's change count about every half second and raises
 * OnPasteboardChanged with the new count when it differs. A single lazily created instance reads
 * pasteboard state on the main thread. The timer is one-shot and restarted in finally, so ticks
 * never overlap and polling continues after a handler throws.
 */
using System;
using System.Threading;
using System.Timers;
using AppKit;
using Timer = System.Timers.Timer;

namespace Daldevel.Rdp.Native;

internal class PasteboardMonitor : IDisposable
{
	internal delegate void OnPasteboardChangedEventHandler(uint changeCount);
    internal event OnPasteboardChangedEventHandler? OnPasteboardChanged;

	private static readonly Lazy<PasteboardMonitor> instance = new Lazy<PasteboardMonitor>(() => new PasteboardMonitor());
	internal static PasteboardMonitor Instance => instance.Value;

    private nint changeCount;
    private NSPasteboard pasteboard;
    private Timer timer;
    
    internal uint ChangeCount {
	    get => (uint)changeCount;
	    // Setting this moves the baseline, so the next poll only fires if the pasteboard count
	    // differs from the stored value.
	    set => changeCount = (nint)value;
    }
    
    internal NSPasteboard Pasteboard {
	    get => pasteboard;
    }

	private PasteboardMonitor()
	{
        MainThread.InvokeOnMainThread(() => {
            pasteboard = NSPasteboard.GeneralPasteboard;
            changeCount = Pasteboard.ChangeCount;
        });
        
        timer = new Timer(500);
        timer.Elapsed += Timer_Elapsed;
        timer.AutoReset = false;
        timer.Enabled = true;
	}

    private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
    {
	    try {
		    var cc = changeCount;

		    MainThread.InvokeOnMainThread(() => {
			    cc = Pasteboard.ChangeCount;
		    });

		    if (cc == changeCount) {
			    return;
		    }

		    changeCount = cc;

		    OnPasteboardChanged?.Invoke((uint)changeCount);
	    } finally {
		    // Restarts even on early return or exception; AutoReset is false, so without this
		    // restart polling would stop.
		    timer.Start();
	    }
    }

    public void Dispose()
    {
	    timer?.Dispose();
    }
}
