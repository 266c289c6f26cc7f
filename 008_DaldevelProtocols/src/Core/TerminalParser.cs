using System.Globalization;
using System.Text;

namespace Daldevel.Protocols.Core;

// The parser of the terminal: the xterm control characters and escape sequences that shells and the common tools
// send (VT100/VT220 and the xterm extensions: cursor moves, erase, insert and delete, scroll regions, SGR colours
// with 256 and true colours, modes, the alternate screen, tabs, titles, reports).
internal partial class Terminal
{
    private enum State
    {
        Ground,
        Escape,
        EscapeIntermediate,
        Csi,
        CsiIgnore,
        Osc,
        OscEscape,
        String,
        StringEscape
    }

    private const int PARAMETER_MAX = 32;
    private const int OSC_LENGTH_MAX = 65536;

    private State state;
    private readonly List<int> parameters = new List<int>();
    private readonly List<bool> isSubParameter = new List<bool>();
    private readonly List<byte> oscData = new List<byte>();
    private char privateMarker;
    private char intermediate;

    private int x;
    private int y;
    private CellCount size;
    private bool isWrapPending;
    private Attribute attribute;
    private int scrollTop;
    private int scrollBottom;
    private bool isOriginMode;
    private bool isInsertMode;
    private bool isAlternate;
    private bool isBracketedPaste;
    private List<(List<string> text, List<Attribute> attributes)>? mainScreen;
    private bool[] tabStops = Array.Empty<bool>();
    private readonly bool[] isLineDrawing = new bool[2];
    private int charset;
    private int lastPrinted = ' ';
    private SavedCursor savedCursor;
    private SavedCursor mainSavedCursor;

    private struct SavedCursor
    {
        public int x;
        public int y;
        public Attribute attribute;
        public bool isOriginMode;
        public bool isWrapPending;
        public bool isG0LineDrawing;
        public bool isG1LineDrawing;
        public int charset;
    }

    // The VT100 special graphics for 0x5f to 0x7e.
    private const string LINE_DRAWING = "\u00a0\u25c6\u2592\u2409\u240c\u240d\u240a\u00b0\u00b1\u2424\u240b\u2518\u2510\u250c\u2514\u253c\u23ba\u23bb\u2500\u23bc\u23bd\u251c\u2524\u2534\u252c\u2502\u2264\u2265\u03c0\u2260\u00a3\u00b7";

    private void Reset()
    {
        state = State.Ground;
        size = Buffer.CellCount;
        attribute = default;
        scrollTop = 0;
        scrollBottom = size.H - 1;
        isOriginMode = false;
        isInsertMode = false;
        isWrapPending = false;
        isBracketedPaste = false;
        isLineDrawing[0] = isLineDrawing[1] = false;
        charset = 0;
        savedCursor = default;

        if (isAlternate)
        {
            SetAlternate(false);
        }

        tabStops = new bool[size.W];
        SetDefaultTabs(0);
        x = Math.Clamp(Buffer.Cursor.X, 0, size.W - 1);
        y = Math.Clamp(Buffer.Cursor.Y, 0, size.H - 1);
        Buffer.IsCursorVisible = true;
    }

    // The buffer has a new size: the cursor as the buffer moved it, the whole screen to scroll, the tabs widened.
    private void Resized()
    {
        CellCount newSize = Buffer.CellCount;

        if (newSize.W == size.W && newSize.H == size.H)
        {
            return;
        }

        int oldWidth = size.W;
        size = newSize;
        scrollTop = 0;
        scrollBottom = size.H - 1;
        isWrapPending = false;
        x = Buffer.Cursor.X;
        y = Buffer.Cursor.Y;
        Array.Resize(ref tabStops, size.W);

        if (size.W > oldWidth)
        {
            SetDefaultTabs(oldWidth);
        }
    }

    private void SetDefaultTabs(int from)
    {
        for (int i = from; i < tabStops.Length; ++i)
        {
            tabStops[i] = i % 8 == 0 && i > 0;
        }
    }

