// Stand-in for Xamarin.Mac's WebKit.DomNode (the legacy WebKit DOM): a node of a page that AngleSharp parsed.
using AngleSharp.Dom;
using Foundation;

namespace WebKit
{
    public class DomNode : NSObject
    {
        internal DomNode(INode node, DomDocument ownerDocument)
        {
            Node = node;
            OwnerDocument = ownerDocument ?? (DomDocument)this;
        }

        internal INode Node { get; }

        internal DomDocument OwnerDocument { get; }

        public DomNode[] ChildNodes
        {
            get
            {
                var children = new DomNode[Node.ChildNodes.Length];
                for (int i = 0; i < children.Length; i++)
                {
                    children[i] = OwnerDocument.Wrap(Node.ChildNodes[i]);
                }
                return children;
            }
        }
    }
}
