// Stand-in for Xamarin.Mac's WebKit.DomHtmlButtonElement: a button of a parsed page; a click on a submit button
// submits its form in the frame.
using AngleSharp.Html.Dom;

namespace WebKit
{
    public class DomHtmlButtonElement : DomHtmlElement
    {
        internal DomHtmlButtonElement(IHtmlButtonElement element, DomDocument ownerDocument)
            : base(element, ownerDocument)
        {
        }

        public void Click()
        {
            var button = (IHtmlButtonElement)Node;
            if (button.Form != null && button.Type == "submit")
            {
                OwnerDocument.Frame.Submit(button.Form, button);
            }
        }
    }
}
