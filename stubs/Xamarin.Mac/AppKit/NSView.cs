// Stand-in for Xamarin.Mac's AppKit.NSView: a view by its frame (no window, nothing is drawn). Changing the frame's
// size goes through SetFrameSize, which views override to follow their size; SetNeedsDisplay only marks the view.
using CoreGraphics;

namespace AppKit
{
    public class NSView : NSResponder
    {
        private CGRect frame;

        public NSView()
        {
        }

        public NSView(System.IntPtr handle)
        {
        }

        public NSView(CGRect frameRect)
        {
            frame = frameRect;
        }

        public virtual CGRect Frame
        {
            get => frame;
            set
            {
                frame.X = value.X;
                frame.Y = value.Y;
                SetFrameSize(new CGSize(value.Width, value.Height));
            }
        }

        public virtual bool NeedsDisplay { get; set; }

        public virtual void SetFrameSize(CGSize newSize)
        {
            frame.Width = (System.Runtime.InteropServices.NFloat)newSize.Width;
            frame.Height = (System.Runtime.InteropServices.NFloat)newSize.Height;
        }

        public void SetNeedsDisplay() => NeedsDisplay = true;
    }
}