    private int Parse(ReadOnlySpan<byte> data)
    {
        if (Buffer.CellCount.W != size.W || Buffer.CellCount.H != size.H)
        {
            Resized();
        }

        x = Math.Min(Buffer.Cursor.X, size.W - 1);
        y = Math.Min(Buffer.Cursor.Y, size.H - 1);

        int i = 0;

        while (i < data.Length)
        {
            byte b = data[i];

            if (b < 0x80)
            {
                ParseByte(b);
                ++i;
                continue;
            }

            if (state == State.Osc)
            {
                AddOscByte(b);
                ++i;
                continue;
            }

            if (state == State.String)
            {
                ++i;
                continue;
            }

            int length = b >= 0xc2 && b <= 0xdf ? 2 : b >= 0xe0 && b <= 0xef ? 3 : b >= 0xf0 && b <= 0xf4 ? 4 : 0;
            int available = Math.Min(length, data.Length - i);
            int valid = 1;

            while (valid < available && (data[i + valid] & 0xc0) == 0x80)
            {
                ++valid;
            }

            if (length > 0 && valid == available && available < length)
            {
                // An incomplete character at the end, for the next call
                break;
            }

            int codePoint = 0xfffd;

            if (length > 0 && valid == length)
            {
                codePoint = b & (0x7f >> length);

                for (int j = 1; j < length; ++j)
                {
                    codePoint = codePoint << 6 | data[i + j] & 0x3f;
                }

                int minimum = length == 2 ? 0x80 : length == 3 ? 0x800 : 0x10000;

                if (codePoint < minimum || codePoint > 0x10ffff || codePoint >= 0xd800 && codePoint <= 0xdfff)
                {
                    codePoint = 0xfffd;
                    length = 1;
                }
            }
            else
            {
                length = 1;
            }

            if (state != State.Ground)
            {
                state = State.Ground;
            }

            Print(codePoint);
            i += length;
        }

        CellCoord cursor;
        cursor.X = x;
        cursor.Y = y;
        Buffer.Cursor = cursor;

        return i;
    }

    private void ParseByte(byte b)
    {
        if (b == 0x18 || b == 0x1a)
        {
            // CAN and SUB end any sequence
            if (b == 0x1a && IsSubstituteCharacterPrinted)
            {
                Print('?');
            }

            state = State.Ground;
            return;
        }

        switch (state)
        {
            case State.Ground:
                if (b < 0x20 || b == 0x7f)
                {
                    Control(b);
                }
                else
                {
                    Print(b);
                }

                break;

            case State.Escape:
            case State.EscapeIntermediate:
                if (b < 0x20)
                {
                    Control(b);
                }
                else if (b >= 0x20 && b <= 0x2f)
                {
                    intermediate = (char)b;
                    state = State.EscapeIntermediate;
                }
                else if (b != 0x7f)
                {
                    state = State.Ground;
                    Escape((char)b);
                }

                break;

            case State.Csi:
            case State.CsiIgnore:
                if (b < 0x20)
                {
                    Control(b);
                }
                else if (b >= '0' && b <= '9')
                {
                    if (parameters.Count == 0)
                    {
                        AddParameter(false);
                    }

                    int last = parameters.Count - 1;
                    parameters[last] = Math.Min(parameters[last] * 10 + (b - '0'), 65535);
                }
                else if (b == ';' || b == ':')
                {
                    if (parameters.Count == 0)
                    {
                        AddParameter(false);
                    }

                    AddParameter(b == ':');
                }
                else if (b >= 0x3c && b <= 0x3f)
                {
                    if (parameters.Count == 0 && privateMarker == '\0')
                    {
                        privateMarker = (char)b;
                    }
                    else
                    {
                        state = State.CsiIgnore;
                    }
                }
                else if (b >= 0x20 && b <= 0x2f)
                {
                    intermediate = (char)b;
                }
                else if (b >= 0x40 && b <= 0x7e)
                {
                    bool isIgnored = state == State.CsiIgnore;
                    state = State.Ground;

                    if (!isIgnored)
                    {
                        Csi((char)b);
                    }
                }

                break;

            case State.Osc:
                if (b == 0x07)
                {
                    state = State.Ground;
                    Osc();
                }
                else if (b == 0x1b)
                {
                    state = State.OscEscape;
                }
                else if (b >= 0x20)
                {
                    AddOscByte(b);
                }

                break;

            case State.OscEscape:
                state = State.Ground;
                Osc();

                if (b != '\\')
                {
                    ParseByte(0x1b);
                    ParseByte(b);
                }

                break;

            case State.String:
                if (b == 0x1b)
                {
                    state = State.StringEscape;
                }

                break;

            case State.StringEscape:
                state = b == '\\' ? State.Ground : State.String;
                break;
        }
    }

