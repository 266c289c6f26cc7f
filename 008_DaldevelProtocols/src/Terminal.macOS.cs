using System;
using System.Collections.Generic;

using AppKit;
using SkiaSharp;
using SkiaSharp.Views.Mac;
using Daldevel.Protocols.Core;
using Attribute = Daldevel.Protocols.Core.Attribute;

namespace Daldevel.Protocols
{
    /// <summary>
    /// This class is used for highlighting keywords in the terminal. It allows the user to specify
    /// keywords and colors for these keywords. When these keyword are echoed to the terminal, they
    /// are highlighted in the specified text and background colors.
    /// </summary>
    public class SyntaxColoring
    {

        /// <summary>
        /// Gets or sets the list of syntax coloring definitions.
        /// </summary>
        public List<Item> Items { get; private set; } = new List<Item>();


        ///<summary>
        /// Returns true if there are any syntax coloring definitions.
        ///</summary>
        public bool IsActive
        {
            get
            {
                return Items.Count > 0;
            }
        }

        /// <summary>
        /// Applies the modifications made to the syntax coloring definitions in the Items collection.
        /// This method should not be called if the terminal is actively being used because this is not thread-safe.
        /// </summary>
        public void ApplyChanges()
        {
            foreach (Item item in Items)
            {
                item.Compile();
            }
        }

        /// <summary>
        /// This class defines the syntax coloring for a particular keyword.
        /// </summary>
        public class Item
        {
            private SKColor? backColor;
            private SKColor? textColor;
            internal Attribute attributes;
            internal System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("");

            /// <summary>
            /// Constructs a moddel defining a syntax coloring definition.
            /// </summary>
            /// <param name="keyword">Keyword to search for.</param>
            /// <param name="foregroundColor">Color of text matching the keyword.</param>
            /// <param name="backgroundColor">Color of the background of matching text.</param>
            /// <param name="isCompleteWord">Whether to only match complete words.</param>
            /// <param name="isCaseSensitive">Whether the match is case sensitive.</param>
            /// <param name="isUnderlined">Whether to underline the text.</param>
            /// <param name="isRegex">Whether the keyword is a regular expression.</param>
            public Item(string keyword, int foregroundColor, int backgroundColor, bool isCompleteWord, bool isCaseSensitive, bool isUnderlined, bool isRegex = false)
            {
                Keyword = keyword;
                ForegroundColor = foregroundColor;
                BackgroundColor = backgroundColor;
                IsCompleteWord = isCompleteWord;
                IsCaseSensitive = isCaseSensitive;
                IsUnderlined = isUnderlined;
                IsRegex = isRegex;
                IsEnabled = true;
            }

            /// <summary>
            /// Constructs a moddel defining a syntax coloring definition.
            /// </summary>
            /// <param name="keyword">Keyword to search for.</param>
            /// <param name="foregroundColor">Color of text matching the keyword.</param>
            /// <param name="backgroundColor">Color of the background of matching text.</param>
            /// <param name="isCompleteWord">Whether to only match complete words.</param>
            /// <param name="isCaseSensitive">Whether the match is case sensitive.</param>
            /// <param name="isUnderlined">Whether to underline the text.</param>
            /// <param name="isBold">Whether to make the text bold.</param>
            /// <param name="isRegex">Whether the keyword is a regular expression.</param>
            public Item(string keyword, int foregroundColor, int backgroundColor, bool isCompleteWord, bool isCaseSensitive, bool isUnderlined, bool isBold, bool isRegex = false)
            : this(keyword, foregroundColor, backgroundColor, isCompleteWord, isCaseSensitive, isUnderlined, isRegex)
            {
                IsBold = isBold;
            }

            /// <summary>
            /// Gets the background color of the text.
            /// </summary>
            public int BackgroundColor { get; private set; }

            /// <summary>
            /// Gets the foreground color of the text.
            /// </summary>
            public int ForegroundColor { get; private set; }

            /// <summary>
            /// Gets the bool to whether the match is case sensitive.
            /// </summary>
            public bool IsCaseSensitive { get; private set; }

            /// <summary>
            /// Gets the bool to whether to only match complete words.
            /// </summary>
            public bool IsCompleteWord { get; private set; }

            /// <summary>
            /// Gets the bool to whether this entry is enabled.
            /// </summary>
            public bool IsEnabled { get; set; }

            /// <summary>
            /// Gets the bool to whether the keyword is a regular expression.
            /// </summary>
            public bool IsRegex { get; private set; }
 
            /// <summary>
            /// Gets the bool to whether to underline the text.
            /// </summary>
            public bool IsUnderlined { get; private set; }

