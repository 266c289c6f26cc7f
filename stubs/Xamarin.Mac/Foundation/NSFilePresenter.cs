// Stand-in for Xamarin.Mac's Foundation.NSFilePresenter: an object that presents a file to readers; the file
// coordinator asks it to relinquish the file before a reader reads it.
using System;

namespace Foundation
{
    public delegate void NSFilePresenterReacquirer(Action reacquirer);

    public abstract class NSFilePresenter : NSObject
    {
        public abstract NSUrl PresentedItemUrl { get; }

        public abstract NSOperationQueue PresentedItemOperationQueue { get; }

        public virtual void RelinquishPresentedItemToReader(NSFilePresenterReacquirer readerAction)
        {
            readerAction(() => { });
        }
    }
}
