/*
 * Embeds an external process in the WPF interface. BuildWindowCore creates a native container
 * window, starts the process with arguments, and records the first child window found inside the
 * container as HostWindowPointer. Mouse activation and parent-notify messages send WM_ACTIVATE to
 * that child, and deactivating the main window sends it the inactive state. Size changes are
 * converted from device-independent units to pixels and applied with MoveWindow. DestroyWindow
 * unhooks the main-window events and disposes the host. Disposal runs DestroyWindowCore, which
 * waits for the process, kills it if needed, and then destroys the container.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using HolodeckClient.Applications.HostWindowView;
using HolodeckClient.Event;
using HolodeckClient.Log;
using HolodeckClient.Utils;

namespace HolodeckClient.Applications
{
    public class LSHostWindowController : HwndHost
    {
        #region Imports Windows Controll

        /// <summary>
        /// Signature of the EnumChildWindows callback. Returning 0 from the callback stops the
        /// enumeration.
        /// </summary>
        internal delegate int WindowEnumProc(IntPtr hwnd, IntPtr lparam);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateWindowEx(
        int dwExStyle,
        string lpszClassName,
        string lpszWindowName,
        int style,
        int x,
        int y,
        int width,
        int height,
        IntPtr hwndParent,
        IntPtr hMenu,
        IntPtr hInst,
        [MarshalAs(UnmanagedType.AsAny)] object pvParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool DestroyWindow(IntPtr hwnd);


        [DllImport("User32.dll")]
        private static extern bool MoveWindow(IntPtr handle, int x, int y, int width, int height, bool redraw);

        [DllImport("user32.dll")]
        internal static extern bool EnumChildWindows(IntPtr hwnd, WindowEnumProc func, IntPtr lParam);

        #endregion

        /// <summary>
        /// Created by the constructor, which passes this host so the view places it in its panel.
        /// </summary>
        public HostWindowView.LSHostWindowView HostWindowView { get; private set; }

        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CLIPCHILDREN = 0x02000000;

        /// <summary>
        /// Passed as hMenu to CreateWindowEx, which for a child window is its control identifier.
        /// </summary>
        private const int HOST_ID = 0x00000002;

        /// <summary>
        /// The "static" container window created in BuildWindowCore. It is separate from
        /// HostWindowPointer, which is the process's window found inside it.
        /// </summary>
        IntPtr m_hostWindowPointer;
        int m_hostHeight;
        /// <summary>
        /// Initial size in device-independent units. It is scaled to pixels only when the container
        /// window is built.
        /// </summary>
        int m_hostWidth;

        private const int WM_MOUSEACTIVATE = 0x0021;
        private readonly IntPtr WA_ACTIVE = new IntPtr(1);
        private readonly IntPtr WA_INACTIVE = new IntPtr(0);
        private const int WM_ACTIVATE = 0x0006;

        /// <summary>
        /// Stays zero until WindowEnum finds a child window. Until then, MoveWindow and SendMessage
        /// receive a zero handle.
        /// </summary>
        public IntPtr HostWindowPointer = IntPtr.Zero;

        private string processName;
        private string processPath;
        private string startArguments;

        private System.Diagnostics.Process m_process;
        public System.Diagnostics.Process Process
        {
            get { return m_process; }
        }

        public LSHostWindowController(String _processName, string _processPath, string _startArgs, double initialWidth, double initialHeight)
        {
            processName = _processName;
            processPath = _processPath;
            startArguments = _startArgs;

            m_hostWidth = (int)initialWidth;
            m_hostHeight = (int)initialHeight;

            this.SizeChanged += OnGameHostSizeChanged;
            
            // These handlers are removed only in DestroyWindow, so the main window keeps this
            // instance subscribed until that method runs.
            MainWindow.Instance.Activated += Instance_Activated;
            MainWindow.Instance.Deactivated += Instance_Deactivated;

            HostWindowView = new HostWindowView.LSHostWindowView(this);

            // Stops WPF from restoring keyboard focus to its own element when the main window is
            // reactivated.
            System.Windows.Input.Keyboard.DefaultRestoreFocusMode = System.Windows.Input.RestoreFocusMode.None;
        }

        private void Instance_Deactivated(object sender, EventArgs e)
        {
            DeactivateHostWindow();
        }

        private void Instance_Activated(object sender, EventArgs e)
        {
        }

        private void OnGameHostSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var dpiScaleFactor = GetDpiScale();

            // Scales to pixels and adds 1. A width of 98 at a scale of 1.25 gives 122, plus 1, so
            // 123.
            MoveWindow(HostWindowPointer, 0, 0, ((int)(e.NewSize.Width * dpiScaleFactor.X)) + 1, ((int)(e.NewSize.Height * dpiScaleFactor.Y)) + 1, false);
        }

        public void DestroyWindow()
        {
            MainWindow.Instance.Activated -= Instance_Activated;
            MainWindow.Instance.Deactivated -= Instance_Deactivated;

            // Disposes after 200 ms on the UI dispatcher. Disposing the HwndHost runs
            // DestroyWindowCore.
            System.Threading.Tasks.Task.Delay(200).ContinueWith(t => this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Dispose();
            })));
        }

        private Vector GetDpiScale()
        {
            var source = PresentationSource.FromVisual(this.HostWindowView);
            double dpiScaleX = 1.0d, dpiScaleY = 1.0d;

            // Without a presentation source, for example before the view is shown, the scale stays
            // 1.0 on both axes.
            if (source != null)
            {
                dpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                dpiScaleY = source.CompositionTarget.TransformToDevice.M22;
            }

            return new Vector(dpiScaleX, dpiScaleY);
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            var dpiScaleFactor = GetDpiScale();
            
            // Creates a visible "static" child window of the WPF parent, sized in pixels. It
            // serves as the container that the process's window lives in.
            m_hostWindowPointer = CreateWindowEx(0, "static", "",
                                                  WS_VISIBLE | WS_CHILD | WS_CLIPCHILDREN,
                                                  0,
                                                  0,
                                                  ((int)(m_hostWidth * dpiScaleFactor.X)),
                                                  ((int)(m_hostHeight * dpiScaleFactor.Y)),
                                                  hwndParent.Handle,
                                                  (IntPtr)HOST_ID,
                                                  IntPtr.Zero,
                                                  0);

            try
            {
                m_process = new System.Diagnostics.Process();

                m_process.StartInfo.FileName = processPath;

                string parentHwndArgument = " "; // dummy if false as we want last argument to be seen as an argument in backpack not as the path
                // In embedded mode the container handle is passed on the command line. In
                // new-window mode the process's exit is watched instead.
                if (!LSSettings.LaunchInNewWindow)
                {
                    // The handle is written as a decimal integer: 0x1A2B becomes "-parentHWND 6699
                    // ".
                    parentHwndArgument = "-parentHWND " + m_hostWindowPointer.ToInt32().ToString() + " ";
                    m_process.StartInfo.UseShellExecute = true;
                    m_process.StartInfo.CreateNoWindow = false;
                }
                else
                {
                    // Only in separate-window mode: when the process exits, the running
                    // application is stopped.
                    m_process.Exited += M_process_Exited;
                    m_process.EnableRaisingEvents = true;
                }

                string logFileArgument = "";
                // A log file argument is added only when the log directory exists. The name is the
                // process name plus "-Log_" and a timestamp, quoted, followed by a space.
                if (Directory.Exists(LSLogController.appLogPath))
                {
                    var datetimeString = DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss");
                    logFileArgument = "-logFile \"" + Path.Combine(LSLogController.appLogPath, processName + "-Log_" + datetimeString + ".txt") + "\" ";
                }
            


                // Arguments are ordered as parent handle, then log file, then the caller's
                // arguments last.
                m_process.StartInfo.Arguments = parentHwndArgument + logFileArgument + startArguments;
                LSConsole.WriteLine(m_process.StartInfo.Arguments, ConsoleColor.Yellow);

                m_process.Start();
                // Waits until the process is idle for input, then searches the container for the
                // child window it created.
                m_process.WaitForInputIdle();

                // MainWindowHandle is not set when window has no focus
                EnumChildWindows(m_hostWindowPointer, WindowEnum, IntPtr.Zero);

                LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Starting " + processName + " " + m_process.MainWindowHandle.ToString());
            }
            catch (Exception ex)
            {
                // A start failure is only logged. The container handle below is still returned, so
                // WPF hosts an empty window.
                LSEventHandler.DispatchLogEvent(LSLogMessageType.ERROR, "Error starting " + processName + ": " + ex.Message);
            }

            return new HandleRef(this, m_hostWindowPointer);
        }

        private void M_process_Exited(object sender, EventArgs e)
        {
            // Exited is raised off the UI thread, so the stop is marshalled to the UI dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(LSApplicationManager.StopApplication));
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            try
            {
                //wait for the app to exit, then close and kill it
                for (int i = 0; i < 10; i++)
                {
                    // Checks every 500 ms. At i == 5 (after six waits, about 3 s), it asks the
                    // process to close its main window, then kills it until it has exited.
                    if (m_process == null || m_process.HasExited)
                        break;

                    System.Threading.Thread.Sleep(500);

                    if (i == 5)
                    {
                        m_process.CloseMainWindow();
                        while (!m_process.HasExited)
                        {
                            LSConsole.WriteLine("LSHostWindowController Unity hasn't stopped automatcally. Killing it.", ConsoleColor.Red);
                            m_process.Kill();
                        }
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // The Process object is disposed whether or not the wait above succeeded. Errors here
            // are only written to the console.
            if (m_process != null)
            {
                try
                {
                    LSEventHandler.DispatchLogEvent(LSLogMessageType.INFO, "Closed Application " + processName);

                    m_process.Dispose();
                }
                catch (Exception ex)
                {
                    LSConsole.WriteLine("[LSHostWindowController] " + ex, ConsoleColor.Gray);
                }
            }

            // The container window is destroyed last, after the process has been dealt with.
            DestroyWindow(hwnd.Handle);
        }

        private void CloseRunningProcess(String _processName)
        {
            // Closes and kills every process with the given name, not only the one started here.
            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName(_processName))
            {
                process.CloseMainWindow();
                process.Kill();
            }
        }
        private int WindowEnum(IntPtr hwnd, IntPtr lparam)
        {
            // after first call it seems it only retrieves the correct process when called on second time 
            System.Threading.Thread.Sleep(100);

            // Records the first child window found. Returning 0 stops the enumeration, so later
            // children are ignored.
            HostWindowPointer = hwnd;

            ActivateHostWindow();

            return 0;
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // A mouse activation or a parent notification (0x210) reactivates the embedded window,
            // and the message is marked handled. All other messages are left unhandled. Zero is
            // returned in both cases.
            if (msg == WM_MOUSEACTIVATE || msg == 0x210 /* WM_PARENTNOTIFY */)
            {
                ActivateHostWindow();
                handled = true;
            }
            else
            {
                handled = false;
            }

            return IntPtr.Zero;
        }

        private void ActivateHostWindow()
        {
            // Gives keyboard focus to the WPF view first, then sends WA_ACTIVE so the embedded
            // window treats itself as active.
            System.Windows.Input.Keyboard.Focus(HostWindowView);

            SendMessage(HostWindowPointer, WM_ACTIVATE, WA_ACTIVE, IntPtr.Zero);
        }

        private void DeactivateHostWindow()
        {
            // Called when the main window deactivates, so the embedded window receives the
            // inactive state.
            SendMessage(HostWindowPointer, WM_ACTIVATE, WA_INACTIVE, IntPtr.Zero);
        }
    }
}
