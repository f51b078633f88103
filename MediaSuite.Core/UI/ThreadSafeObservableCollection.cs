using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace MediaSuite.Core.UI
{
    /// <summary>
    /// An ObservableCollection that may be changed from any thread; the changes are made,
    /// and raised, on the thread that created it
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher m_Dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Clears the collection on the creating thread
        /// </summary>
        protected override void ClearItems()
        {
            OnCreatingThread(() => base.ClearItems());
        }

        /// <summary>
        /// Inserts an item on the creating thread
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            OnCreatingThread(() => base.InsertItem(index, item));
        }

        /// <summary>
        /// Moves an item on the creating thread
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            OnCreatingThread(() => base.MoveItem(oldIndex, newIndex));
        }

        /// <summary>
        /// Removes an item on the creating thread
        /// </summary>
        protected override void RemoveItem(int index)
        {
            OnCreatingThread(() => base.RemoveItem(index));
        }

        /// <summary>
        /// Replaces an item on the creating thread
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            OnCreatingThread(() => base.SetItem(index, item));
        }

        private void OnCreatingThread(Action change)
        {
            if (m_Dispatcher.CheckAccess())
            {
                change();
            }
            else
            {
                m_Dispatcher.Invoke(change);
            }
        }
    }
}
