using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class SortableBindingList<T> : BindingList<T>
    {
        public T[] ToArray()
        {
            var result = new T[Count];
            CopyTo(result, 0);
            return result;
        }

        public void AddRange(IEnumerable<T> items)
        {
            RaiseListChangedEvents = false;
            try
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                RaiseListChangedEvents = true;
                ResetBindings();
            }
        }

        public void Sort(Comparison<T> comparison)
        {
            var items = new List<T>(this);
            items.Sort(comparison);
            RaiseListChangedEvents = false;
            try
            {
                ClearItems();
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                RaiseListChangedEvents = true;
                ResetBindings();
            }
        }
    }
}
