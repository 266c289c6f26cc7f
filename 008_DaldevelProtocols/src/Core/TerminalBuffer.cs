using System.Globalization;
using System.Text;

namespace Daldevel.Protocols.Core;

// The lines of the terminal: the history, then the screen (the last CellCount.H lines), each screen line
// CellCount.W cells wide. A cell is one attribute in Attributes and one text element (a character, with its
// combining marks or as a surrogate pair) in Text; a line is a run of both, its start kept in `lines`. Lines are
// counted from the oldest history line; history lines leave from the front once there are more than LineCountMax.
// The terminal, the view and the syntax colouring lock the buffer while they use it.
internal class TerminalBuffer
{
    public struct Index
    {
        public int ai;
        public int ti;
    }

    // Line starts as written, before the lines removed from the front (deletedA, deletedT) are taken off; the
    // first `removedLines` entries are gone already.
    private readonly List<Index> lines = new List<Index>();
    private int removedLines;
    private int deletedA;
    private int deletedT;
    private Attribute[] blankAttributes = Array.Empty<Attribute>();
    private char[] blankText = Array.Empty<char>();

    public TerminalBuffer(int width = 80, int height = 24)
    {
        CellCount = new CellCount(Math.Max(width, 1), Math.Max(height, 1));

        for (int i = 0; i < CellCount.H; ++i)
        {
            InsertBlankLine(LineCount, CellCount.W, default);
        }
    }

    public MutableLargeArray<Attribute> Attributes { get; } = new MutableLargeArray<Attribute>();

    public MutableLargeArray<char> Text { get; } = new MutableLargeArray<char>();

    public CellCount CellCount { get; private set; }

    public CellCoord Cursor { get; set; }

    public bool IsCursorVisible { get; set; } = true;

    public bool IsRedrawNeeded { get; set; } = true;

    public int LineCountMax { get; set; } = 10000;

    public int LineCount => lines.Count - removedLines;

    public int ScreenTop => LineCount - CellCount.H;

    public Attribute GetAttribute(int ai) => Attributes.At(ai)[0];

    public Index LineStart(int line)
    {
        Index start = lines[line + removedLines];
        return new Index { ai = start.ai - deletedA, ti = start.ti - deletedT };
    }

    public Index LineEnd(int line) => line + 1 < LineCount
        ? LineStart(line + 1)
        : new Index { ai = Attributes.Count, ti = Text.Count };

    public string GetLineText(int line)
    {
        Index start = LineStart(line);
        Index end = LineEnd(line);

        return new string(Text.GetData(start.ti, end.ti - start.ti).Span).TrimEnd(' ');
    }

    // The screen's lines, without their trailing blanks.
    public string GetScreenText()
    {
        var text = new StringBuilder();

        for (int y = 0; y < CellCount.H; ++y)
        {
            text.Append(GetLineText(ScreenTop + y));
            text.Append('\n');
        }

        return text.ToString();
    }

    public void SetNeedsRedraw()
    {
        IsRedrawNeeded = true;
    }

    // Changes the screen size and tells whether it changed. A narrower screen cuts its lines, a lower one drops the
    // blank lines below the cursor, then gives its top lines to the history.
    public bool SetSize(int width, int height)
    {
        width = Math.Max(width, 1);
        height = Math.Max(height, 1);

        if (width == CellCount.W && height == CellCount.H)
        {
            return false;
        }

        var cursor = Cursor;

        if (width != CellCount.W)
        {
            for (int line = ScreenTop; line < LineCount; ++line)
            {
                var (text, attributes) = GetCells(line);
                SetCells(line, text, attributes, width);
            }
        }

        int oldHeight = CellCount.H;

        if (height > oldHeight)
        {
            for (int i = oldHeight; i < height; ++i)
            {
                InsertBlankLine(LineCount, width, default);
            }
        }
        else
        {
            int remove = oldHeight - height;

            while (remove > 0 && LineCount - 1 > ScreenTop + cursor.Y && IsBlank(LineCount - 1))
            {
                RemoveLine(LineCount - 1);
                --remove;
            }

            cursor.Y -= remove;
        }

        CellCount = new CellCount(width, height);
        TrimHistory();

        cursor.X = Math.Clamp(cursor.X, 0, width - 1);
        cursor.Y = Math.Clamp(cursor.Y, 0, height - 1);
        Cursor = cursor;
        IsRedrawNeeded = true;

        return true;
    }

