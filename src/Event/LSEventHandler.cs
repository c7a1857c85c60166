using HolodeckClient.Log;
using System.Windows;

namespace HolodeckClient.Event
{
    /**
     * This class is a centralized event handler, 
     * that is in charge of segregate different types of events 
     * and to dispatch them to all listeners.
     */
    public static class LSEventHandler
    {
        #region listeners

        /**
         * Log event listener.
         */
        public static event LSLogEvent logEventListener;

        /**
         * Remote event listener.
         */
        public static event LSRemoteEvent remoteEventListener;

        /**
         * Local event listener.
         */
        public static event LSLocalEvent localEventListener;

        #endregion

        #region methods

        /**
         * Static class
         */
        public static void Initialize() { }
        /// <summary>
        /// Nothing is set up or torn down here; subscribers add and remove themselves.
        /// </summary>
        public static void Destroy() { }

        /**
         * Dispatch a log event.
         */
        public static void DispatchLogEvent(LSLogMessageType _type, string _msg)
        {
            // Log events are invoked on the caller's thread with no dispatcher switch, so handlers
            // that touch the UI must marshal it themselves.
            if (logEventListener != null)
                logEventListener(_type, _msg);
        }

        /**
         * Dispatch a remote event.
         */
        public static void DispatchRemoteEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            // With no subscribers nothing happens, not even a thread switch.
            if (remoteEventListener != null)
            {
                // When called off the UI thread, this re-enters itself synchronously on the
                // dispatcher, so the listeners always run on the UI thread and the caller blocks
                // until they finish.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    LSRemoteEvent remoteEvent = DispatchRemoteEvent;
                    Application.Current.Dispatcher.Invoke(remoteEvent, _module, _internalEvent, _data);
                    return;
                }

                remoteEventListener(_module, _internalEvent, _data);
            }
        }

        /**
         * Dispatch a local event.
         */
        public static void DispatchLocalEvent(LSModule _module, int _internalEvent, params object[] _data)
        {
            if (localEventListener != null)
            {
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    LSLocalEvent localEvent = DispatchLocalEvent;
                    Application.Current.Dispatcher.Invoke(localEvent, _module, _internalEvent, _data);
                    return;
                }

                localEventListener(_module, _internalEvent, _data);
            }
        }

        #endregion

    }
}
