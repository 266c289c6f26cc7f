namespace Daldevel.Protocols.Core;

// The Attribute flags under the names the syntax colouring uses.
internal static class AttributeFlag
{
    public const uint AF_BACKHIGHLIGHT = Attribute.USE_BACK_HIGHLIGHT;
    public const uint AF_BACKHIGHLIGHTRGBCOLOR = Attribute.TRUE_BACK_HIGHLIGHT;
    public const uint AF_TEXTHIGHLIGHT = Attribute.USE_TEXT_HIGHLIGHT;
    public const uint AF_TEXTHIGHLIGHTRGBCOLOR = Attribute.TRUE_TEXT_HIGHLIGHT;
    public const uint AF_UNDERLINED = Attribute.SYNTAX_UNDERLINE;
    public const uint AF_BOLD = Attribute.SYNTAX_BOLD;
    public const uint AF_SYNTAXCOLORDONE = Attribute.SYNTAX_HIGHLIGHT_DONE;
}
