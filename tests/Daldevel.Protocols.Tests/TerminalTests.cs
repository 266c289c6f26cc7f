using System.Text;
using CoreGraphics;
using Daldevel.Protocols;
using Daldevel.Protocols.Core;
using Xunit;
using Attribute = Daldevel.Protocols.Core.Attribute;

namespace Daldevel.Protocols.Tests;

public class TerminalTests
{
    // What the terminal sends to the server.
    private sealed class ServerStream : MemoryStream
    {
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            lock (this)
            {
                Write(buffer, offset, count);
            }
            return Task.CompletedTask;
        }

        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            lock (this)
            {
                Write(buffer.Span);
            }
            return ValueTask.CompletedTask;
        }

        public string Sent(int length)
        {
            for (int i = 0; i < 200 && Length < length; ++i)
            {
                Thread.Sleep(10);
            }
            lock (this)
            {
                return Encoding.UTF8.GetString(ToArray());
            }
        }
    }

    private sealed class View : XtermStandard
    {
        public View() : base(new CGRect(0, 0, 640, 384))
        {
        }
    }

    private static Terminal NewTerminal(int width = 20, int height = 5) =>
        new Terminal(new TerminalBuffer(width, height), new Upper(_ => { }));

    private static string Line(Terminal terminal, int y) => terminal.Buffer.GetLineText(terminal.Buffer.ScreenTop + y);

    private static void Parse(Terminal terminal, string text) => terminal.ParseData(Encoding.UTF8.GetBytes(text));

    private static Attribute AttributeAt(Terminal terminal, int x, int y) =>
        terminal.Buffer.GetAttribute(terminal.Buffer.LineStart(terminal.Buffer.ScreenTop + y).ai + x);

    [Fact]
    public void Text_wraps_at_the_margin_and_scrolls_into_the_history()
    {
        var terminal = NewTerminal(10, 3);

        Parse(terminal, "$ ls\r\nabcdefghijKL\r\ntwo");

        Assert.Equal("abcdefghij", Line(terminal, 0));
        Assert.Equal("KL", Line(terminal, 1));
        Assert.Equal("two", Line(terminal, 2));
        Assert.Equal(1, terminal.Buffer.ScreenTop);
        Assert.Equal("$ ls", terminal.Buffer.GetLineText(0));
        Assert.Equal(3, terminal.Buffer.Cursor.X);
        Assert.Equal(2, terminal.Buffer.Cursor.Y);

        // With autowrap off, the last column is overwritten.
        Parse(terminal, "\u001b[?7l\r0123456789XY");
        Assert.Equal("012345678Y", Line(terminal, 2));
    }

    [Fact]
    public void Cursor_moves_erase_insert_delete_and_tabs()
    {
        var terminal = NewTerminal(20, 5);

        Parse(terminal, "line0\r\nline1\r\nline2\r\nline3\r\nline4");
        Parse(terminal, "\u001b[2;3Hx\u001b[B\u001b[2Dy\u001b[A\u001b[3Cz");
        Assert.Equal("lixe1z", Line(terminal, 1));
        Assert.Equal("lyne2", Line(terminal, 2));

        Parse(terminal, "\u001b[3;4H\u001b[K\u001b[4;3H\u001b[1K");
        Assert.Equal("lyn", Line(terminal, 2));
        Assert.Equal("   e3", Line(terminal, 3));

        Parse(terminal, "\u001b[1;2H\u001b[2@\u001b[5;2H\u001b[2P");
        Assert.Equal("l  ine0", Line(terminal, 0));
        Assert.Equal("le4", Line(terminal, 4));

        Parse(terminal, "\u001b[2;1H\u001b[J");
        Assert.Equal("l  ine0\n\n\n\n\n", terminal.Buffer.GetScreenText());

        Parse(terminal, "\u001b[H\u001b[2Ja\tb\u001b[3X");
        Assert.Equal("a       b", Line(terminal, 0));
        Assert.Equal(9, terminal.Buffer.Cursor.X);
        Assert.Equal(0, terminal.Buffer.Cursor.Y);
    }

    [Fact]
    public void Scroll_region_keeps_the_lines_outside_it()
    {
        var terminal = NewTerminal(10, 5);

        Parse(terminal, "top\r\n1\r\n2\r\n3\r\nstatus");
        Parse(terminal, "\u001b[2;4r\u001b[4;1H\nnew");
        Assert.Equal(new[] { "top", "2", "3", "new", "status" }, Enumerable.Range(0, 5).Select(y => Line(terminal, y)));
        Assert.Equal(0, terminal.Buffer.ScreenTop);

        // Reverse index at the top of the region, insert and delete lines inside it
        Parse(terminal, "\u001b[2;1H\u001bMrev\u001b[3;1H\u001b[L");
        Assert.Equal(new[] { "top", "rev", "", "2", "status" }, Enumerable.Range(0, 5).Select(y => Line(terminal, y)));
        Parse(terminal, "\u001b[2;1H\u001b[2M");
        Assert.Equal(new[] { "top", "2", "", "", "status" }, Enumerable.Range(0, 5).Select(y => Line(terminal, y)));
    }

    [Fact]
    public void Graphic_rendition_sets_the_attributes_of_the_cells()
    {
        var terminal = NewTerminal();

        Parse(terminal, "\u001b[1;4;31ma\u001b[38;5;208;48;2;1;2;3mb\u001b[38:2::10:20:30mc\u001b[0;7;94md\u001b[me");

        Attribute a = AttributeAt(terminal, 0, 0);
        Assert.Equal(Attribute.BOLD | Attribute.UNDERLINE | Attribute.USE_TEXT_COLOR, a.Flags);
        Assert.Equal(1, a.TextColor);

        Attribute b = AttributeAt(terminal, 1, 0);
        Assert.Equal(Attribute.BOLD | Attribute.UNDERLINE | Attribute.USE_TEXT_COLOR | Attribute.USE_BACK_COLOR | Attribute.TRUE_BACK_COLOR, b.Flags);
        Assert.Equal(208, b.TextColor);
        Assert.Equal((1, 2, 3), (b.BackR, b.BackG, b.BackB));

        Attribute c = AttributeAt(terminal, 2, 0);
        Assert.Equal(Attribute.TRUE_TEXT_COLOR, c.Flags & Attribute.TRUE_TEXT_COLOR);
        Assert.Equal((10, 20, 30), (c.TextR, c.TextG, c.TextB));

        Attribute d = AttributeAt(terminal, 3, 0);
        Assert.Equal(Attribute.INVERSE | Attribute.USE_TEXT_COLOR, d.Flags);
        Assert.Equal(12, d.TextColor);
        Assert.True(AttributeAt(terminal, 4, 0).IsEmpty());

        // Erasing fills with the background colour
        Parse(terminal, "\u001b[44m\u001b[K");
        Assert.Equal(Attribute.USE_BACK_COLOR, AttributeAt(terminal, 6, 0).Flags);
        Assert.Equal(4, AttributeAt(terminal, 6, 0).BackColor);
    }

    [Fact]
    public void Alternate_screen_gives_the_main_screen_back()
    {
        var terminal = NewTerminal(10, 3);

        Parse(terminal, "$ vi\r\n");
        Parse(terminal, "\u001b[?1049h\u001b[H\u001b[2J~\r\n~\r\n\"f\" 0L\r\n");
        Assert.Equal("~", Line(terminal, 0));
        Assert.Equal(0, terminal.Buffer.ScreenTop);

        Parse(terminal, "\u001b[?1049l");
        Assert.Equal("$ vi\n\n\n", terminal.Buffer.GetScreenText());
        Assert.Equal(0, terminal.Buffer.Cursor.X);
        Assert.Equal(1, terminal.Buffer.Cursor.Y);
    }

    [Fact]
    public void Utf8_split_across_two_reads_and_combining_marks()
    {
        var terminal = NewTerminal();
        byte[] data = Encoding.UTF8.GetBytes("aé€😀");

        // The read ends inside the euro sign: the terminal leaves its two bytes for the next read.
        Assert.Equal(3, terminal.ParseData(data.AsSpan(0, 5)));
        Assert.Equal(data.Length - 3, terminal.ParseData(data.AsSpan(3)));
        Parse(terminal, "e\u0301xÿ");
        terminal.ParseData(new byte[] { 0x80, (byte)'z' });

        Assert.Equal("aé€😀e\u0301xÿ\ufffdz", Line(terminal, 0));
        Assert.Equal(9, terminal.Buffer.Cursor.X);

        // Cells after a wide text element are addressed by column
        Parse(terminal, "\u001b[5GY");
        Assert.Equal("aé€😀Yxÿ\ufffdz", Line(terminal, 0));
    }

    [Fact]
    public void Titles_bell_and_reports_reach_the_session()
    {
        var callbacks = new List<Callback>();
        var terminal = new Terminal(new TerminalBuffer(20, 5), new Upper(x => { lock (callbacks) callbacks.Add(x); }));
        var server = new ServerStream();
        terminal.SetServer(server, null);

        Parse(terminal, "\u001b]0;user@host: ~\u0007\u0007\u001b]2;vi\u001b\\ab\u001b[6n\u001b[c");

        Assert.Equal("\u001b[1;3R\u001b[?62;22c", server.Sent(15));
        for (int i = 0; i < 100 && callbacks.OfType<CallbackWindowTitle>().Count() < 2; ++i)
        {
            Thread.Sleep(10);
        }
        lock (callbacks)
        {
            Assert.Equal(new[] { "user@host: ~", "vi" }, callbacks.OfType<CallbackWindowTitle>().Select(x => x.Text));
            Assert.Contains(callbacks, x => x.MethodId == Callback.Method.BELL);
        }
        Assert.Equal("ab", Line(terminal, 0));
    }

    [Fact]
    public void Resize_reaches_the_server_once_per_size()
    {
        var sizes = new List<(int, int)>();
        var view = new View();
        CellCount opened = view.Terminal.InitialSize;

        // The view's frame is counted in cells; a standard view has at least 20 x 5 cells. A size changed while
        // the session opens goes to the server with it.
        view.Frame = new CGRect(0, 0, 800, 400);
        view.Terminal.SetServer(new ServerStream(), (w, h) => sizes.Add((w, h)));
        view.Frame = new CGRect(0, 0, 800, 400);
        view.Frame = new CGRect(0, 0, 10, 10);

        Assert.Equal((80, 24), (opened.W, opened.H));
        Assert.Equal(new[] { (100, 25), (20, 5) }, sizes);
        Assert.Equal(20, view.Terminal.Buffer.CellCount.W);

        // After the session the sizes go nowhere
        view.Terminal.SetServer(null, null);
        view.Frame = new CGRect(0, 0, 800, 400);
        Assert.Equal(2, sizes.Count);
    }

    [Fact]
    public void Shrinking_keeps_the_cursor_line_on_screen()
    {
        var terminal = NewTerminal(10, 5);

        Parse(terminal, "1\r\n2\r\n3\r\n4\r\n$ ");
        terminal.SetSize(4, 3);

        Assert.Equal("3\n4\n$\n", terminal.Buffer.GetScreenText());
        Assert.Equal(2, terminal.Buffer.Cursor.X);
        Assert.Equal(2, terminal.Buffer.Cursor.Y);
    }

    [Fact]
    public void Keys_are_translated_to_the_bytes_the_server_expects()
    {
        var view = new View();
        var server = new ServerStream();
        view.Terminal.SetServer(server, null);
        view.KeyMap.Add(new TerminalKeyMap(TerminalKeys.TERMINAL_KEY_F1, TerminalModifier.NONE, @"\eOP-mine"));
        view.KeyMap.Add(new TerminalKeyMap(TerminalKeys.TERMINAL_KEY_F1, TerminalModifier.SHIFT, "shifted"));
        view.Terminal.SetKeyMap(view.KeyMap);

        view.SendText("ls é");
        view.SendKey(TerminalKeys.TERMINAL_KEY_RETURN, TerminalModifier.NONE);
        view.SendKey(TerminalKeys.TERMINAL_KEY_UP, TerminalModifier.NONE);
        view.SendKey(TerminalKeys.TERMINAL_KEY_UP, TerminalModifier.SHIFT);
        view.SendKey(TerminalKeys.TERMINAL_KEY_NORMAL, TerminalModifier.CTRL, 'c');
        view.SendKey(TerminalKeys.TERMINAL_KEY_NORMAL, TerminalModifier.ALT, 'x');
        view.SendKey(TerminalKeys.TERMINAL_KEY_BACKSPACE, TerminalModifier.NONE);
        view.SendKey(TerminalKeys.TERMINAL_KEY_F5, TerminalModifier.CTRL);
        view.SendKey(TerminalKeys.TERMINAL_KEY_F1, TerminalModifier.NONE);
        view.SendKey(TerminalKeys.TERMINAL_KEY_F1, TerminalModifier.SHIFT);
        view.SendKey(TerminalKeys.TERMINAL_KEY_KEYPAD_5, TerminalModifier.NONE);

        // The application asks for application cursor keys and keypad, and bracketed paste
        view.Terminal.ParseData("\u001b[?1h\u001b=\u001b[?2004h"u8);
        view.SendKey(TerminalKeys.TERMINAL_KEY_UP, TerminalModifier.NONE);
        view.SendKey(TerminalKeys.TERMINAL_KEY_KEYPAD_5, TerminalModifier.NONE);
        view.SendText("pasted", isPaste: true);

        string expected = "ls é\r\u001b[A\u001b[1;2A\u0003\u001bx\u007f\u001b[15;5~\u001bOP-mineshifted5" +
                          "\u001bOA\u001bOu\u001b[200~pasted\u001b[201~";
        Assert.Equal(expected, server.Sent(Encoding.UTF8.GetByteCount(expected)));
    }

    [Fact]
    public async Task Prompt_on_the_terminal_answers_the_question()
    {
        var terminal = NewTerminal(30, 5);
        var upper = new Upper(_ => { }) { IsAuthOnTerminal = true, Terminal = terminal };

        // Without echo: the answer is not shown, Backspace takes the last character back
        var password = upper.InteractiveStringAsync(0, "Password: ", Interactive.Type.ECHO_OFF, "host");
        for (int i = 0; i < 200 && Line(terminal, 0) != "Password:"; ++i)
        {
            await Task.Delay(10);
        }
        terminal.SendText("secrex");
        terminal.SendKey(TerminalKeys.TERMINAL_KEY_BACKSPACE, TerminalModifier.NONE);
        terminal.SendText("t\r");
        Assert.Equal("secret", await password);

        // With echo the answer is shown; Escape cancels
        var user = terminal.DoPromptAsync("login: ", true);
        terminal.SendText("bob");
        terminal.SendKey(TerminalKeys.TERMINAL_KEY_RETURN, TerminalModifier.NONE);
        Assert.Equal("bob", await user);
        var cancelled = terminal.DoPromptAsync("again: ", false);
        terminal.SendKey(TerminalKeys.TERMINAL_KEY_ESCAPE, TerminalModifier.NONE);
        Assert.Null(await cancelled);

        Assert.Equal("Password:\nlogin: bob\nagain:\n\n\n", terminal.Buffer.GetScreenText());

        // A prompt still open when the session ends gets no answer
        var open = terminal.DoPromptAsync("x: ", true);
        terminal.SetServer(null, null);
        Assert.Null(await open);
    }

    [Fact]
    public void Syntax_coloring_marks_the_keyword_cells()
    {
        var terminal = NewTerminal(30, 3);
        var coloring = new SyntaxColoring();
        coloring.Items.Add(new SyntaxColoring.Item("error", 1, -1, true, false, true));
        coloring.ApplyChanges();

        Parse(terminal, "😀 an Error: errors");
        TerminalBuffer buffer = terminal.Buffer;
        coloring.SearchLine(buffer, buffer.LineStart(buffer.ScreenTop), buffer.LineEnd(buffer.ScreenTop));

        var highlighted = Enumerable.Range(0, 19).Where(x => (AttributeAt(terminal, x, 0).Flags & AttributeFlag.AF_TEXTHIGHLIGHT) != 0);
        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, highlighted);
        Assert.Equal(1, AttributeAt(terminal, 5, 0).TextHighlightColor);
    }
}
