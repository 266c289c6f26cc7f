using System;

namespace Daldevel.Rdp.Native
{
    public class CliprdrSettings
    {
        /// <summary>
        /// Use the platform pasteboard (PasteboardCliprdr) instead of the text-only CliprdrImpl.
        /// </summary>
        public bool EnableManagedClipboard { get; set; }

        public bool SupportFileTransfer { get; set; }

        public bool SupportLargeFiles { get; set; }

        public bool SupportPlainText { get; set; } = true;

        public bool SupportUnicodeText { get; set; } = true;

        public bool SupportRichText { get; set; }

        public bool SupportHtml { get; set; }

        public bool SupportBitmap { get; set; }

        public TimeSpan RenderTimeout { get; set; } = TimeSpan.FromSeconds(30);
    }
}
