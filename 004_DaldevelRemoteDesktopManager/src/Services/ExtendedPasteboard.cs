/*
 * Hands clipboard values out one paste at a time. SetPasteOnceClipboardData stacks the values in
 * reverse order and publishes a lazily provided pasteboard item. When another application reads
 * it, ProvideDataForType pops the next value and schedules ClearData after the configured delay.
 * ClearData wipes the pasteboard and, while values remain, publishes a fresh lazy item for the
 * following paste.
 */
using System;
using System.Collections.Generic;
using System.Security;
using AppKit;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ExtendedPasteboard : NSPasteboardItemDataProvider
    {
        public override void FinishedWithDataProvider(NSPasteboard pasteboard)
        {
        }

        public override void ProvideDataForType(NSPasteboard pasteboard, NSPasteboardItem item, string type)
        {
            if (this.data.Count < 1)
                return;

            // The values are held as SecureString and converted back to plain text only at the
            // moment a paste asks for them.
            var pasteData = this.data.Pop().FromSecureString();

            item.SetStringForType(pasteData, NSPasteboard.NSPasteboardTypeString.ToString());
            ThreadManager.Push(ClearData, delay);
        }

        /// <summary>
        /// Stack order gives first-in-first-pasted behaviour because the values are pushed from
        /// last to first.
        /// </summary>
        private readonly Stack<SecureString> data = new Stack<SecureString>();

        private int delay = 10;

        public void SetPasteOnceClipboardData(string[] values, int clearDelay = 10)
        {
            if (values.IsNullOrEmpty())
                return;

            this.delay = clearDelay;

            this.data.Clear();

            // Pushing in reverse leaves values[0] on top. For ["user", "pass"], the first paste
            // gets "user" and the second gets "pass".
            for (var i = values.Length - 1; i >= 0; i--)
            {
                this.data.Push(values[i].ToSecureString());
            }

            NSPasteboard.GeneralPasteboard.ClearContents();

            var pasteboardItem = new NSPasteboardItem();
            // Besides the plain string type, the first item also advertises the concealed and
            // transient marker types used by clipboard tools; the follow-up items in ClearData
            // advertise only the string type.
            pasteboardItem.SetDataProviderForTypes(this, new[] { NSPasteboard.NSPasteboardTypeString.ToString(), "org.nspasteboard.ConcealedType", "org.nspasteboard.TransientType" });
            NSPasteboard.GeneralPasteboard.WriteObjects(new[] { pasteboardItem });
        }

        private void ClearData()
        {
            NSPasteboard.GeneralPasteboard.ClearContents();

            if (this.data.Count > 0)
            {
                var pasteboardItem = new NSPasteboardItem();
                pasteboardItem.SetDataProviderForTypes(this, new[] { NSPasteboard.NSPasteboardTypeString.ToString() });
                NSPasteboard.GeneralPasteboard.WriteObjects(new[] { pasteboardItem });
            }
        }
    }
}
