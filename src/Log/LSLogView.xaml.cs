/*
 * Code-behind for the log list: whenever the view model announces an added item, the list box
 * scrolls to its last entry. The constructor expects DataContext to hold an LSLogViewModel once
 * InitializeComponent has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HolodeckClient.Log.ViewModel;

namespace HolodeckClient.Log
{
    /// <summary>
    /// Interaction logic for LSLogView.xaml
    /// </summary>
    public partial class LSLogView : UserControl
    {
        public LSLogView()
        {
            InitializeComponent();

            GetViewModel().addItemEventListeners += UpdateListScrollPosition;
        }

        private void UpdateListScrollPosition()
        {
            try
            {
                if (LogListBox.Items != null && LogListBox.Items.Count > 0)
                {
                    LogListBox.ScrollIntoView(LogListBox.Items[LogListBox.Items.Count - 1]);
                }
            }
            catch (Exception)
            {

            }
        }

        public LSLogViewModel GetViewModel()
        {
            // Returns null when DataContext is not an LSLogViewModel.
            return this.DataContext as LSLogViewModel;
        }
    }
}
