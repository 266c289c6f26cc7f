// Stand-in for Xamarin.Mac's Foundation.NSFileCoordinator: keeps the file presenters and lets a reader read a
// presented file once its presenter has relinquished it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Foundation
{
    public class NSFileCoordinator : NSObject
    {
        private static readonly List<NSFilePresenter> presenters = new List<NSFilePresenter>();

        public static void AddFilePresenter(NSFilePresenter presenter)
        {
            lock (presenters)
            {
                presenters.Add(presenter);
            }
        }

        public static void RemoveFilePresenter(NSFilePresenter presenter)
        {
            lock (presenters)
            {
                presenters.Remove(presenter);
            }
        }

        public static NSFilePresenter[] FilePresenters
        {
            get
            {
                lock (presenters)
                {
                    return presenters.ToArray();
                }
            }
        }

        /// <summary>
        /// Runs reader on the file at url after the presenter of that file (if any) relinquished it.
        /// </summary>
        public void CoordinateRead(NSUrl url, Action<NSUrl> reader)
        {
            var presenter = FilePresenters.FirstOrDefault(x => Path.GetFullPath(x.PresentedItemUrl.Path.TrimEnd('/')) == Path.GetFullPath(url.Path.TrimEnd('/')));

            if (presenter == null)
            {
                reader(url);
                return;
            }

            presenter.RelinquishPresentedItemToReader(reacquirer =>
            {
                reader(url);
                reacquirer();
            });
        }
    }
}
