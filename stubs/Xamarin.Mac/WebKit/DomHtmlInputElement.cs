// Stand-in for Xamarin.Mac's WebKit.DomHtmlInputElement: an input of a parsed page. A click on a submit input
// submits its form in the frame, as a browser does when no script handles the click.
using AngleSharp.Html.Dom;

namespace WebKit
{
    public class DomHtmlInputElement : DomHtmlElement
    {
        internal DomHtmlInputElement(IHtmlInputElement element, DomDocument ownerDocument)
            : base(element, ownerDocument)
        {
        }

        private IHtmlInputElement Input => (IHtmlInputElement)Node;

        /// <summary>
        /// The type in lower case; text when the attribute is missing or unknown.
        /// </summary>
        public string Type => Input.Type;

        public string Value
        {
            get => Input.Value;
            set => Input.Value = value;
        }

        public void Click()
        {
            if (Input.Form != null && (Type == "submit" || Type == "image"))
            {
                OwnerDocument.Frame.Submit(Input.Form, Input);
            }
            else if (Type == "checkbox" || Type == "radio")
            {
                Input.IsChecked = Type == "radio" || !Input.IsChecked;
            }
        }
    }
}
