#nullable disable
using System;
using System.Collections.Generic;

using AppKit;
using CoreGraphics;
using Foundation;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    /// <summary>
    /// The terminal view that the session views derive from: it holds the terminal, its buffer and the settings
    /// object of the session, follows its frame's size (fixed or in cells of the view), takes the keys typed and
    /// shows what the session's callbacks report.
    /// </summary>
    public abstract class Xterm : NSView
    {
        /// <summary>
        /// The size of a cell, in points.
        /// </summary>
        public const double CellWidth = 8;
        public const double CellHeight = 16;

        private protected Upper upper;
        private protected Terminal terminal;
        private protected TerminalBuffer buffer;
        protected bool disposed;
        protected CellCount fixedCellCount;
        protected CellCount viewCellCount;

        #region Construct/Destruct
        protected Xterm()
        {
            XtermInit();
        }

        protected Xterm(IntPtr handle) : base(handle)
        {
            XtermInit();
        }

        protected Xterm(CGRect frameRect) : base(frameRect)
        {
            XtermInit();
        }

        private void XtermInit()
        {
            buffer = new TerminalBuffer();
            upper = CreateUpper();
            terminal = new Terminal(buffer, upper);
            upper.Terminal = terminal;
        }
        #endregion

        public event LogEventHandler Log;

        public event EventHandler TitleChanged;

        /// <summary>
        /// A session recorded into memory has new data for GetRecordData.
        /// </summary>
        public event EventHandler NewRecordData;

        public CompletionCode DisconnectionReason { get; protected set; }

        public SyntaxColoring SyntaxColoring { get; } = new SyntaxColoring();

        public List<TerminalKeyMap> KeyMap { get; } = new List<TerminalKeyMap>();

        public CursorType CursorType { get; set; }

        public string WindowTitle { get; private set; }

        public string IconName { get; private set; }

        /// <summary>
        /// The size of the terminal in cells; when both are set, the view's size no longer changes it.
        /// </summary>
        public CellCount FixedCellCount
        {
            get => fixedCellCount;
            set
            {
                fixedCellCount = value;
                Reconfig(false);
            }
        }

        public IDictionary<string, string> Env { get; set; }

        public string HomeDirectory { get; set; }

        public string Shell { get; set; }

        public bool InteractiveAuthOnTerminal { get; set; }

        public bool LogToTerminal { get; set; }

        public int VerboseLevel { get; set; }

        public NetworkFamilyHint InternetProtocol { get; set; }

        public string PlaybackPath { get; set; }

        public int PlayerMaxIdle { get; set; }

        public long PlayerTotalTime { get; protected set; }

        /// <summary>
        /// The next session is recorded in this format, into RecordPath, or into memory when RecordPath is empty.
        /// </summary>
        public RecordFormat RecordFormat { get; set; }

        public string RecordPath { get; set; }

        public string SerialLine { get; set; }

        public int BaudRate { get; set; }

        public int DataBitCount { get; set; }

        public int StopBitCount { get; set; }

        public SerialParity Parity { get; set; }

        public SerialFlowControl FlowControl { get; set; }

        internal Terminal Terminal => terminal;

        /// <summary>
        /// A key typed in the view: one that types the character (TERMINAL_KEY_NORMAL), or another key.
        /// </summary>
        public void SendKey(TerminalKeys key, TerminalModifier modifiers, char character = '\0')
        {
            terminal.SendKey(key, modifiers, character);
        }

        /// <summary>
        /// Text typed in the view, or pasted into it.
        /// </summary>
        public void SendText(string text, bool isPaste = false)
        {
            terminal.SendText(text, isPaste);
        }

        /// <summary>
        /// What the session recorded into memory since the last call.
        /// </summary>
        public byte[] GetRecordData()
        {
            return terminal.Recorder?.GetData() ?? Array.Empty<byte>();
        }

        /// <summary>
        /// The lines shown, without their trailing blanks.
        /// </summary>
        public string GetScreenText()
        {
            lock (buffer)
            {
                return buffer.GetScreenText();
            }
        }

        public override void SetFrameSize(CGSize newSize)
        {
            base.SetFrameSize(newSize);
            Reconfig(false);
        }

        internal virtual Upper CreateUpper()
        {
            return new Upper(args => { });
        }

        protected static int Clamp(int value, int minimum, int maximum)
        {
            return value < minimum ? minimum : value > maximum ? maximum : value;
        }

        /// <summary>
        /// Counts the cells that the view has room for, and gives a fixed cell count to the terminal.
        /// </summary>
        protected virtual void AdjusTerminalSize(out bool viewSizeChanged, out bool terminalSizeChanged)
        {
            var cells = new CellCount((int)(Frame.Width / CellWidth), (int)(Frame.Height / CellHeight));
            viewSizeChanged = cells.W != viewCellCount.W || cells.H != viewCellCount.H;
            viewCellCount = cells;
            terminalSizeChanged = false;

            if (fixedCellCount.W > 0 && fixedCellCount.H > 0)
            {
                lock (buffer)
                {
                    terminalSizeChanged = buffer.SetSize(fixedCellCount.W, fixedCellCount.H);
                    if (terminalSizeChanged)
                    {
                        terminal.SetSize(fixedCellCount.W, fixedCellCount.H);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the view's size and settings again; isFull redraws everything.
        /// </summary>
        protected void Reconfig(bool isFull)
        {
            AdjusTerminalSize(out bool viewSizeChanged, out bool terminalSizeChanged);

            if (isFull || viewSizeChanged || terminalSizeChanged)
            {
                lock (buffer)
                {
                    buffer.SetNeedsRedraw();
                }
                SetNeedsDisplay();
            }
        }

        protected void SetupKeyMap()
        {
            terminal.SetKeyMap(KeyMap);
        }

        private protected void SetupXterm(Upper upper)
        {
            upper.Terminal = terminal;
            upper.SetValue(CommonProperty.INTERNET_PROTOCOL, (long)InternetProtocol);
            upper.SetString(CommonProperty.RECORD_PATH, RecordPath);
            upper.SetValue(CommonProperty.RECORD_FORMAT, (long)RecordFormat);
        }

        protected void ShowCursor(bool isOn)
        {
            lock (buffer)
            {
                buffer.IsCursorVisible = isOn;
            }
            SetNeedsDisplay();
        }

        protected virtual void OnLog(LogType type, string text)
        {
            Log?.Invoke(this, type, text);
        }

        protected virtual void OnNewData()
        {
            SetNeedsDisplay();
        }

        protected virtual void OnBell()
        {
        }

        protected virtual void OnTranferCompleted()
        {
        }

        protected virtual void OnNewRecordData()
        {
            NewRecordData?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSequenceComplete(CompletionCode result)
        {
        }

        protected virtual void OnIconNameChange(string text)
        {
            IconName = text;
            TitleChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnWindowTitleChange(string text)
        {
            WindowTitle = text;
            TitleChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The server asks for another size: the view takes the size of that many cells.
        /// </summary>
        protected virtual void OnRemoteResize(CellCount cellCount)
        {
            SetFrameSize(new CGSize(cellCount.W * CellWidth, cellCount.H * CellHeight));
        }

        /// <summary>
        /// Text the server puts on the clipboard.
        /// </summary>
        protected virtual void OnSelectionData(string text)
        {
            NSPasteboard.GeneralPasteboard.ClearContents();
            NSPasteboard.GeneralPasteboard.SetStringForType(text, NSPasteboard.NSPasteboardTypeString);
        }

        protected string PlatformGetClipboard(int index)
        {
            return NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString);
        }

        protected void PlatformBeginInvoke(Action action)
        {
            BeginInvokeOnMainThread(action);
        }
    }
}
