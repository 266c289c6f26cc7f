/*
 * A non-reentrant async lock: the one-slot semaphore lets a single holder through LockAsync until
 * Unlock releases it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core
{
    internal class AsyncMutex
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public async Task LockAsync()
            => await this.semaphore.WaitAsync();

        public void Unlock()
            => this.semaphore.Release();
    }
}
