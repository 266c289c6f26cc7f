// Stand-in for Xamarin.Mac's WebKit.DomDocument: a page that a frame loaded, parsed by AngleSharp. Each node of it is
// given out as one object, so that the same node compares equal.
using System.Collections.Generic;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;

namespace WebKit
{
    public class DomDocument : DomNode
    {
        private readonly Dictionary<INode, DomNode> nodes = new Dictionary<INode, DomNode>();

        internal DomDocument(IDocument document, WebFrame frame)
            : base(document, null)
        {
            Frame = frame;
            nodes[document] = this;
        }

        internal WebFrame Frame { get; }

        internal IDocument Document => (IDocument)Node;

        public DomHtmlElement Body => Wrap(Document.Body) as DomHtmlElement;

        /// <summary>
        /// The host name of the page's address.
        /// </summary>
        public string Domain => Document.Domain;

        internal DomNode Wrap(INode node)
        {
            if (node == null)
                return null;
            if (!nodes.TryGetValue(node, out DomNode wrapped))
            {
                wrapped = node switch
                {
                    IHtmlInputElement input => new DomHtmlInputElement(input, this),
                    IHtmlButtonElement button => new DomHtmlButtonElement(button, this),
                    IHtmlElement html => new DomHtmlElement(html, this),
                    IElement element => new DomElement(element, this),
                    _ => new DomNode(node, this)
                };
                nodes[node] = wrapped;
            }
            return wrapped;
        }
    }
}
