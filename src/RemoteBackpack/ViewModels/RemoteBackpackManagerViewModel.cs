using HolodeckClient.Utils.BaseClasses;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace HolodeckClient.RemoteBackpack.ViewModels
{
    /// <summary>
    /// The list of the remote backpack tab: one BackpackClientViewModel per connected backpack, kept in step with
    /// LSRemoteBackpackManager's added/removed/changed delegates. Those fire on network threads, so each change is
    /// queued to the UI thread.
    /// </summary>
    public class RemoteBackpackManagerViewModel : BindableBase
    {
        public ObservableCollection<BackpackClientViewModel> BackpackClients { get; } = new ObservableCollection<BackpackClientViewModel>();

        /// <summary>
        /// When set, the cards' commands act on every connected backpack.
        /// </summary>
        public bool ApplyOnAll
        {
            get => LSRemoteBackpackManager.applyOnAll;
            set
            {
                LSRemoteBackpackManager.applyOnAll = value;
                OnPropertyChanged(nameof(ApplyOnAll));
            }
        }

        public RemoteBackpackManagerViewModel()
        {
            // Subscribed first, so a backpack that connects meanwhile is not missed (OnBackpackClientAdded skips doubles).
            LSRemoteBackpackManager.backpackClientAddedDelegate += OnBackpackClientAdded;
            LSRemoteBackpackManager.backpackClientRemovedDelegate += OnBackpackClientRemoved;
            LSRemoteBackpackManager.backpackClientChangedDelegate += OnBackpackClientChanged;

            lock (LSRemoteBackpackManager.backpackClients)
            {
                foreach (BackpackClient backpackClient in LSRemoteBackpackManager.backpackClients)
                    Add(backpackClient);
            }
        }

        public void Destroy()
        {
            LSRemoteBackpackManager.backpackClientAddedDelegate -= OnBackpackClientAdded;
            LSRemoteBackpackManager.backpackClientRemovedDelegate -= OnBackpackClientRemoved;
            LSRemoteBackpackManager.backpackClientChangedDelegate -= OnBackpackClientChanged;

            foreach (BackpackClientViewModel card in BackpackClients)
                card.Destroy();
            BackpackClients.Clear();
        }

        private void Add(BackpackClient backpackClient)
        {
            BackpackClientViewModel card = new BackpackClientViewModel();
            card.Initialize(backpackClient);
            card.UpdateProperties(backpackClient);
            BackpackClients.Add(card);
        }

        private BackpackClientViewModel Find(BackpackClient backpackClient)
        {
            return BackpackClients.FirstOrDefault(x => x.BackpackClientID == backpackClient.ID);
        }

        // BeginInvoke, not Invoke: the removed delegate is raised while the manager holds its client list lock.
        private void OnBackpackClientAdded(BackpackClient backpackClient)
        {
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (Find(backpackClient) == null)
                    Add(backpackClient);
            }));
        }

        private void OnBackpackClientChanged(BackpackClient backpackClient)
        {
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() => Find(backpackClient)?.UpdateProperties(backpackClient)));
        }

        private void OnBackpackClientRemoved(BackpackClient backpackClient)
        {
            Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                BackpackClientViewModel card = Find(backpackClient);
                if (card != null)
                {
                    card.Destroy();
                    BackpackClients.Remove(card);
                }
            }));
        }
    }
}
