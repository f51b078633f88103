using System;

namespace MediaSuite.Core
{
    /// <summary>
    /// A piece of work that a ProgressItemQueue runs, with its progress in bytes
    /// </summary>
    public abstract class ProgressItem
    {
        private volatile bool m_Stopped;
        private double m_CompletedBytes;

        /// <summary>
        /// Gets or sets the title of the item
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the amount of work, in bytes or any unit the progress is reported in
        /// </summary>
        public double TotalBytes { get; set; }

        /// <summary>
        /// Gets the amount of work done, in the unit of TotalBytes
        /// </summary>
        public double CompletedBytes
        {
            get { return m_CompletedBytes; }
            protected set
            {
                m_CompletedBytes = value;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets whether the queue has asked the item to stop
        /// </summary>
        public bool IsStopped
        {
            get { return m_Stopped; }
        }

        internal event EventHandler ProgressChanged;

        /// <summary>
        /// Does the work off the UI thread; an exception ends the item with its message
        /// </summary>
        protected abstract void Process();

        internal void Run()
        {
            Process();
        }

        internal void Stop()
        {
            m_Stopped = true;
        }
    }
}
