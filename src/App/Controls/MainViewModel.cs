using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DALTEDOR.Desktop.PrivateMessenger.ViewModel;

namespace App.Controls
{
    /// <summary>
    /// View model of the shell window: hosts the module view models as tabs
    /// </summary>
    public sealed class MainViewModel : ViewModelBase
    {
        private readonly ObservableCollection<ViewModelBase> _workspaces;
        private ICommand _closeCommand;

        public event EventHandler MainEvent;

        public MainViewModel()
        {
            DisplayName = "DALTEDOR Private Messenger";
            _workspaces = new ObservableCollection<ViewModelBase>();
        }

        public ObservableCollection<ViewModelBase> Workspaces
        {
            get { return _workspaces; }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(x => Close())); }
        }

        public void Init()
        {
            KeyApplication.GetSharedContext().Register(this);

            var activationAdmin = new ActivationAdmin();
            activationAdmin.Init();
            _workspaces.Add(activationAdmin);

            var configurationAdmin = new ConfigurationAdmin();
            configurationAdmin.Init();
            _workspaces.Add(configurationAdmin);

            var cryptoKeys = new CryptoKeys();
            cryptoKeys.Init();
            _workspaces.Add(cryptoKeys);

            var cryptoKeysFirstTime = new CryptoKeysFirstTime();
            cryptoKeysFirstTime.Init();
            _workspaces.Add(cryptoKeysFirstTime);

            var cryptoKeysDistribution = new CryptoKeysDistribution();
            cryptoKeysDistribution.Init();
            _workspaces.Add(cryptoKeysDistribution);

            var quickChat = new QuickChat();
            quickChat.Init();
            _workspaces.Add(quickChat);

            _workspaces.Add(new GroupChat());
            _workspaces.Add(new ListenerAdmin());
            _workspaces.Add(new ResolverAdmin());

            var readinessCheck = new ReadinessCheck();
            readinessCheck.Checks();
            _workspaces.Add(readinessCheck);

            var loginAdmin = new LoginAdmin();
            loginAdmin.Init();
            _workspaces.Add(loginAdmin);
        }

        public void CloseWorkspace(ViewModelBase workspace)
        {
            _workspaces.Remove(workspace);
            workspace.Dispose();
        }

        [Metadata("Message12", TargetType = typeof(CallRecord))]
        public void OpenChat(CallRecord record)
        {
            _workspaces.Add(new GroupChat(record));
        }

        private void Close()
        {
            KeyApplication.GetSharedContext().Send("Message6", new FlagHolder());
            SingletonHolderAlternate<SignalHolder>.Instance().GetSignal().WaitOne(2000);
            EventHandler handler = MainEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            foreach (ViewModelBase workspace in _workspaces)
            {
                workspace.Dispose();
            }
        }
    }
}