    private void AddParameter(bool isSub)
    {
        if (parameters.Count < PARAMETER_MAX)
        {
            parameters.Add(0);
            isSubParameter.Add(isSub);
        }
    }

    private void AddOscByte(byte b)
    {
        if (oscData.Count < OSC_LENGTH_MAX)
        {
            oscData.Add(b);
        }
    }

    private void Control(byte b)
    {
        switch (b)
        {
            case 0x07:
                upper?.Bell();
                break;
            case 0x08:
                if (x > 0)
                {
                    --x;
                }

                isWrapPending = false;
                break;
            case 0x09:
                Tab(1);
                break;
            case 0x0a:
            case 0x0b:
            case 0x0c:
                LineFeed();

                if (IsReturnOnNewLine)
                {
                    x = 0;
                }

                break;
            case 0x0d:
                x = 0;
                isWrapPending = false;
                break;
            case 0x0e:
                charset = 1;
                break;
            case 0x0f:
                charset = 0;
                break;
            case 0x1b:
                state = State.Escape;
                intermediate = '\0';
                break;
        }
    }

    private void Escape(char c)
    {
        if (intermediate == '(' || intermediate == ')')
        {
            isLineDrawing[intermediate == '(' ? 0 : 1] = c == '0';
            return;
        }

        if (intermediate != '\0')
        {
            // ESC # 8 and the other sequences with intermediates are not supported
            return;
        }

        switch (c)
        {
            case '[':
                parameters.Clear();
                isSubParameter.Clear();
                privateMarker = '\0';
                intermediate = '\0';
                state = State.Csi;
                break;
            case ']':
                oscData.Clear();
                state = State.Osc;
                break;
            case 'P':
            case 'X':
            case '^':
            case '_':
                state = State.String;
                break;
            case '7':
                SaveCursor();
                break;
            case '8':
                RestoreCursor();
                break;
            case 'D':
                LineFeed();
                break;
            case 'E':
                LineFeed();
                x = 0;
                break;
            case 'M':
                ReverseIndex();
                break;
            case 'H':
                tabStops[x] = true;
                break;
            case '=':
                IsKeypadNormal = false;
                break;
            case '>':
                IsKeypadNormal = true;
                break;
            case 'c':
                FullReset();
                break;
        }
    }

    private void FullReset()
    {
        Reset();
        IsAutoWrap = true;
        IsCursorKeyAnsi = true;
        IsKeypadNormal = true;
        EraseInDisplay(2);
        Buffer.ClearHistory();
        x = y = 0;
    }

    private int Parameter(int index, int defaultValue)
    {
        int value = index < parameters.Count ? parameters[index] : 0;
        return value == 0 ? defaultValue : value;
    }

