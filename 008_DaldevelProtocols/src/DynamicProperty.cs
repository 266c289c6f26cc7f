/*
 * Wraps one value of any type behind a private lock so each get or set is atomic across threads; a
 * read followed by a write is not protected as a unit.
 */
using System.Threading;

namespace Daldevel.Protocols
{
    internal class DynamicProperty<T>
    {
        private T value;
        private readonly Lock mutex = new ();

        public DynamicProperty(T initial)
        {
            value = initial;
        }

        public T Value
        {
            get
            {
                lock (mutex)
                {
                    return value;
                }
            }
            set
            {
                lock (mutex)
                {
                    this.value = value;
                }
            }
        }
    }
}
