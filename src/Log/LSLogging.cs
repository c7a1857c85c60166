using System;
using System.Collections.Generic;

namespace HolodeckClient.Log
{
    #region Enums
    /// <summary>
    /// Logmessage types
    /// </summary>
    public enum LSLogMessageType
    {
        /// <summary>
        /// Implicit values run INFO = 0 to DEBUG = 3, so default(LSLogMessageType) is INFO.
        /// </summary>
        INFO,
        WARNING,
        ERROR,
        DEBUG
    }
    #endregion

    /// <summary>
    /// Delegate: Event on log message changed containing change with description
    /// </summary>
    public delegate void LogMessageChangedEvent(List<LSLogMessageDescription> _desc);
}
