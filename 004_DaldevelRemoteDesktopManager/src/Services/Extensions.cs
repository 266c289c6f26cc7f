/*
 * Extension helpers for AppKit and WebKit. They add items to and clear array controllers, test
 * point containment, walk DOM trees and frame hierarchies, click elements, navigate web views,
 * move outline-view selection and convert sequences to NSMutableArray. Most of them return quietly
 * or return an empty result when given a null receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using AppKit;
using CoreGraphics;
using Daldevel.RemoteDesktopManager.Business;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class Extensions
    {
        public static void AddRange(this NSArrayController arrayController, IEnumerable<NSObject> values)
        {
            if (arrayController == null || values == null)
                return;

            foreach (var value in values)
            {
                arrayController.AddObject(value);
            }
        }

        /// <summary>
        /// Edges count as inside: a point exactly on the rectangle's border returns true.
        /// </summary>
        public static bool ContainsPoint(this CGRect rect, CGPoint point)
        {
            return rect.GetMinX() <= point.X && rect.GetMaxX() >= point.X && rect.GetMinY() <= point.Y && rect.GetMaxY() >= point.Y;
        }

        /// <summary>
        /// Yields the node itself first when it matches, then its descendants depth-first in
        /// document order. This is recursive, so a very deep DOM means deep nested iterators.
        /// </summary>
        public static IEnumerable<T> All<T>(this DomNode node) where T : DomNode
        {
            if (null == node)
                yield break;

            if (node is T match)
                yield return match;

            foreach (DomNode child in node.ChildNodes)
            {
                foreach (var descendant in child.All<T>())
                    yield return descendant;
            }
        }

        public static void Clear(this NSArrayController arrayController)
        {
            if (arrayController == null)
                return;

            // Rows are removed from the end so the indices still to be removed stay valid as the
            // arranged objects shrink.
            for (var i = arrayController.ArrangedObjects().Length - 1; i >= 0; --i)
            {
                arrayController.RemoveAt(i);
            }
        }

        /// <summary>
        /// Input and button elements use their native click. Any other element is clicked through
        /// JavaScript, looked up by its id attribute, and only when a web view is supplied.
        /// </summary>
        public static void Click(this DomHtmlElement element, WebView webView)
        {
            DomHtmlInputElement input = null;
            DomHtmlButtonElement button = null;

            input = element as DomHtmlInputElement;
            if (input != null)
            {
                input.Click();
                return;
            }

            button = element as DomHtmlButtonElement;
            if (button != null)
            {
                button.Click();
                return;
            }

            webView?.StringByEvaluatingJavaScriptFromString("document.getElementById('" + element.GetAttribute("id") + "').click();");
        }

        /// <summary>
        /// Collects matching elements from the frame's document first, then recurses into each
        /// child frame, so results follow frame nesting order.
        /// </summary>
        public static IEnumerable<T> GetAllElements<T>(this WebFrame frame) where T : DomElement
        {
            if (frame == null || frame.DomDocument == null)
                return Array.Empty<T>();

            var elements = new List<T>();

            elements.AddRange(frame.DomDocument.All<T>());

            if (frame.ChildFrames != null)
            {
                foreach (var childFrame in frame.ChildFrames)
                {

                    elements.AddRange(childFrame.GetAllElements<T>());
                }
            }

            return elements;
        }

        public static bool IsSameWebFrameOrChild(this WebFrame mainFrame, WebFrame frame)
        {
            var childFrame = frame;
            // Walks from the given frame up through its parents, comparing each with mainFrame.
            // The loop also stops when a frame's handle equals the one just visited, so a parent
            // chain that returns the same native frame cannot spin forever.
            for (var handle = IntPtr.Zero; childFrame != null && childFrame.Handle != handle; handle = childFrame.Handle, childFrame = childFrame.ParentFrame)
            {
                if (mainFrame == childFrame)
                {
                    return true;
                }
            }

            return false;
        }

        public static void Navigate(this WebView browser, string address)
        {
            if (browser == null || string.IsNullOrWhiteSpace(address))
                return;

            // Only the part before '?' is checked for a scheme, so characters in the query cannot
            // make the parse fail. Null from the parse means nothing is loaded.
            var nsUrl = NSUrl.FromString(address.Split('?')[0]);

            if (nsUrl == null)
                return;

            if (string.IsNullOrEmpty(nsUrl.Scheme))
            {
                address = "http://" + address;
            }

            browser.MainFrameUrl = address;
        }

        /// <summary>
        /// This overload mirrors the one above for WKWebView, but it rejects only null or empty
        /// addresses; whitespace is still passed to the parse.
        /// </summary>
        public static void Navigate(this WKWebView browser, string address)
        {
            if (browser == null || string.IsNullOrEmpty(address))
                return;

            var nsUrl = NSUrl.FromString(address.Split('?')[0]);

            if (nsUrl == null)
                return;

            if (string.IsNullOrEmpty(nsUrl.Scheme))
            {
                address = "http://" + address;
            }

            browser.LoadRequest(NSUrlRequest.FromUrl(NSUrl.FromString(address)));
        }

        public static void SelectNext(this NSOutlineView outlineView, bool extendSelection = false, bool makeFirstResponder = false)
        {
            if (outlineView == null || outlineView.RowCount <= 0)
                return;

            if (makeFirstResponder && outlineView.Window != null)
            {
                outlineView.Window.MakeFirstResponder(outlineView);
            }

            // With nothing selected, moving down selects the first row.
            if (outlineView.SelectedRowCount == 0)
            {
                outlineView.SelectRow(0, extendSelection);
                outlineView.ScrollRowToVisible(0);
            }
            else
            {
                // At the last row the selection stays put rather than wrapping. With 5 rows and
                // row 4 selected, row 4 is selected again.
                var row = outlineView.SelectedRow == outlineView.RowCount - 1 ? outlineView.SelectedRow : outlineView.SelectedRow + 1;

                outlineView.SelectRow(row, extendSelection);
                outlineView.ScrollRowToVisible(row);
            }
        }

        public static void SelectPrevious(this NSOutlineView outlineView, bool extendSelection = false, bool makeFirstResponder = false)
        {
            if (outlineView == null || outlineView.RowCount <= 0)
                return;

            if (makeFirstResponder && outlineView.Window != null)
            {
                outlineView.Window.MakeFirstResponder(outlineView);
            }

            // With nothing selected, moving up selects the last row; at row 0 the selection stays
            // on row 0.
            if (outlineView.SelectedRowCount == 0)
            {
                outlineView.SelectRow(outlineView.RowCount - 1, extendSelection);
                outlineView.ScrollRowToVisible(outlineView.RowCount - 1);
            }
            else
            {
                var row = outlineView.SelectedRow == 0 ? 0 : outlineView.SelectedRow - 1;

                outlineView.SelectRow(row, extendSelection);
                outlineView.ScrollRowToVisible(row);
            }
        }

        /// <summary>
        /// A null sequence gives an empty array rather than null.
        /// </summary>
        public static NSMutableArray ToNSMutableArray<T>(this IEnumerable<T> values) where T : NSObject
        {
            var nsMutableArray = new NSMutableArray();

            if (values != null)
            {
                foreach (var value in values)
                {
                    nsMutableArray.Add(value);
                }
            }

            return nsMutableArray;
        }

        public static string Type(this DomHtmlElement htmlElement)
        {
            if (htmlElement == null)
                return string.Empty;

            // The explicit type attribute wins. Only when it is empty does an input element fall
            // back to its Type property.
            var type = htmlElement.GetAttribute("type");

            if (string.IsNullOrEmpty(type))
            {
                if (htmlElement is DomHtmlInputElement input)
                {
                    type = input.Type;
                }
            }

            return type;
        }
    }
}
