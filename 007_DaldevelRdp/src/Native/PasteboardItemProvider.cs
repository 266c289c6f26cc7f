/*
 * Passes each type the pasteboard asks data for to OnRenderClipboard subscribers; releasing the
 * provider does nothing.
 */
using AppKit;

namespace Daldevel.Rdp.Native;

internal class PasteboardItemProvider : NSPasteboardItemDataProvider
{
	internal delegate void OnRenderClipboardEventHandler(string type);
    internal event OnRenderClipboardEventHandler? OnRenderClipboard;

    public override void FinishedWithDataProvider(NSPasteboard pasteboard)
    {
    }

    public override void ProvideDataForType(NSPasteboard pasteboard, NSPasteboardItem item, string type)
    {
	    OnRenderClipboard?.Invoke(type);
    }
}