            /// <summary>
            /// Gets or sets the bool to whether to make the text bold.
            /// </summary>
            public bool IsBold { get; set; }
            
            /// <summary>
            /// Gets the keyword to search for.
            /// </summary>
            public string Keyword { get; private set; }

            /// <summary>
            /// Gets or sets the foreground (text) color.
            /// </summary>
            public NSColor TextColor
            {
                get
                {
                    return GetTextColor()?.ToNSColor() ?? NSColor.White;
                }
                set
                {
                    SetTextColor(value?.ToSKColor());
                }
            }

            /// <summary>
            /// Gets or sets the background color.
            /// </summary>
            public NSColor BackColor
            {
                get
                {
                    return GetBackColor()?.ToNSColor() ?? NSColor.Black;
                }
                set
                {
                    SetBackColor(value?.ToSKColor());
                }
            }

            /// <summary>
            /// Internal use only.
            /// </summary>
            internal void SetBackColor()
            {
                if (BackgroundColor >= 0)
                    attributes.BackHighlightColor = (byte)BackgroundColor;
                else if (backColor != null)
                {
                    attributes.BackHighlightR = backColor.Value.Red;
                    attributes.BackHighlightG = backColor.Value.Green;
                    attributes.BackHighlightB = backColor.Value.Blue;
                }
                else
                    attributes.BackHighlightColor = 0;
            }

            /// <summary>
            /// Internal use only.
            /// </summary>
            internal void SetTextColor()
            {
                if (ForegroundColor >= 0)
                    attributes.TextHighlightColor = (byte)ForegroundColor;
                else if (textColor != null)
                {
                    attributes.TextHighlightR = textColor.Value.Red;
                    attributes.TextHighlightG = textColor.Value.Green;
                    attributes.TextHighlightB = textColor.Value.Blue;
                }
                else
                    attributes.TextHighlightColor = 0;
            }

            /// <summary>
            /// Internal use only.
            /// </summary>
            internal UInt32 GetFlags()
            {
                UInt32 Flags = 0;
                if (BackgroundColor >= 0 || backColor != null) Flags |= AttributeFlag.AF_BACKHIGHLIGHT;
                if (BackgroundColor < 0 && backColor != null) Flags |= AttributeFlag.AF_BACKHIGHLIGHTRGBCOLOR;
                if (ForegroundColor >= 0 || textColor != null) Flags |= AttributeFlag.AF_TEXTHIGHLIGHT;
                if (ForegroundColor < 0 && textColor != null) Flags |= AttributeFlag.AF_TEXTHIGHLIGHTRGBCOLOR;
                if (IsUnderlined) Flags |= AttributeFlag.AF_UNDERLINED;
                if (IsBold) Flags |= AttributeFlag.AF_BOLD;
                return Flags ;
            }
            
            /// <summary>
            /// Internal use only.
            /// </summary>
            internal void Compile()
            {
                try
                {
                    string regexString = Keyword;
                    System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.Compiled;
                    if (!IsCaseSensitive)
                        options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
                    if (!IsRegex)
                    {
                        regexString = System.Text.RegularExpressions.Regex.Escape(regexString);
                        if (IsCompleteWord)
                            regexString = "\\b" + regexString + "\\b";
                    }
                    regex = new System.Text.RegularExpressions.Regex(regexString, options);
                    attributes.Clear();
                    attributes.Flags = GetFlags();
                    SetTextColor();
                    SetBackColor();
                }
                catch (Exception)
                {
                    // if the regex throws an exception, the regex is undefined
                    regex = new System.Text.RegularExpressions.Regex(@"\b\B", System.Text.RegularExpressions.RegexOptions.Compiled);
                }
            }

            private SKColor? GetBackColor()
            {
                return backColor;
            }

            private void SetBackColor(SKColor? value)
            {
                BackgroundColor = -1;
                backColor = value;
            }

            private SKColor? GetTextColor()
            {
                return textColor;
            }

            private void SetTextColor(SKColor? value)
            {
                ForegroundColor = -1;
                textColor = value;
            }
        }

        internal void ClearSyntaxColoring(TerminalBuffer buffer, TerminalBuffer.Index start)
        {
            for (int i = start.ai; i < buffer.Attributes.Count ; i++)
            {
                Span<Attribute> data = buffer.Attributes.At(i);

                if ((data[0].Flags & AttributeFlag.AF_SYNTAXCOLORDONE) == 0)
                    break;
                data[0].Clear(highlightMask);
            }
        }

