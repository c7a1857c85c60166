/*
 * Backs the main window with bindable flags and commands, and tracks focus to set DialogOpen. App
 * and window activation events set DialogOpen: it is true when another of the application's
 * windows, such as a modal dialog, has focus instead of the main window. Setting ShowMainWindow
 * swaps the window chrome between a resizable captioned frame and a bare one. The constructor
 * needs Application.Current.MainWindow to exist already, and it ends by hiding the main window
 * chrome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

using HolodeckClient.Event;
using HolodeckClient.Applications;
using HolodeckClient.Log;
using HolodeckClient.RemoteBackpack.TabView;
using HolodeckClient.Utils;
using HolodeckClient.Utils.BaseClasses;

namespace HolodeckClient
{
    public class MainWindowViewModel : BindableBase
    {
        bool dialogOpen = false;
        public bool DialogOpen
        {
            get { return dialogOpen; }
            set { SetProperty(ref dialogOpen, value); }
        }

        bool showTabView = true;
        public bool ShowTabView
        {
            get { return showTabView; }
            set { SetProperty(ref showTabView, value); }
        }

        string sessionName;
        public string SessionName
        {
            get { return sessionName; }
            set { SetProperty(ref sessionName, value); }
        }

        bool showMainWindow = true;
        public bool ShowMainWindow
        {
            get { return showMainWindow; }
            set
            {
                // The chrome is only replaced when the value actually changes, since SetProperty
                // returns false for an equal value.
                if(SetProperty(ref showMainWindow, value))
                {
                    if (showMainWindow)
                    {
                        // Visible: a 10-pixel resize border and a 45-pixel caption strip that can
                        // drag the window, with custom caption buttons.
                        WindowChrome windowChrome = new WindowChrome
                        {
                            ResizeBorderThickness = new System.Windows.Thickness(10),
                            CaptionHeight = 45,
                            CornerRadius = new System.Windows.CornerRadius(0),
                            GlassFrameThickness = new System.Windows.Thickness(0),
                            UseAeroCaptionButtons = false
                        };
                        WindowChrome.SetWindowChrome(Application.Current.MainWindow, windowChrome);
                    }
                    else
                    {
                        // Hidden: no resize border and no caption, so the window cannot be dragged
                        // or resized by its frame.
                        WindowChrome windowChrome = new WindowChrome
                        {
                            ResizeBorderThickness = new System.Windows.Thickness(0),
                            CaptionHeight = 0,
                            UseAeroCaptionButtons = false
                        };
                        WindowChrome.SetWindowChrome(Application.Current.MainWindow, windowChrome);
                    }
                }
            }
        }

        ICommand toggleShowTabViewCommand;
        public ICommand ToggleShowTabViewCommand
        {
            get { return toggleShowTabViewCommand; }
            set { SetProperty(ref toggleShowTabViewCommand, value); }
        }

        ICommand openDialogCommand;
        public ICommand OpenDialogCommand
        {
            get { return openDialogCommand; }
            set { SetProperty(ref openDialogCommand, value); }
        }

        ICommand aboutWindowCommand;
        public ICommand AboutWindowCommand
        {
            get { return aboutWindowCommand; }
            set { SetProperty(ref aboutWindowCommand, value); }
        }

        ICommand openLogFolderCommand;
        public ICommand OpenLogFolderCommand
        {
            get { return openLogFolderCommand; }
            set { SetProperty(ref openLogFolderCommand, value); }
        }

        public MainWindowViewModel()
        {
            ToggleShowTabViewCommand = new RelayCommand(param =>
            {
                ShowTabView = !ShowTabView;
            });

            // The window passed as the command parameter is shown modally; the call blocks until
            // it closes.
            OpenDialogCommand = new RelayCommand<Window>( param =>
            {
                param.ShowDialog();
            });

            AboutWindowCommand = new RelayCommand(param =>
            {
                AboutWindow aboutWindow = new AboutWindow();
                aboutWindow.ShowDialog();
            });

            OpenLogFolderCommand = new RelayCommand(param =>
            {
                OpenLogFolder();
            });

            // set if dialogs are open and the application is activated or not
            Application.Current.MainWindow.Activated += MainWindow_Activated;
            Application.Current.MainWindow.Deactivated += MainWindow_Deactivated;
            Application.Current.Deactivated += Current_Deactivated;
            Application.Current.Activated += Current_Activated;

            // The field starts as true, so this assignment counts as a change and applies the
            // captionless chrome at startup.
            ShowMainWindow = false;
        }
        
        private void OpenLogFolder()
        {
            // When the log directory is missing, nothing happens.
            if (Directory.Exists(LSLogController.LogPath))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.Arguments = LSLogController.LogPath;
                startInfo.FileName = "explorer.exe";
                System.Diagnostics.Process.Start(startInfo);
            }
        }

        private void Current_Activated(object sender, EventArgs e)
        {
            // The app gained focus but the main window did not, which means another of its windows
            // took it.
            if(Application.Current.MainWindow.IsActive == false)
            {
                DialogOpen = true;
            }
        }

        private void Current_Deactivated(object sender, EventArgs e)
        {
            DialogOpen = false;
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            DialogOpen = false;
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            // A main window losing focus is treated as a dialog taking over.
            if(sender is MainWindow)
            {
                DialogOpen = true;
            }
            else
            {
                DialogOpen = false;
            }
        }
    }
}