    private void Csi(char c)
    {
        if (privateMarker == '?' && (c == 'h' || c == 'l'))
        {
            for (int i = 0; i < Math.Max(parameters.Count, 1); ++i)
            {
                SetPrivateMode(Parameter(i, 0), c == 'h');
            }

            return;
        }

        if (privateMarker == '>' || privateMarker == '=')
        {
            if (c == 'c' && privateMarker == '>')
            {
                Send("\u001b[>0;276;0c");
            }

            return;
        }

        if (privateMarker != '\0' && c != 'n' && c != 'J' && c != 'K')
        {
            return;
        }

        if (intermediate != '\0')
        {
            if (intermediate == '!' && c == 'p')
            {
                SoftReset();
            }

            return;
        }

        int n = Parameter(0, 1);

        switch (c)
        {
            case '@':
                Buffer.InsertCells(x, y, n, BlankAttribute());
                isWrapPending = false;
                break;
            case 'A':
                y = Math.Max(y - n, y >= scrollTop ? scrollTop : 0);
                isWrapPending = false;
                break;
            case 'B':
            case 'e':
                y = Math.Min(y + n, y <= scrollBottom ? scrollBottom : size.H - 1);
                isWrapPending = false;
                break;
            case 'C':
            case 'a':
                x = Math.Min(x + n, size.W - 1);
                isWrapPending = false;
                break;
            case 'D':
                x = Math.Max(x - n, 0);
                isWrapPending = false;
                break;
            case 'E':
                y = Math.Min(y + n, y <= scrollBottom ? scrollBottom : size.H - 1);
                x = 0;
                isWrapPending = false;
                break;
            case 'F':
                y = Math.Max(y - n, y >= scrollTop ? scrollTop : 0);
                x = 0;
                isWrapPending = false;
                break;
            case 'G':
            case '`':
                x = Math.Clamp(n - 1, 0, size.W - 1);
                isWrapPending = false;
                break;
            case 'H':
            case 'f':
                MoveTo(Parameter(1, 1) - 1, n - 1);
                break;
            case 'I':
                Tab(n);
                break;
            case 'J':
                EraseInDisplay(Parameter(0, 0));
                break;
            case 'K':
                EraseInLine(Parameter(0, 0));
                break;
            case 'L':
                if (y >= scrollTop && y <= scrollBottom)
                {
                    Buffer.ScrollDown(y, scrollBottom, n, BlankAttribute());
                    x = 0;
                    isWrapPending = false;
                }

                break;
            case 'M':
                if (y >= scrollTop && y <= scrollBottom)
                {
                    Buffer.ScrollUp(y, scrollBottom, n, BlankAttribute(), false);
                    x = 0;
                    isWrapPending = false;
                }

                break;
            case 'P':
                Buffer.DeleteCells(x, y, n, BlankAttribute());
                isWrapPending = false;
                break;
            case 'S':
                Buffer.ScrollUp(scrollTop, scrollBottom, n, BlankAttribute(), false);
                break;
            case 'T':
                if (parameters.Count <= 1)
                {
                    Buffer.ScrollDown(scrollTop, scrollBottom, n, BlankAttribute());
                }

                break;
            case 'X':
                Buffer.EraseCells(x, y, n, BlankAttribute());
                isWrapPending = false;
                break;
            case 'Z':
                for (int i = 0; i < n && x > 0; ++i)
                {
                    do
                    {
                        --x;
                    }
                    while (x > 0 && !tabStops[x]);
                }

                isWrapPending = false;
                break;
            case 'b':
                for (int i = 0; i < Math.Min(n, size.W * size.H); ++i)
                {
                    Print(lastPrinted);
                }

                break;
            case 'c':
                if (Parameter(0, 0) == 0)
                {
                    Send("\u001b[?62;22c");
                }

                break;
            case 'd':
                MoveTo(x, n - 1);
                break;
            case 'g':
                if (Parameter(0, 0) == 0)
                {
                    tabStops[x] = false;
                }
                else if (Parameter(0, 0) == 3)
                {
                    Array.Clear(tabStops);
                }

                break;
            case 'h':
            case 'l':
                for (int i = 0; i < parameters.Count; ++i)
                {
                    if (parameters[i] == 4)
                    {
                        isInsertMode = c == 'h';
                    }
                    else if (parameters[i] == 20)
                    {
                        IsReturnOnNewLine = IsNewLineOnReturn = c == 'h';
                    }
                }

                break;
            case 'm':
                SelectGraphicRendition();
                break;
            case 'n':
                if (Parameter(0, 0) == 5)
                {
                    Send("\u001b[0n");
                }
                else if (Parameter(0, 0) == 6)
                {
                    Send($"\u001b[{privateMarker switch { '?' => "?", _ => "" }}{y + 1 - (isOriginMode ? scrollTop : 0)};{x + 1}R");
                }

                break;
            case 'r':
            {
                int top = Parameter(0, 1) - 1;
                int bottom = Math.Min(Parameter(1, size.H), size.H) - 1;

                if (top < bottom)
                {
                    scrollTop = top;
                    scrollBottom = bottom;
                    MoveTo(0, 0);
                }

                break;
            }
            case 's':
                SaveCursor();
                break;
            case 'u':
                RestoreCursor();
                break;
            case 't':
                WindowOperation();
                break;
        }
    }

