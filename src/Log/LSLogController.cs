/*
 * Keeps an in-memory, size-capped list of log messages for the UI and appends each message to one
 * text file per session. Initialize must run first: it creates the log folders, prunes old files,
 * fixes the session file name and subscribes to log events. Each log event is then moved onto the
 * WPF dispatcher thread, stored in the list, announced to listeners and written to disk, in that
 * order. Destroy unsubscribes from log events and empties the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HolodeckClient.Event;
using HolodeckClient.Utils;

namespace HolodeckClient.Log
{
    /// <summary>
    /// One log entry as kept in the list and handed to listeners; date is set when the entry is
    /// created, not when it is written.
    /// </summary>
    public class LSLogMessageDescription
    {
        public DateTime date;
        public string message;
        public LSLogMessageType type;
    }

    public static class LSLogController
    {
        /// <summary>
        /// Holds at most m_maxMessageCount entries, oldest first; listeners receive this same list
        /// object, not a copy.
        /// </summary>
        public static List<LSLogMessageDescription> messages = new List<LSLogMessageDescription>();

        public static LogMessageChangedEvent logMessageChangeListeners;

        /// <summary>
        /// Number of newest .txt files RemoveOldestFile keeps in a folder.
        /// </summary>
        private static int m_maxLogFileCount = 10;
        private static int m_maxMessageCount = 300;

        public static string appLogPath;

        /// <summary>
        /// Session timestamp set once in Initialize and used in the file name, so every message of
        /// one run lands in the same file.
        /// </summary>
        private static string m_date;
        private static string m_dirPath;

        /// <summary>
        /// Has the same signature as AddLogMessage so it can be handed to Dispatcher.Invoke.
        /// </summary>
        private delegate void LogCallback(LSLogMessageType _type, string _msg);

        public static string LogPath { get => m_dirPath; }

        public static void Initialize()
        {
            try
            {
                if (!Directory.Exists(LSSettings.LogsPath))
                {
                    Directory.CreateDirectory(LSSettings.LogsPath);
                }
                appLogPath = LSSettings.LogsPath + Path.DirectorySeparatorChar + "Apps";
                if (!Directory.Exists(appLogPath))
                {
                    Directory.CreateDirectory(appLogPath);
                }
                else
                {
                    // Only an existing Apps folder is pruned; a freshly created one has nothing to
                    // remove.
                    RemoveOldestFile(appLogPath);
                }
            }
            catch (Exception)
            {
                // Sometimes this fails, but this does not cause problems with the logs.
            }

            m_date = DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss");
            m_dirPath = LSSettings.LogsPath;
            // Runs outside the try block, but RemoveOldestFile catches its own errors.
            RemoveOldestFile(m_dirPath);

            // Subscribing last means no log event reaches WriteLogFile before m_dirPath and m_date
            // are set.
            LSEventHandler.logEventListener += OnLogEvent;
        }

        public static void Destroy()
        {
            try
            {
                LSEventHandler.logEventListener -= OnLogEvent;
                ClearLog();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Add log message to application and create log file entry.
        /// </summary>
        /// <param name="_type">Log message type.</param>
        /// <param name="_msg">Message.</param>
        public static void AddLogMessage(LSLogMessageType _type, string _msg)
        {
            LSLogMessageDescription message = new LSLogMessageDescription();
            message.date = DateTime.Now;
            message.message = _msg;
            message.type = _type;

            // With the cap of 300, the 301st message first removes index 0, the oldest, so the
            // count stays at 300.
            if (messages.Count < m_maxMessageCount)
            {
                messages.Add(message);
            }
            else
            {
                messages.RemoveAt(0);
                messages.Add(message);
            }

            // Listeners are notified before the file write, so the entry is already in the list
            // even if writing throws.
            MessagesChanged();
            WriteLogFile(message);
        }

        /// <summary>
        /// Clear list of log messages.
        /// </summary>
        public static void ClearLog()
        {
            if (messages != null)
            {
                messages.Clear();
                MessagesChanged();
            }
        }

        /// <summary>
        /// Called when messages are changed (add, remove, clear).
        /// </summary>
        public static void MessagesChanged()
        {
            if (logMessageChangeListeners != null)
            {
                logMessageChangeListeners(messages);
            }
        }

        #region File IO function:

        private static void WriteLogFile(LSLogMessageDescription _desc)
        {
            // The writer is opened in append mode and disposed for every message; it needs
            // m_dirPath and m_date from Initialize.
            using (StreamWriter writer = new StreamWriter(Path.Combine(m_dirPath, "HCC-Log_" + m_date + ".txt"), true))
            {
                // The timestamp in the file line is read again at write time rather than taken
                // from _desc.date.
                writer.WriteLine(_desc.type.ToString() + " --- [" + DateTime.Now.ToString("dd-MM-yyyy  HH:mm:ss") + "]: " + _desc.message);
            }
        }

        public static void RemoveOldestFile(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    return;
                }
                DirectoryInfo hdDirectoryInWhichToSearch = new DirectoryInfo(directory);
                // Only .txt files directly inside the folder are counted; subfolders such as Apps
                // are not searched.
                List<FileInfo> filesInDir = new List<FileInfo>(hdDirectoryInWhichToSearch.GetFiles("*.txt", SearchOption.TopDirectoryOnly));

                // Below 10 files nothing is removed; at exactly 10 the sort runs but the loop
                // deletes nothing.
                if (filesInDir.Count == 0 || filesInDir.Count < m_maxLogFileCount)
                {
                    return;
                }
                filesInDir = (from x in filesInDir orderby x.CreationTime select x).ToList();
                // After the reverse, index 0 is the newest file, so indices 10 and up are the
                // oldest: with 13 files, the three oldest are deleted.
                filesInDir.Reverse();
                for (int i = filesInDir.Count - 1; i >= 0; i--)
                {
                    if (i >= m_maxLogFileCount)
                    {
                        filesInDir[i].Delete();
                    }
                }

            }
            catch (Exception e)
            {
                LSConsole.WriteLine("Error deleting log file: " + e.Message, ConsoleColor.Gray);
            }
        }

        #endregion

        /// <summary>
        /// Receives any type of log event.
        /// </summary>
        /// <param name="_type">Log message type</param>
        /// <param name="_msg">Message</param>
        private static void OnLogEvent(LSLogMessageType _type, string _msg)
        {
            try
            {
                // Calls from another thread are marshalled to the application's dispatcher thread
                // through a synchronous Invoke, which blocks the caller until AddLogMessage
                // returns.
                if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    LogCallback d = new LogCallback(AddLogMessage);
                    System.Windows.Application.Current.Dispatcher.Invoke(
                        d,
                        new object[] { _type, _msg }
                    );
                }
                else
                {
                    AddLogMessage(_type, _msg);
                }
            }
            catch (Exception e)
            {
                // Any failure, including one inside AddLogMessage, is reported only on the
                // console.
                Console.WriteLine(e.Message);
            }
        }

        private static void DebugLogController()
        {
            // Dispatches five rounds of one INFO, one WARNING and one ERROR message, one second
            // apart, from a background thread, so the dispatcher path in OnLogEvent is exercised.
            Task.Run(() =>
            {
                for (int i = 0; i < 5; ++i)
                {
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Hello world!");
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.WARNING, "Hello world Warning!");
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Hello world Error!");

                    System.Threading.Thread.Sleep(1000);
                }
            });
        }
    }
}
