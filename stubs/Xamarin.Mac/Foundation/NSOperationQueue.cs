// Stand-in for Xamarin.Mac's Foundation.NSOperationQueue: runs added actions on the thread pool.
using System;
using System.Threading.Tasks;

namespace Foundation
{
    public class NSOperationQueue : NSObject
    {
        public void AddOperation(Action operation) => Task.Run(operation);
    }
}
