using System;
using System.Collections.Generic;

namespace MediaSuite.Core
{
    /// <summary>
    /// Raised when a loading status shows while none did
    /// </summary>
    public delegate void BeginLoadingStatusEvent(object sender, LoadingStatusEventArgs args);

    /// <summary>
    /// Raised when the text of the loading status that shows changes
    /// </summary>
    public delegate void ChangeLoadingStatusEvent(object sender, LoadingStatusEventArgs args);

    /// <summary>
    /// Raised when the last loading status ends
    /// </summary>
    public delegate void EndLoadingStatusEvent(object sender, LoadingStatusEventArgs args);

    /// <summary>
    /// The text of a loading status
    /// </summary>
    public class LoadingStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for a status text
        /// </summary>
        public LoadingStatusEventArgs(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Gets the status text
        /// </summary>
        public string Text { get; private set; }
    }

    /// <summary>
    /// Loading statuses that the program begins and ends, told to every live instance
    /// </summary>
    public class LoadingStatus
    {
        #region Fields
        private static readonly List<KeyValuePair<Guid, string>> m_Statuses = new List<KeyValuePair<Guid, string>>();
        private static readonly List<WeakReference<LoadingStatus>> m_Listeners = new List<WeakReference<LoadingStatus>>();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an instance that raises the events of every status
        /// </summary>
        public LoadingStatus()
        {
            m_Listeners.Add(new WeakReference<LoadingStatus>(this));
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when a status shows while none did
        /// </summary>
        public event BeginLoadingStatusEvent BeginStatus;

        /// <summary>
        /// Raised when the status text that shows changes
        /// </summary>
        public event ChangeLoadingStatusEvent ChangeStatus;

        /// <summary>
        /// Raised when the last status ends
        /// </summary>
        public event EndLoadingStatusEvent EndStatus;
        #endregion

        #region Methods
        /// <summary>
        /// Shows a status text and returns its id
        /// </summary>
        public static Guid BeginLoadingStatus(string text)
        {
            Guid id = Guid.NewGuid();
            bool first = m_Statuses.Count == 0;
            m_Statuses.Add(new KeyValuePair<Guid, string>(id, text));

            LoadingStatusEventArgs args = new LoadingStatusEventArgs(text);
            if (first)
            {
                RaiseOnListeners(status => status.BeginStatus?.Invoke(status, args));
            }
            else
            {
                RaiseOnListeners(status => status.ChangeStatus?.Invoke(status, args));
            }

            return id;
        }

        /// <summary>
        /// Ends the status with this id
        /// </summary>
        public static void EndLoadingStatus(Guid id)
        {
            int index = m_Statuses.FindIndex(status => status.Key == id);
            if (index < 0)
            {
                return;
            }

            m_Statuses.RemoveAt(index);
            if (m_Statuses.Count == 0)
            {
                LoadingStatusEventArgs args = new LoadingStatusEventArgs(null);
                RaiseOnListeners(status => status.EndStatus?.Invoke(status, args));
            }
            else
            {
                LoadingStatusEventArgs args = new LoadingStatusEventArgs(m_Statuses[m_Statuses.Count - 1].Value);
                RaiseOnListeners(status => status.ChangeStatus?.Invoke(status, args));
            }
        }

        private static void RaiseOnListeners(Action<LoadingStatus> raise)
        {
            foreach (WeakReference<LoadingStatus> listener in m_Listeners.ToArray())
            {
                LoadingStatus status;
                if (listener.TryGetTarget(out status))
                {
                    raise(status);
                }
                else
                {
                    m_Listeners.Remove(listener);
                }
            }
        }
        #endregion
    }
}
