// Stand-in for Xamarin.Mac's Foundation.NSTimer: a repeating timer whose action runs on the main run loop.
using System;
using System.Threading;

namespace Foundation
{
    public class NSTimer : NSObject
    {
        private readonly Timer timer;
        private volatile bool valid = true;

        private NSTimer(double seconds, Action<NSTimer> action)
        {
            int period = Math.Max(1, (int)(seconds * 1000));
            timer = new Timer(_ =>
            {
                if (valid)
                {
                    NSRunLoop.Main.Invoke(() =>
                    {
                        if (valid)
                        {
                            action(this);
                        }
                    }, wait: false);
                }
            }, null, period, period);
        }

        public bool IsValid => valid;

        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action)
        {
            return new NSTimer(seconds, action);
        }

        public void Invalidate()
        {
            valid = false;
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        protected override void Dispose(bool disposing)
        {
            valid = false;
            timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