    private void SetPrivateMode(int mode, bool isSet)
    {
        switch (mode)
        {
            case 1:
                IsCursorKeyAnsi = !isSet;
                break;
            case 6:
                isOriginMode = isSet;
                MoveTo(0, 0);
                break;
            case 7:
                IsAutoWrap = isSet;
                isWrapPending = false;
                break;
            case 25:
                if (Buffer.IsCursorVisible != isSet)
                {
                    Buffer.IsCursorVisible = isSet;
                    upper?.ShowCursor(isSet);
                }

                break;
            case 66:
                IsKeypadNormal = !isSet;
                break;
            case 47:
            case 1047:
                SetAlternate(isSet);
                break;
            case 1048:
                if (isSet)
                {
                    SaveCursor();
                }
                else
                {
                    RestoreCursor();
                }

                break;
            case 1049:
                if (isSet)
                {
                    SaveCursor();
                    SetAlternate(true);
                }
                else
                {
                    SetAlternate(false);
                    RestoreCursor();
                }

                break;
            case 2004:
                isBracketedPaste = isSet;
                break;
        }
    }

    // The alternate screen (full-screen programs) has no history; leaving it brings the main screen back.
    private void SetAlternate(bool isSet)
    {
        if (isSet == isAlternate)
        {
            return;
        }

        isAlternate = isSet;

        if (isSet)
        {
            mainScreen = Buffer.SaveScreen();
            mainSavedCursor = savedCursor;

            for (int row = 0; row < size.H; ++row)
            {
                Buffer.EraseCells(0, row, size.W, default);
            }
        }
        else if (mainScreen != null)
        {
            Buffer.RestoreScreen(mainScreen);
            mainScreen = null;
            savedCursor = mainSavedCursor;
        }

        Buffer.SetNeedsRedraw();
    }

    private void SoftReset()
    {
        Buffer.IsCursorVisible = true;
        isOriginMode = false;
        isInsertMode = false;
        IsAutoWrap = true;
        IsCursorKeyAnsi = true;
        IsKeypadNormal = true;
        scrollTop = 0;
        scrollBottom = size.H - 1;
        attribute = default;
        isLineDrawing[0] = isLineDrawing[1] = false;
        charset = 0;
        savedCursor = default;
    }

    private void WindowOperation()
    {
        switch (Parameter(0, 0))
        {
            case 8:
                if (parameters.Count >= 3)
                {
                    upper?.RemoteResize(parameters[2] == 0 ? size.W : parameters[2], parameters[1] == 0 ? size.H : parameters[1]);
                }

                break;
            case 18:
                Send($"\u001b[8;{size.H};{size.W}t");
                break;
        }
    }

    private void Osc()
    {
        string text = Encoding.UTF8.GetString(oscData.ToArray());
        int separator = text.IndexOf(';');

        if (separator < 0 || !int.TryParse(text.AsSpan(0, separator), out int command))
        {
            return;
        }

        string value = text.Substring(separator + 1);

        switch (command)
        {
            case 0:
                upper?.SendIconName(value);
                upper?.SendWindowTitle(value);
                break;
            case 1:
                upper?.SendIconName(value);
                break;
            case 2:
                upper?.SendWindowTitle(value);
                break;
            case 52:
            {
                string data = value.Substring(value.IndexOf(';') + 1);

                if (data != "?")
                {
                    try
                    {
                        upper?.SendSelectionData(Convert.FromBase64String(data));
                    }
                    catch (FormatException)
                    {
                    }
                }

                break;
            }
        }
    }

