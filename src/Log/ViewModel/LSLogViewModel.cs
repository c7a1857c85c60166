/*
 * Keeps the log pane's visible list and per-severity counts in step with LSLogController. The
 * constructor subscribes to the controller's message-change event. Each notification runs on the
 * UI dispatcher: it rebuilds EntryList through FilterLog, recounts INFO, WARNING and ERROR entries
 * from scratch, and then calls addItemEventListeners. The show commands re-run FilterLog over the
 * controller's full message list with the current ShowInfo, ShowWarning and ShowError flags.
 */
using HolodeckClient.Utils.BaseClasses;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using static HolodeckClient.Log.ViewModel.LSLogViewModel;

namespace HolodeckClient.Log.ViewModel
{
    public class LSLogViewModel : BindableBase
    {
        #region listeners

        /// <summary>
        /// Called after every rebuild and recount; it is null when nothing has subscribed.
        /// </summary>
        public AddItemEvent addItemEventListeners;

        #endregion

        #region members

        /// <summary>
        /// Holds formatted strings, not the descriptions, and FilterLog clears and refills it on
        /// each change.
        /// </summary>
        private ObservableCollection<string> entryList = new ObservableCollection<string>();
        public ObservableCollection<string> EntryList
        {
            get { return entryList; }
            set
            {
                this.SetProperty(ref entryList, value);
            }
        }

        /// <summary>
        /// Recomputed on each log change, so it counts every INFO entry whether it is shown or not.
        /// </summary>
        private int infoCount;
        public int InfoCount
        {
            get { return infoCount; }
            set
            {
                this.SetProperty(ref infoCount, value);
            }
        }

        private int warningCount;
        public int WarningCount
        {
            get { return warningCount; }
            set
            {
                this.SetProperty(ref warningCount, value);
            }
        }

        private int errorCount;
        public int ErrorCount
        {
            get { return errorCount; }
            set
            {
                this.SetProperty(ref errorCount, value);
            }
        }

        private bool showInfo = true;
        /// <summary>
        /// Show log entries with INFO
        /// </summary>
        public bool ShowInfo
        {
            get { return showInfo; }
            set
            {
                this.SetProperty(ref showInfo, value);
            }
        }

        private bool showWarning = true;
        /// <summary>
        /// Show log entries with WARNING
        /// </summary>
        public bool ShowWarning
        {
            get { return showWarning; }
            set
            {
                this.SetProperty(ref showWarning, value);
            }
        }

        private bool showError = true;
        /// <summary>
        /// Show log entries with ERROR
        /// </summary>
        public bool ShowError
        {
            get { return showError; }
            set
            {
                this.SetProperty(ref showError, value);
            }
        }
        private ICommand showInfoCommand;
        public ICommand ShowInfoCommand { get => showInfoCommand; set => this.SetProperty(ref showInfoCommand, value); }
        private ICommand showWarningCommand;
        public ICommand ShowWarningCommand { get => showWarningCommand; set => this.SetProperty(ref showWarningCommand, value); }
        private ICommand showErrorCommand;
        public ICommand ShowErrorCommand { get => showErrorCommand; set => this.SetProperty(ref showErrorCommand, value); }
        private ICommand clearLogCommand;
        public ICommand ClearLogCommand { get => clearLogCommand; set => this.SetProperty(ref clearLogCommand, value); }
        #endregion

        public LSLogViewModel()
        {
            ShowInfoCommand = new RelayCommand(arg => { OnShowInfoMessages(); });
            ShowWarningCommand = new RelayCommand(arg => { OnShowWarningMessages(); });
            ShowErrorCommand = new RelayCommand(arg => { OnShowErrorMessages(); });
            ClearLogCommand = new RelayCommand(arg => { OnClearLog(); });
            
            // Nothing is filtered here, so messages already held by the controller appear only
            // after its next change or a show command.
            LSLogController.logMessageChangeListeners += new LogMessageChangedEvent(OnLogMessagesChanged);
        }

        /// <summary>
        /// Does not flip ShowInfo; it rebuilds the list from the controller's messages using the
        /// flags as they stand, as the warning and error handlers also do.
        /// </summary>
        private void OnShowInfoMessages()
        {
            FilterLog(LSLogController.messages);
        }

        private void OnShowErrorMessages()
        {
            FilterLog(LSLogController.messages);
        }

        private void OnShowWarningMessages()
        {
            FilterLog(LSLogController.messages);
        }

        /// <summary>
        /// EntryList and the counts are not touched here; they change only when the controller
        /// raises its change event.
        /// </summary>
        private void OnClearLog()
        {
            LSLogController.ClearLog();
        }

        private void OnLogMessagesChanged(List<LSLogMessageDescription> _descs)
        {
            // Invoke blocks the raising thread until the UI work is done, so the collection and
            // the bound counts change only on the application's dispatcher thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                FilterLog(_descs);

                // Update number of entries
                InfoCount = 0;
                WarningCount = 0;
                ErrorCount = 0;

                // Counting starts from zero over the full list: INFO, INFO, ERROR, DEBUG gives 2,
                // 0 and 1, and DEBUG is counted nowhere.
                for (int i = 0; i < _descs.Count; i++)
                {
                    // Null entries are skipped when counting.
                    if (_descs[i] == null)
                        continue;

                    switch (_descs[i].type)
                    {
                        case LSLogMessageType.DEBUG:
                            break;
                        case LSLogMessageType.INFO:
                            InfoCount++;
                            break;
                        case LSLogMessageType.WARNING:
                            WarningCount++;
                            break;
                        case LSLogMessageType.ERROR:
                            ErrorCount++;
                            break;
                        default:
                            break;
                    }
                }

                // Raised last, after EntryList and the counts are final.
                if (addItemEventListeners != null)
                    addItemEventListeners();
            });
        }

        /// <summary>
        /// Replaces the displayed entries with those whose severity is enabled. DEBUG entries
        /// always pass. An empty or null list leaves the display empty, as after Clear.
        /// </summary>
        public void FilterLog(List<LSLogMessageDescription> _descs)
        {
            // Clear current displayed entries
            EntryList.Clear();

            if (_descs == null || _descs.Count == 0)
                return;

            // Filter by main type
            List<LSLogMessageDescription> filteredDescs = _descs.FindAll(x => 
                                                            (x.type == LSLogMessageType.INFO && ShowInfo)
                                                         || (x.type == LSLogMessageType.WARNING && ShowWarning)
                                                         || (x.type == LSLogMessageType.ERROR && ShowError)
                                                         || (x.type == LSLogMessageType.DEBUG));

            // Each line reads "[date]: message", using the date's default ToString.
            for (int i = 0; i < filteredDescs.Count; i++)
                EntryList.Add("[" + filteredDescs[i].date.ToString() + "]: " + filteredDescs[i].message);
        }

        public delegate void AddItemEvent();
    }
}
