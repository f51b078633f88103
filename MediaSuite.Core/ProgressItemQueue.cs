using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MediaSuite.Core
{
    /// <summary>
    /// Raised when the queue's items are done, one failed or one was stopped
    /// </summary>
    public delegate void ProgressQueueCompletedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Runs its items one after another off the UI thread and reports their progress
    /// on the thread that created the queue
    /// </summary>
    public class ProgressItemQueue
    {
        #region Fields
        private readonly List<ProgressItem> m_Items = new List<ProgressItem>();
        private readonly SynchronizationContext m_Context = SynchronizationContext.Current;
        private ProgressItem m_CurrentItem;
        #endregion

        #region Events
        /// <summary>
        /// Raised once, when the items are done, one failed or one was stopped
        /// </summary>
        public event ProgressQueueCompletedEventHandler ProgressQueueCompleted;

        /// <summary>
        /// Raised when the progress changes
        /// </summary>
        public event EventHandler UpdateDisplay;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the progress of all the items, from 0 to 100
        /// </summary>
        public double PercentComplete
        {
            get
            {
                double total = m_Items.Sum(item => item.TotalBytes);
                return total > 0 ? Math.Min(100.0, m_Items.Sum(item => item.CompletedBytes) * 100.0 / total) : 0;
            }
        }

        /// <summary>
        /// Gets the message of the failure that ended the queue, or null
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Gets whether an item was stopped
        /// </summary>
        public bool Canceled { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Adds an item to the queue
        /// </summary>
        public void Add(ProgressItem item)
        {
            item.ProgressChanged += Item_ProgressChanged;
            m_Items.Add(item);
        }

        /// <summary>
        /// Starts running the items off the UI thread
        /// </summary>
        public void StartCurrentItem()
        {
            Thread thread = new Thread(ProcessItems);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Asks the running item to stop
        /// </summary>
        public void StopCurrentItem()
        {
            ProgressItem item = m_CurrentItem;
            if (item != null)
            {
                item.Stop();
            }
        }

        private void ProcessItems()
        {
            foreach (ProgressItem item in m_Items)
            {
                m_CurrentItem = item;
                try
                {
                    item.Run();
                }
                catch (Exception ex)
                {
                    if (!item.IsStopped)
                    {
                        ErrorMessage = ex.Message;
                    }
                }

                Canceled = item.IsStopped;
                if (Canceled || ErrorMessage != null)
                {
                    break;
                }
            }

            m_CurrentItem = null;
            Post(() => ProgressQueueCompleted?.Invoke(this, EventArgs.Empty));
        }

        private void Item_ProgressChanged(object sender, EventArgs e)
        {
            Post(() => UpdateDisplay?.Invoke(this, EventArgs.Empty));
        }

        private void Post(Action raise)
        {
            if (m_Context != null)
            {
                m_Context.Post(state => raise(), null);
            }
            else
            {
                raise();
            }
        }
        #endregion
    }
}