        static readonly Attribute highlightMask = new Attribute()
        {
            Flags = AttributeFlag.AF_BACKHIGHLIGHT | AttributeFlag.AF_BACKHIGHLIGHTRGBCOLOR |
                AttributeFlag.AF_TEXTHIGHLIGHT | AttributeFlag.AF_TEXTHIGHLIGHTRGBCOLOR |
                AttributeFlag.AF_UNDERLINED | AttributeFlag.AF_BOLD | AttributeFlag.AF_SYNTAXCOLORDONE,
            TextHighlightR = 0xff,
            TextHighlightG = 0xff,
            TextHighlightB = 0xff,
            BackHighlightR = 0xff,
            BackHighlightG = 0xff,
            BackHighlightB = 0xff
        };

        static readonly Attribute doneMask = new Attribute() { Flags = AttributeFlag.AF_SYNTAXCOLORDONE };

        public void DisableAll()
        {

            foreach (Item item in Items)
                item.IsEnabled = false;

        }
        public void EnableAll()
        {

            foreach (Item item in Items)
                item.IsEnabled = true;

        }

        internal void SearchLine(TerminalBuffer buffer, TerminalBuffer.Index start, TerminalBuffer.Index end)
        {
            if (start.ai >= buffer.Attributes.Count) return;

            // to speed things up, only process this line if is has never been done.
            Attribute attribute = buffer.GetAttribute(start.ai);
            if ((attribute.Flags & AttributeFlag.AF_SYNTAXCOLORDONE) != 0) return;

            for (int rr = start.ai; rr < end.ai; rr++)
            {
                Span<Attribute> data = buffer.Attributes.At(rr);

                // Clear all highlighting
                data[0].Clear(highlightMask);
                // mark as done
                data[0].Set(doneMask);
            }

            // This gets the raw text data. There is no terminal attribute added, so we actually have to count the TextElements (graphemes) manually.
            ReadOnlyMemory<char> text = buffer.Text.GetData(start.ti, end.ti - start.ti);
            string lineOfText = new string(text.Span);
            foreach (Item item in Items)
            {
                if (item.IsEnabled)
                {
                    var charEnum = System.Globalization.StringInfo.GetTextElementEnumerator(lineOfText);
                    bool fEnum = charEnum.MoveNext();
                    int charPosition = start.ai;
                    var enumerator = item.regex.Matches(lineOfText);
                    foreach (System.Text.RegularExpressions.Match match in enumerator)
                    {
                        int end_start = match.Index;
                        // how many attributes forward?
                        while (fEnum && (charEnum.ElementIndex < end_start))
                        {
                            fEnum = charEnum.MoveNext();
                            charPosition++;
                        }

                        int end_end = match.Index + match.Length;

                        while (fEnum && (charEnum.ElementIndex < end_end))
                        {
                            Span<Attribute> menage = buffer.Attributes.At(charPosition);

                            // Clear all highlighting
                            menage[0].Clear(highlightMask);
                            menage[0].Set(item.attributes);

                            fEnum = charEnum.MoveNext();
                            charPosition++;
                        }
                    }
                }
            }
        }
    }


    public class TerminalKeyMap
    {
        public TerminalKeyMap()
        {
            this.Sequence = string.Empty;
        }

        public TerminalKeyMap(TerminalKeys key, TerminalModifier modifier, string sequence)
        {
            if (sequence == null)
            {
                throw new System.ArgumentNullException("sequence can not be null");
            }

            this.Sequence = sequence;
            this.Key = key;
            this.Modifier = modifier;
        }

        public string Sequence { get; set; }

        public TerminalKeys Key { get; set; }

        public TerminalModifier Modifier { get; set; }
    }

    public abstract class XtermStandard : Xterm
    {
        protected XtermStandard(nint handle) : base(handle)
        {
        }

        protected XtermStandard(CoreGraphics.CGRect frameRect) : base(frameRect)
        {
        }

        protected XtermStandard()
        {
        }

        protected override void AdjusTerminalSize(out bool viewSizeChanged, out bool terminalSizeChanged)
        {
            base.AdjusTerminalSize(out viewSizeChanged, out terminalSizeChanged);

            if (fixedCellCount.W > 0 && fixedCellCount.H > 0)
                // cell count is fixed, we do not change it
                return;

            // standard mode, where width at least 20 and height at least 5
            int width = Clamp(viewCellCount.W, 20, int.MaxValue);
            int heigth = Clamp(viewCellCount.H, 5, int.MaxValue);

            lock (buffer)
            {
                terminalSizeChanged = buffer.SetSize(width, heigth);
                if (terminalSizeChanged)
                {
                    // resizing the terminal force a portscroll
                    terminal.SetSize(width, heigth);
                }
            }
        }

    }
}