    // Writes the text element of a cell of the screen.
    public void PutCell(int x, int y, ReadOnlySpan<char> text, Attribute attribute)
    {
        int line = ScreenTop + y;
        int ai = LineStart(line).ai + x;
        int ti = CellTextIndex(line, x, out int length);

        if (length == text.Length)
        {
            for (int i = 0; i < length; ++i)
            {
                Text.At(ti + i)[0] = text[i];
            }
        }
        else
        {
            Text.Replace(ti, length, text);
            ShiftLines(line + 1, 0, text.Length - length);
        }

        Attributes.At(ai)[0] = attribute;
    }

    // Adds combining marks to the text element of a cell of the screen.
    public void AppendToCell(int x, int y, ReadOnlySpan<char> text)
    {
        int line = ScreenTop + y;
        int ti = CellTextIndex(line, x, out int length);

        Text.Insert(ti + length, text);
        ShiftLines(line + 1, 0, text.Length);
    }

    public void EraseCells(int x, int y, int count, Attribute attribute)
    {
        int line = ScreenTop + y;
        Index start = LineStart(line);
        Index end = LineEnd(line);
        count = Math.Min(count, end.ai - start.ai - x);

        if (count <= 0)
        {
            return;
        }

        if (end.ti - start.ti == end.ai - start.ai)
        {
            for (int i = 0; i < count; ++i)
            {
                Text.At(start.ti + x + i)[0] = ' ';
                Attributes.At(start.ai + x + i)[0] = attribute;
            }

            return;
        }

        var (text, attributes) = GetCells(line);

        for (int i = x; i < x + count; ++i)
        {
            text[i] = " ";
            attributes[i] = attribute;
        }

        SetCells(line, text, attributes, CellCount.W);
    }

    // Inserts blank cells at x; the cells pushed past the right margin are lost.
    public void InsertCells(int x, int y, int count, Attribute attribute)
    {
        int line = ScreenTop + y;
        var (text, attributes) = GetCells(line);
        count = Math.Min(count, text.Count - x);

        text.InsertRange(x, Enumerable.Repeat(" ", count));
        attributes.InsertRange(x, Enumerable.Repeat(attribute, count));
        SetCells(line, text, attributes, CellCount.W);
    }

    // Deletes cells at x; blank cells come in at the right margin.
    public void DeleteCells(int x, int y, int count, Attribute attribute)
    {
        int line = ScreenTop + y;
        var (text, attributes) = GetCells(line);
        count = Math.Min(count, text.Count - x);

        text.RemoveRange(x, count);
        attributes.RemoveRange(x, count);
        text.AddRange(Enumerable.Repeat(" ", count));
        attributes.AddRange(Enumerable.Repeat(attribute, count));
        SetCells(line, text, attributes, CellCount.W);
    }

    // Scrolls the screen lines top to bottom up; with toHistory and the whole screen, the top lines go to the
    // history.
    public void ScrollUp(int top, int bottom, int count, Attribute attribute, bool toHistory)
    {
        count = Math.Min(count, bottom - top + 1);
        bool isWholeScreen = toHistory && top == 0 && bottom == CellCount.H - 1;

        for (int i = 0; i < count; ++i)
        {
            if (isWholeScreen)
            {
                InsertBlankLine(LineCount, CellCount.W, attribute);
            }
            else
            {
                int screenTop = ScreenTop;
                RemoveLine(screenTop + top);
                InsertBlankLine(screenTop + bottom, CellCount.W, attribute);
            }
        }

        TrimHistory();
    }

    public void ScrollDown(int top, int bottom, int count, Attribute attribute)
    {
        count = Math.Min(count, bottom - top + 1);

        for (int i = 0; i < count; ++i)
        {
            int screenTop = ScreenTop;
            RemoveLine(screenTop + bottom);
            InsertBlankLine(screenTop + top, CellCount.W, attribute);
        }
    }

    public void ClearHistory()
    {
        while (ScreenTop > 0)
        {
            RemoveLine(0);
        }
    }

    // Copies of the screen's lines, for the alternate screen.
    public List<(List<string> text, List<Attribute> attributes)> SaveScreen()
    {
        var screen = new List<(List<string>, List<Attribute>)>();

        for (int line = ScreenTop; line < LineCount; ++line)
        {
            screen.Add(GetCells(line));
        }

        return screen;
    }

    public void RestoreScreen(List<(List<string> text, List<Attribute> attributes)> screen)
    {
        int first = Math.Max(screen.Count - CellCount.H, 0);

        for (int y = 0; y < CellCount.H; ++y)
        {
            int line = ScreenTop + y;

            if (first + y < screen.Count)
            {
                var (text, attributes) = screen[first + y];
                SetCells(line, new List<string>(text), new List<Attribute>(attributes), CellCount.W);
            }
            else
            {
                EraseCells(0, y, CellCount.W, default);
            }
        }

        IsRedrawNeeded = true;
    }