    private void SelectGraphicRendition()
    {
        if (parameters.Count == 0)
        {
            attribute = default;
            return;
        }

        for (int i = 0; i < parameters.Count; ++i)
        {
            int p = parameters[i];

            // Sub-parameters of a parameter other than a colour are skipped.
            int next = i + 1;

            while (next < parameters.Count && isSubParameter[next])
            {
                ++next;
            }

            switch (p)
            {
                case 0:
                    attribute = default;
                    break;
                case 1:
                    attribute.Flags |= Attribute.BOLD;
                    break;
                case 4:
                    if (next > i + 1 && parameters[i + 1] == 0)
                    {
                        attribute.Flags &= ~Attribute.UNDERLINE;
                    }
                    else
                    {
                        attribute.Flags |= Attribute.UNDERLINE;
                    }

                    break;
                case 5:
                case 6:
                    attribute.Flags |= Attribute.BLINK;
                    break;
                case 7:
                    attribute.Flags |= Attribute.INVERSE;
                    break;
                case 21:
                case 22:
                    attribute.Flags &= ~Attribute.BOLD;
                    break;
                case 24:
                    attribute.Flags &= ~Attribute.UNDERLINE;
                    break;
                case 25:
                    attribute.Flags &= ~Attribute.BLINK;
                    break;
                case 27:
                    attribute.Flags &= ~Attribute.INVERSE;
                    break;
                case >= 30 and <= 37:
                    SetTextColor(p - 30);
                    break;
                case 38:
                case 48:
                    next = ExtendedColor(i, p == 38);
                    break;
                case 39:
                    attribute.Flags &= ~(Attribute.USE_TEXT_COLOR | Attribute.TRUE_TEXT_COLOR);
                    attribute.TextR = attribute.TextG = attribute.TextB = 0;
                    break;
                case >= 40 and <= 47:
                    SetBackColor(p - 40);
                    break;
                case 49:
                    attribute.Flags &= ~(Attribute.USE_BACK_COLOR | Attribute.TRUE_BACK_COLOR);
                    attribute.BackR = attribute.BackG = attribute.BackB = 0;
                    break;
                case >= 90 and <= 97:
                    SetTextColor(p - 90 + 8);
                    break;
                case >= 100 and <= 107:
                    SetBackColor(p - 100 + 8);
                    break;
            }

            i = next - 1;
        }
    }

    // 38/48 ; 5 ; n and 38/48 ; 2 ; r ; g ; b, also with colons (38:2::r:g:b); returns the next parameter's index.
    private int ExtendedColor(int i, bool isText)
    {
        bool isColon = i + 1 < parameters.Count && isSubParameter[i + 1];
        int kind = i + 1 < parameters.Count ? parameters[i + 1] : 0;
        int first = i + 2;
        int next = first;

        if (isColon)
        {
            while (next < parameters.Count && isSubParameter[next])
            {
                ++next;
            }

            // The colour space id before r:g:b
            if (kind == 2 && next - first >= 4)
            {
                ++first;
            }
        }
        else
        {
            next = Math.Min(first + (kind == 5 ? 1 : kind == 2 ? 3 : 0), parameters.Count);
        }

        if (kind == 5 && next - first >= 1)
        {
            int color = Math.Min(parameters[first], 255);

            if (isText)
            {
                SetTextColor(color);
            }
            else
            {
                SetBackColor(color);
            }
        }
        else if (kind == 2 && next - first >= 3)
        {
            byte r = (byte)Math.Min(parameters[first], 255);
            byte g = (byte)Math.Min(parameters[first + 1], 255);
            byte b = (byte)Math.Min(parameters[first + 2], 255);

            if (isText)
            {
                attribute.Flags |= Attribute.USE_TEXT_COLOR | Attribute.TRUE_TEXT_COLOR;
                attribute.TextR = r;
                attribute.TextG = g;
                attribute.TextB = b;
            }
            else
            {
                attribute.Flags |= Attribute.USE_BACK_COLOR | Attribute.TRUE_BACK_COLOR;
                attribute.BackR = r;
                attribute.BackG = g;
                attribute.BackB = b;
            }
        }

        return next;
    }

    private void SetTextColor(int color)
    {
        attribute.Flags = attribute.Flags & ~Attribute.TRUE_TEXT_COLOR | Attribute.USE_TEXT_COLOR;
        attribute.TextColor = (byte)color;
        attribute.TextG = attribute.TextB = 0;
    }

    private void SetBackColor(int color)
    {
        attribute.Flags = attribute.Flags & ~Attribute.TRUE_BACK_COLOR | Attribute.USE_BACK_COLOR;
        attribute.BackColor = (byte)color;
        attribute.BackG = attribute.BackB = 0;
    }

    // What erased cells get: the background colour of the current attribute.
    private Attribute BlankAttribute()
    {
        Attribute blank = default;
        blank.Flags = attribute.Flags & (Attribute.USE_BACK_COLOR | Attribute.TRUE_BACK_COLOR);

        if (blank.Flags != 0)
        {
            blank.BackR = attribute.BackR;
            blank.BackG = attribute.BackG;
            blank.BackB = attribute.BackB;
        }

        return blank;
    }

