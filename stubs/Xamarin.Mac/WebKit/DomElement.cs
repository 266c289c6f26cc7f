// Stand-in for Xamarin.Mac's WebKit.DomElement: an element of a parsed page, with its attributes.
using AngleSharp.Dom;

namespace WebKit
{
    public class DomElement : DomNode
    {
        internal DomElement(IElement element, DomDocument ownerDocument)
            : base(element, ownerDocument)
        {
        }

        internal IElement Element => (IElement)Node;

        public string LocalName => Element.LocalName;

        public DomElement ParentElement => OwnerDocument.Wrap(Element.ParentElement) as DomElement;

        /// <summary>
        /// Null when the element has no such attribute.
        /// </summary>
        public string GetAttribute(string name) => Element.GetAttribute(name);
    }
}