    private static bool IsContinuation(char c)
    {
        if (char.IsLowSurrogate(c))
        {
            return true;
        }

        var category = CharUnicodeInfo.GetUnicodeCategory(c);

        return category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.EnclosingMark ||
               category == UnicodeCategory.SpacingCombiningMark;
    }

    // The text index of a cell and the length of its text element.
    private int CellTextIndex(int line, int x, out int length)
    {
        Index start = LineStart(line);
        Index end = LineEnd(line);

        if (end.ti - start.ti == end.ai - start.ai)
        {
            length = 1;
            return start.ti + x;
        }

        int ti = start.ti;

        for (int cell = 0; ; ++ti)
        {
            if (ti + 1 >= end.ti || !IsContinuation(Text[ti + 1]))
            {
                if (cell == x)
                {
                    break;
                }

                ++cell;
                start.ti = ti + 1;
            }
        }

        length = ti + 1 - start.ti;
        return start.ti;
    }

    private (List<string> text, List<Attribute> attributes) GetCells(int line)
    {
        Index start = LineStart(line);
        Index end = LineEnd(line);
        var text = new List<string>(end.ai - start.ai);
        var attributes = new List<Attribute>(end.ai - start.ai);
        ReadOnlySpan<char> chars = Text.GetData(start.ti, end.ti - start.ti).Span;

        for (int i = 0; i < chars.Length;)
        {
            int length = 1;

            while (i + length < chars.Length && IsContinuation(chars[i + length]))
            {
                ++length;
            }

            text.Add(new string(chars.Slice(i, length)));
            i += length;
        }

        for (int ai = start.ai; ai < end.ai; ++ai)
        {
            attributes.Add(Attributes.At(ai)[0]);
        }

        return (text, attributes);
    }

    // Writes a line's cells back, cut or filled with blanks to width.
    private void SetCells(int line, List<string> text, List<Attribute> attributes, int width)
    {
        Index start = LineStart(line);
        Index end = LineEnd(line);

        if (text.Count > width)
        {
            text.RemoveRange(width, text.Count - width);
            attributes.RemoveRange(width, attributes.Count - width);
        }

        while (text.Count < width)
        {
            text.Add(" ");
            attributes.Add(default);
        }

        string newText = string.Concat(text);
        Attributes.Replace(start.ai, end.ai - start.ai, attributes.ToArray());
        Text.Replace(start.ti, end.ti - start.ti, newText);
        ShiftLines(line + 1, width - (end.ai - start.ai), newText.Length - (end.ti - start.ti));
    }

    private bool IsBlank(int line)
    {
        Index start = LineStart(line);
        Index end = LineEnd(line);

        for (int ai = start.ai; ai < end.ai; ++ai)
        {
            if (!Attributes.At(ai)[0].IsEmpty())
            {
                return false;
            }
        }

        return GetLineText(line).Length == 0;
    }

    private void ShiftLines(int firstLine, int deltaA, int deltaT)
    {
        if (deltaA == 0 && deltaT == 0)
        {
            return;
        }

        for (int line = firstLine + removedLines; line < lines.Count; ++line)
        {
            lines[line] = new Index { ai = lines[line].ai + deltaA, ti = lines[line].ti + deltaT };
        }
    }

    private void InsertBlankLine(int line, int width, Attribute attribute)
    {
        Index at = line < LineCount ? LineStart(line) : new Index { ai = Attributes.Count, ti = Text.Count };

        if (blankText.Length != width)
        {
            blankText = new string(' ', width).ToCharArray();
            blankAttributes = new Attribute[width];
        }

        if (attribute.IsEmpty())
        {
            Attributes.Insert(at.ai, blankAttributes);
        }
        else
        {
            Attributes.Insert(at.ai, Enumerable.Repeat(attribute, width).ToArray());
        }

        Text.Insert(at.ti, blankText);
        lines.Insert(line + removedLines, new Index { ai = at.ai + deletedA, ti = at.ti + deletedT });
        ShiftLines(line + 1, width, width);
    }

    private void RemoveLine(int line)
    {
        Index start = LineStart(line);
        Index end = LineEnd(line);
        int countA = end.ai - start.ai;
        int countT = end.ti - start.ti;

        Attributes.Delete(start.ai, countA);
        Text.Delete(start.ti, countT);

        if (line == 0)
        {
            deletedA += countA;
            deletedT += countT;

            if (++removedLines >= 4096)
            {
                lines.RemoveRange(0, removedLines);
                removedLines = 0;
            }
        }
        else
        {
            lines.RemoveAt(line + removedLines);
            ShiftLines(line, -countA, -countT);
        }
    }

    private void TrimHistory()
    {
        while (ScreenTop > LineCountMax)
        {
            RemoveLine(0);
        }
    }
}
