// Stand-in for Xamarin.Mac's WebKit.DomHtmlElement: an HTML element. Like the framework's, it has no Type.
using AngleSharp.Html.Dom;

namespace WebKit
{
    public class DomHtmlElement : DomElement
    {
        internal DomHtmlElement(IHtmlElement element, DomDocument ownerDocument)
            : base(element, ownerDocument)
        {
        }
    }
}