    private void Print(int codePoint)
    {
        lastPrinted = codePoint;

        if (isLineDrawing[charset] && codePoint >= 0x5f && codePoint <= 0x7e)
        {
            codePoint = LINE_DRAWING[codePoint - 0x5f];
        }

        var rune = new Rune(codePoint);
        Span<char> text = stackalloc char[2];
        int length = rune.EncodeToUtf16(text);
        text = text.Slice(0, length);

        var category = Rune.GetUnicodeCategory(rune);

        if (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.EnclosingMark ||
            category == UnicodeCategory.SpacingCombiningMark)
        {
            int cell = isWrapPending ? x : x - 1;

            if (cell >= 0)
            {
                Buffer.AppendToCell(cell, y, text);
            }

            return;
        }

        if (isWrapPending)
        {
            x = 0;
            LineFeed();
        }

        if (isInsertMode)
        {
            Buffer.InsertCells(x, y, 1, BlankAttribute());
        }

        Buffer.PutCell(x, y, text, attribute);

        if (x < size.W - 1)
        {
            ++x;
        }
        else if (IsAutoWrap)
        {
            isWrapPending = true;
        }
    }

    private void LineFeed()
    {
        isWrapPending = false;

        if (y == scrollBottom)
        {
            Buffer.ScrollUp(scrollTop, scrollBottom, 1, BlankAttribute(), !isAlternate);
        }
        else if (y < size.H - 1)
        {
            ++y;
        }
    }

    private void ReverseIndex()
    {
        isWrapPending = false;

        if (y == scrollTop)
        {
            Buffer.ScrollDown(scrollTop, scrollBottom, 1, BlankAttribute());
        }
        else if (y > 0)
        {
            --y;
        }
    }

    private void Tab(int count)
    {
        for (int i = 0; i < count && x < size.W - 1; ++i)
        {
            do
            {
                ++x;
            }
            while (x < size.W - 1 && !tabStops[x]);
        }

        isWrapPending = false;
    }

    // Moves to a column and a line, the line counted from the top of the scroll region in origin mode.
    private void MoveTo(int column, int line)
    {
        if (isOriginMode)
        {
            line = Math.Clamp(line + scrollTop, scrollTop, scrollBottom);
        }

        x = Math.Clamp(column, 0, size.W - 1);
        y = Math.Clamp(line, 0, size.H - 1);
        isWrapPending = false;
    }

    private void EraseInDisplay(int mode)
    {
        Attribute blank = BlankAttribute();

        switch (mode)
        {
            case 0:
                Buffer.EraseCells(x, y, size.W - x, blank);

                for (int row = y + 1; row < size.H; ++row)
                {
                    Buffer.EraseCells(0, row, size.W, blank);
                }

                break;
            case 1:
                for (int row = 0; row < y; ++row)
                {
                    Buffer.EraseCells(0, row, size.W, blank);
                }

                Buffer.EraseCells(0, y, x + 1, blank);
                break;
            case 2:
                for (int row = 0; row < size.H; ++row)
                {
                    Buffer.EraseCells(0, row, size.W, blank);
                }

                break;
            case 3:
                Buffer.ClearHistory();
                break;
        }

        isWrapPending = false;
    }

    private void EraseInLine(int mode)
    {
        Attribute blank = BlankAttribute();

        switch (mode)
        {
            case 0:
                Buffer.EraseCells(x, y, size.W - x, blank);
                break;
            case 1:
                Buffer.EraseCells(0, y, x + 1, blank);
                break;
            case 2:
                Buffer.EraseCells(0, y, size.W, blank);
                break;
        }

        isWrapPending = false;
    }

    private void SaveCursor()
    {
        savedCursor = new SavedCursor
        {
            x = x,
            y = y,
            attribute = attribute,
            isOriginMode = isOriginMode,
            isWrapPending = isWrapPending,
            isG0LineDrawing = isLineDrawing[0],
            isG1LineDrawing = isLineDrawing[1],
            charset = charset
        };
    }

    private void RestoreCursor()
    {
        x = Math.Min(savedCursor.x, size.W - 1);
        y = Math.Min(savedCursor.y, size.H - 1);
        attribute = savedCursor.attribute;
        isOriginMode = savedCursor.isOriginMode;
        isWrapPending = savedCursor.isWrapPending;
        isLineDrawing[0] = savedCursor.isG0LineDrawing;
        isLineDrawing[1] = savedCursor.isG1LineDrawing;
        charset = savedCursor.charset;
    }
}
