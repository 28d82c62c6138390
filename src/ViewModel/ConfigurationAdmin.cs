/*
 * Backs a configuration screen. It loads network, resolver and user settings from a SettingsStore
 * and cache repositories into bindable properties, and checks and saves typed addresses when the
 * update command runs. Most boolean setters write their flag to the store right away. Address and
 * port text fields are checked and saved only by OnUpdateDB, which writes an error message into
 * the field when a check fails. The constructor subscribes the update handler, and Init must run
 * before first use: it refreshes the store, fills the properties and subscribes the refresh
 * handler. A property watcher on SelectedConnectionName saves the listener address and port of
 * whichever cached connection the user picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Input;
using System.Data;
using App.Controls;

namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    public class ConfigurationAdmin : ViewModelBase
    {
        #region Public Events
        /// <summary>
        /// Each command only raises one of these events, and the handlers do the work.
        /// _updateDBHandler gets OnUpdateDB in the constructor; _refreshHandler gets OnRefresh in
        /// Init, so RefreshCommand does nothing until Init has run.
        /// </summary>
        public event EventHandler _updateDBHandler;
        public event EventHandler _refreshHandler;
        #endregion Public Events

        #region Private Fields
        /// <summary>
        /// Attaches the SelectedConnectionName callback in InitializeNicUi; OnRefresh detaches it
        /// before InitializeNicUi registers it again.
        /// </summary>
        private PropertyChangeWatcher<ConfigurationAdmin> _observableRepos;
        private RelayCommand _cmdRefresh;
        private RelayCommand _cmdUpdateDB;

        /// <summary>
        /// Backing flags for the toggle properties. Most setters also write the flag to the store
        /// as one of two EncryptedStrings values. _isUsingSuppliedExternalIPAddress and
        /// _isAutoResolveEnabled are changed only in memory by their setters.
        /// </summary>
        private bool _isResolverOn;
        private bool _isUsingLocalResolver;
        private bool _isForcingPortNumber;
        private bool _isAutoResolvingOn;
        private bool _isAutoResolveEnabled;
        private bool _isUsingInternet;
        private bool _isUsingIntranet;
        private bool _isUsingNearbyAddress;
        private bool _isAutoSequencingOn;
        private bool _isUsingGuaranteedDelivery;
        private bool _isUsingSuppliedExternalIPAddress;

        /// <summary>
        /// Kept as the inverse of _isUsingLocalResolver by the IsUsingLocalResolver setter.
        /// </summary>
        private bool _remoteResolverIpPortEnabled;
        /// <summary>
        /// Holds "address:port" text for the remote resolver; OnUpdateDB also puts error messages
        /// here when the text fails a check.
        /// </summary>
        private string _cmdRemoteResolverIpPort;
        private string _forcedResolverPort;
        private string _currentListenerIPAddressPort;

        private bool _requireLogin;
        /// <summary>
        /// Single store for reads and writes in this class. Its Refresh in Init runs before any
        /// read.
        /// </summary>
        private SettingsStore _execonfig;

        private string _nickName;
        private string _cloudName;
        private string _regionName;
        private string _keyName;
        /// <summary>
        /// The setter always attaches a ConnectionNameComparer as CustomSort, so names show sorted
        /// whatever the cache row order.
        /// </summary>
        private ListCollectionView _connectionNames;
        private string _selectedConnectionName;
        private string _suppliedExternalIPAddress;
        /// <summary>
        /// Loaded with ReadIntOrOne and saved as text by OnUpdateDB.
        /// </summary>
        private int _retryCount;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Only wires the update handler and creates the store; settings are not read until Init.
        /// </summary>
        public ConfigurationAdmin()
        {
            DisplayName = "Configurations Admin";

            _observableRepos = new PropertyChangeWatcher<ConfigurationAdmin>(this);

            _updateDBHandler += new EventHandler(OnUpdateDB);

            _execonfig = new SettingsStore();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Refreshes the store first so InitializeNicUi reads current values, then subscribes
        /// OnRefresh so RefreshCommand reloads the screen.
        /// </summary>
        public void Init()
        {
            _execonfig.Refresh();
            InitializeNicUi();

            _refreshHandler += new EventHandler(OnRefresh);
        }

        #endregion Public Methods

        #region Commands
        public ICommand RefreshCommand
        {
            // The command only raises _refreshHandler; the reload happens in OnRefresh(object,
            // EventArgs).
            get { return _cmdRefresh ?? new RelayCommand(p => OnRefresh()); }
        }

        private void OnRefresh()
        {
            if (_refreshHandler != null)
            {
                _refreshHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reloads every property from the store under a wait cursor, then puts back whatever
        /// override cursor was set before.
        /// </summary>
        private void OnRefresh(object sender, EventArgs e)
        {
            Cursor cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            // Removes the existing SelectedConnectionName callback because InitializeNicUi
            // registers it again when the cache table has rows.
            _observableRepos.Unwatch(p => p.SelectedConnectionName);
            InitializeNicUi();

            Mouse.OverrideCursor = cursor;
        }

        public ICommand UpdateDBCommand
        {
            // The command only raises _updateDBHandler; the saving is done by OnUpdateDB(object,
            // EventArgs).
            get { return _cmdUpdateDB ?? new RelayCommand(p => OnUpdateDB()); }
        }

        private void OnUpdateDB()
        {
            if (_updateDBHandler != null)
            {
                _updateDBHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Saves the screen in a fixed order: resolver flag, remote resolver address, listener
        /// address, forced port, supplied external address, retry count, then the user profile. The
        /// nickname is sent out last. Runs under a wait cursor and puts back the previous one at
        /// the end.
        /// </summary>
        private void OnUpdateDB(object s, EventArgs e)
        {
            Cursor cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            var res = new RowCache();
            // RowCache.IsReadOnly decides whether the listener address below is checked and saved
            // at all.
            bool isInternetOnly = res.IsReadOnly();

            // Writes the resolver flag under the same key as SetBOOL_IsResolverOn, so the store
            // matches the checkbox even without a toggle.
            string m_isResolverOn = (IsResolverOn) ? EncryptedStrings.GetString(844924661) : EncryptedStrings.GetString(844923266);
            _execonfig.SaveSetting(EncryptedStrings.GetString(844935326), m_isResolverOn);

            string[] items;
            int port = 0;
            // Remote address is handled only when the local resolver is off and the text is not
            // empty. Each failed check replaces the text with its own message: no colon past the
            // start, bad IP, bad port text, or port out of range.
            if (!(IsUsingLocalResolver) && !String.IsNullOrEmpty(RemoteResolverIpPort))
            {
                // pos > 0 needs at least one character before the colon, so ":55000" goes to the
                // else branch just like text with no colon.
                var pos = RemoteResolverIpPort.IndexOf(":");
                if (pos > 0)
                {
                    var isValidIp = false;
                    var delim = new char[] { Convert.ToChar(":") };
                    items = RemoteResolverIpPort.Split(delim);
                    IPAddress outIp;
                    isValidIp = IPAddress.TryParse(items[0], out outIp);
                    if (isValidIp)
                    {
                        // The port text must match the EncryptedStrings pattern and then parse as
                        // Int32 before any range check.
                        if (Regex.IsMatch(items[1], EncryptedStrings.GetString(844930259)))
                        {
                            int parsePort = 0;
                            if (Int32.TryParse(items[1], out parsePort))
                            {
                                // && binds tighter than ||, so this is (50000 < port < 65000) or
                                // port == 0. 55000 and 0 pass, while 50000 and 65000 fail.
                                if (parsePort > 50000 && parsePort < 65000 || parsePort == 0)
                                {
                                    _execonfig.SaveSetting(EncryptedStrings.GetString(844955464), items[0]);
                                    _execonfig.SaveSetting(EncryptedStrings.GetString(844955552), items[1]);

                                    // After saving, the display is rebuilt from the store's
                                    // readers rather than from the typed text.
                                    port = _execonfig.ReadLimitOrMinusOne();
                                    var nic = _execonfig.ReadLowerText();

                                    RemoteResolverIpPort = String.Format("{0}:{1}", nic, port.ToString());
                                }
                                else
                                {
                                    RemoteResolverIpPort = EncryptedStrings.GetString(844955523);
                                }
                            }
                            else
                            {
                                RemoteResolverIpPort = EncryptedStrings.GetString(844955625);
                            }
                        }
                        else
                        {
                            RemoteResolverIpPort = EncryptedStrings.GetString(844955625);
                        }
                    }
                    else
                    {
                        RemoteResolverIpPort = EncryptedStrings.GetString(844954678);
                    }
                }
                else
                {
                    RemoteResolverIpPort = EncryptedStrings.GetString(844954643);
                }
            }

            // The listener address is saved only when the text is non-empty and isInternetOnly is
            // true. Unlike the remote address, no error message is written, and port 0 is not
            // accepted.
            if (!String.IsNullOrEmpty(CurrentListenerIPAddressPort))
            {
                if (isInternetOnly)
                {
                    var pos = CurrentListenerIPAddressPort.IndexOf(":");
                    if (pos > 0)
                    {
                        var isValidIp = false;
                        var delim = new char[] { Convert.ToChar(":") };
                        items = CurrentListenerIPAddressPort.Split(delim);
                        IPAddress outIp;
                        isValidIp = IPAddress.TryParse(items[0], out outIp);
                        if (isValidIp && Regex.IsMatch(items[1], EncryptedStrings.GetString(844930259)))
                        {
                            int parsePort = 0;
                            if (Int32.TryParse(items[1], out parsePort))
                            {
                                // Accepts 50001 through 64999; for example, 64999 passes and 65000
                                // is ignored, leaving the text as typed.
                                if (parsePort > 50000 && parsePort < 65000)
                                {
                                    _execonfig.SaveSetting(EncryptedStrings.GetString(844954738), items[0]);
                                    _execonfig.SaveSetting(EncryptedStrings.GetString(844955377), items[1]);

                                    port = _execonfig.ReadSizeOrMinusOne();
                                    var nic = _execonfig.ReadKeyText();

                                    // Shows the stored values read back through ReadKeyText and
                                    // ReadSizeOrMinusOne.
                                    CurrentListenerIPAddressPort = String.Format("{0}:{1}", nic, port.ToString());
                                }
                            }
                        }
                    }
                }
            }

            // The forced port is saved only when the option is on and the text matches the pattern
            // and parses. No range check applies here, so 80 would be saved.
            if (IsForcingPortNumber && !String.IsNullOrEmpty(ForcedResolverPort) && Regex.IsMatch(ForcedResolverPort, EncryptedStrings.GetString(844930259)))
            {
                var parsePort = 0;
                if (Int32.TryParse(ForcedResolverPort, out parsePort))
                {
                    _execonfig.SaveSetting(EncryptedStrings.GetString(844954730), parsePort.ToString());
                }
            }

            // A supplied external address is checked only when the option is on and the text is
            // not blank; surrounding spaces are trimmed before parsing and saving.
            if (IsUsingSuppliedExternalIPAddress && !String.IsNullOrWhiteSpace(SuppliedExternalIPAddress))
            {
                IPAddress outIp = null;
                var isValidIp = IPAddress.TryParse(SuppliedExternalIPAddress.Trim(), out outIp);
                if (!isValidIp)
                {
                    // On a bad address the text becomes a message, the stored address is removed
                    // and the stored flag is set off. The bound IsUsingSuppliedExternalIPAddress
                    // property is not changed here.
                    SuppliedExternalIPAddress = EncryptedStrings.GetString(844954689);

                    _execonfig.RemoveSetting(EncryptedStrings.GetString(844954808));
                    SetBOOL_IsUsingSuppliedExternalIPAddress(EncryptedStrings.GetString(844923266));
                }
                else
                {
                    isValidIp = _execonfig.SaveSetting(EncryptedStrings.GetString(844954808), SuppliedExternalIPAddress.Trim());
                    SetBOOL_IsUsingSuppliedExternalIPAddress(EncryptedStrings.GetString(844924661));
                }
            }
            else if (!IsUsingSuppliedExternalIPAddress)
            {
                _execonfig.RemoveSetting(EncryptedStrings.GetString(844954808));
                SetBOOL_IsUsingSuppliedExternalIPAddress(EncryptedStrings.GetString(844923266));
            }

            // Saved on every update, whatever other checks failed.
            _execonfig.SaveSetting(EncryptedStrings.GetString(844954776), RetryCount.ToString());

            // Profile fields are copied from the bound properties as they are, without checks, and
            // handed to CacheReader.InitializeAndSave.
            var profile = new ConnectionProfile();
            profile.SetCloudName(CloudName);
            profile.SetKeyName(KeyName);
            profile.NickName = NickName;
            profile.SetRegionName(RegionName);

            var reader = new CacheReader();
            reader.InitializeAndSave(profile);

            // Sends the nickname, wrapped in a TextHolder, through the shared context under a
            // keyed message.
            var registry = KeyApplication.GetSharedContext();
            registry.Send<TextHolder>(EncryptedStrings.GetString(844954763), new TextHolder { Text = NickName });

            Mouse.OverrideCursor = cursor;
        }
        #endregion Commands

        #region Auxillary Methods
        /// <summary>
        /// Each SetBOOL helper writes the given text under its own store key. Callers pass one of
        /// two EncryptedStrings values for on and off.
        /// </summary>
        private void SetBOOL_IsUsingGuaranteedDelivery(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844924565), value);
        }

        private void SetBOOL_ForcingPortNumber(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844937711), value);
        }

        private void SetBOOL_IsUsingInternet(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844938995), value);
        }

        private void SetBOOL_IsUsingIntranet(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844938495), value);
        }

        private void SetBOOL_IsUsingNearbyAddress(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844935906), value);
        }

        private void SetBOOL_IsUsingLocalResolver(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844936802), value);
        }

        private void SetBOOL_IsResolverOn(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844935326), value);
        }

        private void SetBOOL_IsAutoSequencingOn(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844924828), value);
        }

        private void SetBOOL_IsUsingSuppliedExternalIPAddress(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844939138), value);
        }

        private void SetBOOL_IsAutoResolvingOn(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844936189), value);
        }

        /// <summary>
        /// Writes under the same key OnUpdateDB uses for the remote resolver address.
        /// </summary>
        private void SetCMD_RemoteResolverIpPort(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844955464), value);
        }

        /// <summary>
        /// Writes under the same key OnUpdateDB uses for the remote resolver port.
        /// </summary>
        private void SetCMD_ForcedResolverPort(string value)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844955552), value);
        }
        #endregion Auxillary Methods

        #region Properties
        /// <summary>
        /// Stores the flag, then raises change notification with the same EncryptedStrings id used
        /// as the store key.
        /// </summary>
        public bool IsUsingGuaranteedDelivery
        {
            get { return _isUsingGuaranteedDelivery; }
            set
            {
                _isUsingGuaranteedDelivery = value;
                if (_isUsingGuaranteedDelivery)
                {
                    SetBOOL_IsUsingGuaranteedDelivery(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_IsUsingGuaranteedDelivery(EncryptedStrings.GetString(844923266));
                }
                OnPropertyChanged(EncryptedStrings.GetString(844924565));
            }
        }

        /// <summary>
        /// Turning this off also empties ForcedResolverPort and removes the stored forced port.
        /// Turning it on leaves the port as it was until OnUpdateDB saves it.
        /// </summary>
        public bool IsForcingPortNumber
        {
            get { return _isForcingPortNumber; }
            set
            {
                _isForcingPortNumber = value;
                if (_isForcingPortNumber)
                {
                    SetBOOL_ForcingPortNumber(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_ForcingPortNumber(EncryptedStrings.GetString(844923266));
                    ForcedResolverPort = string.Empty;
                    _execonfig.RemoveSetting(EncryptedStrings.GetString(844954730));
                }
                OnPropertyChanged(EncryptedStrings.GetString(844937711));
            }
        }

        /// <summary>
        /// Turning Internet off sets IsUsingNearbyAddress to true. Turning a flag on never
        /// cascades, so the two setters cannot loop.
        /// </summary>
        public bool IsUsingInternet
        {
            get { return _isUsingInternet; }
            set
            {
                _isUsingInternet = value;
                if (_isUsingInternet)
                {
                    SetBOOL_IsUsingInternet(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_IsUsingInternet(EncryptedStrings.GetString(844923266));
                    IsUsingNearbyAddress = true;
                }
                OnPropertyChanged(EncryptedStrings.GetString(844938995));
            }
        }

        /// <summary>
        /// Stores the flag and notifies; no other property is touched.
        /// </summary>
        public bool IsUsingIntranet
        {
            get { return _isUsingIntranet; }
            set
            {
                _isUsingIntranet = value;
                if (_isUsingIntranet)
                {
                    SetBOOL_IsUsingIntranet(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_IsUsingIntranet(EncryptedStrings.GetString(844923266));
                }
                OnPropertyChanged(EncryptedStrings.GetString(844938495));
            }
        }

        /// <summary>
        /// Mirror of IsUsingInternet: turning this off turns Internet on. Through these setters the
        /// two are never both off.
        /// </summary>
        public bool IsUsingNearbyAddress
        {
            get { return _isUsingNearbyAddress; }
            set
            {
                _isUsingNearbyAddress = value;
                if (_isUsingNearbyAddress)
                {
                    SetBOOL_IsUsingNearbyAddress(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_IsUsingNearbyAddress(EncryptedStrings.GetString(844923266));
                    IsUsingInternet = true;
                }
                OnPropertyChanged(EncryptedStrings.GetString(844935906));
            }
        }

        /// <summary>
        /// Drives the remote address field. When the local resolver is on,
        /// RemoteResolverIpPortEnabled goes false, IsAutoResolveEnabled goes true and the remote
        /// text is emptied. When it is off, the field is enabled and IsAutoResolvingOn is forced to
        /// false, which also writes that flag.
        /// </summary>
        public bool IsUsingLocalResolver
        {
            get { return _isUsingLocalResolver; }
            set
            {
                _isUsingLocalResolver = value;
                RemoteResolverIpPortEnabled = (_isUsingLocalResolver ? false : true);
                IsAutoResolveEnabled = _isUsingLocalResolver;
                if (_isUsingLocalResolver)
                {
                    SetBOOL_IsUsingLocalResolver(EncryptedStrings.GetString(844924661));
                    RemoteResolverIpPort = string.Empty;
                }
                else
                {
                    SetBOOL_IsUsingLocalResolver(EncryptedStrings.GetString(844923266));
                    IsAutoResolvingOn = false;

                }
                RemoteResolverIpPortEnabled = (_isUsingLocalResolver ? false : true);
                OnPropertyChanged(EncryptedStrings.GetString(844954875));
            }
        }

        /// <summary>
        /// Stores the flag under the same key OnUpdateDB writes again on save.
        /// </summary>
        public bool IsResolverOn
        {
            get { return _isResolverOn; }
            set
            {
                _isResolverOn = value;
                if (_isResolverOn)
                {
                    SetBOOL_IsResolverOn(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_IsResolverOn(EncryptedStrings.GetString(844923266));
                }
                OnPropertyChanged(EncryptedStrings.GetString(844935326));
            }
        }

        /// <summary>
        /// Stores the auto-sequencing flag and notifies.
        /// </summary>
        public bool IsAutoSequencingOn
        {
            get { return _isAutoSequencingOn; }
            set
            {
                _isAutoSequencingOn = value;
                if (_isAutoSequencingOn)
                {
                    SetBOOL_IsAutoSequencingOn(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_IsAutoSequencingOn(EncryptedStrings.GetString(844923266));
                }
                OnPropertyChanged(EncryptedStrings.GetString(844924828));
            }
        }

        /// <summary>
        /// Only notifies; the flag reaches the store in OnUpdateDB, after the address has been
        /// checked.
        /// </summary>
        public bool IsUsingSuppliedExternalIPAddress
        {
            get { return _isUsingSuppliedExternalIPAddress; }
            set
            {
                _isUsingSuppliedExternalIPAddress = value;
                OnPropertyChanged(EncryptedStrings.GetString(844939138));
            }
        }

        /// <summary>
        /// Stores the flag; the IsUsingLocalResolver setter also turns it off.
        /// </summary>
        public bool IsAutoResolvingOn
        {
            get { return _isAutoResolvingOn; }
            set
            {
                _isAutoResolvingOn = value;
                if (_isAutoResolvingOn)
                {
                    SetBOOL_IsAutoResolvingOn(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_IsAutoResolvingOn(EncryptedStrings.GetString(844923266));
                }
                OnPropertyChanged(EncryptedStrings.GetString(844936189));
            }
        }

        /// <summary>
        /// Never stored; it only follows IsUsingLocalResolver so the auto-resolve control is usable
        /// only with a local resolver.
        /// </summary>
        public bool IsAutoResolveEnabled
        {
            get { return _isAutoResolveEnabled; }
            set
            {
                _isAutoResolveEnabled = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954844));
            }
        }

        /// <summary>
        /// Set by the connection-name callback and by OnUpdateDB as "address:port".
        /// </summary>
        public string CurrentListenerIPAddressPort
        {
            get { return _currentListenerIPAddressPort; }
            set
            {
                _currentListenerIPAddressPort = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954929));
            }
        }

        // user
        public string NickName
        {
            get { return _nickName; }
            set
            {
                _nickName = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954898));
            }
        }

        public string CloudName
        {
            get { return _cloudName; }
            set
            {
                _cloudName = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954883));
            }
        }

        public string RegionName
        {
            get { return _regionName; }
            set
            {
                _regionName = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954995));
            }
        }

        public string KeyName
        {
            get { return _keyName; }
            set
            {
                _keyName = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954978));
            }
        }

        /// <summary>
        /// The value must not be null, since CustomSort is set on it before notifying.
        /// </summary>
        public ListCollectionView ConnectionNames
        {
            get { return _connectionNames; }
            set
            {
                _connectionNames = value;
                _connectionNames.CustomSort = new ConnectionNameComparer();
                OnPropertyChanged(EncryptedStrings.GetString(844954960));
            }
        }

        /// <summary>
        /// InitializeNicUi attaches a callback to changes here that saves the chosen connection's
        /// address and port.
        /// </summary>
        public string SelectedConnectionName
        {
            get { return _selectedConnectionName; }
            set
            {
                _selectedConnectionName = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954958));
            }
        }

        // NICs
        public string SuppliedExternalIPAddress
        {
            get { return _suppliedExternalIPAddress; }
            set
            {
                _suppliedExternalIPAddress = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954808));
            }
        }

        public string RemoteResolverIpPort
        {
            get { return _cmdRemoteResolverIpPort; }
            set
            {
                _cmdRemoteResolverIpPort = value;
                OnPropertyChanged(EncryptedStrings.GetString(844955053));
            }
        }

        /// <summary>
        /// The value is kept only if it matches the EncryptedStrings pattern and parses as Int32;
        /// otherwise the previous port stays. Change notification is raised either way.
        /// </summary>
        public string ForcedResolverPort
        {
            get { return _forcedResolverPort; }
            set
            {
                if (Regex.IsMatch(value, EncryptedStrings.GetString(844930259)))
                {
                    int port = 0;
                    if (Int32.TryParse(value, out port))
                    {
                        _forcedResolverPort = value;
                    }
                }

                OnPropertyChanged(EncryptedStrings.GetString(844955014));
            }
        }

        /// <summary>
        /// Plain value; persisted by OnUpdateDB, not here.
        /// </summary>
        public int RetryCount
        {
            get { return _retryCount; }
            set
            {
                _retryCount = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954776));
            }
        }

        /// <summary>
        /// Set by IsUsingLocalResolver as its inverse.
        /// </summary>
        public bool RemoteResolverIpPortEnabled
        {
            get { return _remoteResolverIpPortEnabled; }
            set
            {
                _remoteResolverIpPortEnabled = value;
                OnPropertyChanged(EncryptedStrings.GetString(844955129));
            }
        }
        #endregion Properties

        #region Login Credential Fields

        /// <summary>
        /// Stores the flag under the same id it uses for change notification.
        /// </summary>
        public bool RequireLogin
        {
            get { return _requireLogin; }
            set
            {
                _requireLogin = value;
                if (_requireLogin)
                {
                    SetBOOL_RequireLogin(EncryptedStrings.GetString(844924661));
                }
                else
                {
                    SetBOOL_RequireLogin(EncryptedStrings.GetString(844923266));
                }
                OnPropertyChanged(EncryptedStrings.GetString(844923274));
            }
        }

        private void SetBOOL_RequireLogin(string p)
        {
            _execonfig.SaveSetting(EncryptedStrings.GetString(844923274), p);
        }
        #endregion Login Credential Fields

        #region Private Methods

        /// <summary>
        /// Loads every setting into the properties through their setters, so several flags are
        /// written back to the store as they load. IsUsingLocalResolver goes first because its
        /// setter empties the remote text, which is filled again at the end.
        /// </summary>
        private void InitializeNicUi()
        {
            IsUsingLocalResolver = _execonfig.ReadLockFlagDefaultOn();
            IsResolverOn = _execonfig.ReadMarkerFlag();
            IsUsingSuppliedExternalIPAddress = _execonfig.ReadEnabledFlag();
            if (IsUsingSuppliedExternalIPAddress) SuppliedExternalIPAddress = _execonfig.ReadTitle();

            IsUsingInternet = _execonfig.ReadVisibleFlagDefaultOn();
            // IsUsingInternet is loaded before this, so its setter may turn IsUsingNearbyAddress
            // on when Internet is off.
            IsForcingPortNumber = _execonfig.ReadVisibleFlag();

            if (IsForcingPortNumber)
            {
                var reg = _execonfig.ReadIntOrMinusOne();
                var regPort = reg.ToString();
                if (!String.IsNullOrEmpty(regPort))
                {
                    // The number read from the store goes through the ForcedResolverPort setter,
                    // so text that fails its checks leaves the previous value.
                    ForcedResolverPort = (_execonfig.ReadIntOrMinusOne()).ToString();
                }
                else
                {
                    ForcedResolverPort = string.Empty;
                }
            }
            else
            {
                // When forcing is off, any stored forced port is removed as well as cleared on
                // screen.
                ForcedResolverPort = string.Empty;
                _execonfig.RemoveSetting(EncryptedStrings.GetString(844954730));
            }

            RetryCount = _execonfig.ReadIntOrOne();
            var reader = new CacheReader();

            NickName = reader.GetNickName();

            var repository = new CacheRepository();
            // Reads the connection table; only the first of the three fields in each row feeds the
            // name list. A null third field becomes String.Empty.
            var networkTypesDataTable = repository.QueryTable();

            var connectionNames = new List<string>();

            if (networkTypesDataTable != null && networkTypesDataTable.Rows.Count > 0)
            {
                var strippers = from row in networkTypesDataTable.AsEnumerable()
                                select new Triple<string, string, string>(
                                    row.Field<String>(EncryptedStrings.GetString(844952127)),
                                    row.Field<String>(EncryptedStrings.GetString(844952080)),
                                    (String.IsNullOrEmpty(row.Field<String>(EncryptedStrings.GetString(844952072)))) ? String.Empty : row.Field<String>(EncryptedStrings.GetString(844952072)));

                foreach (var item in strippers)
                {
                    connectionNames.Add(item.GetFirst());
                }

                // Set only when the table has rows; with an empty or null table the list and the
                // watcher are left unchanged.
                ConnectionNames = new System.Windows.Data.ListCollectionView(connectionNames);

                _observableRepos.Watch(p => p.SelectedConnectionName, s =>
                    {
                        var cache = new CacheRepository();
                        string address = cache.GetStringValue(SelectedConnectionName);
                        cache.SelectByKey(SelectedConnectionName);
                        string listenerPort = _execonfig.ReadSizeOrMinusOne().ToString();

                        CurrentListenerIPAddressPort = String.Format("{0}:{1}", address, listenerPort);

                        _execonfig.SaveSetting(EncryptedStrings.GetString(844954738), address);
                        _execonfig.SaveSetting(EncryptedStrings.GetString(844955377), listenerPort);
                        _execonfig.SaveSetting(EncryptedStrings.GetString(844955099), SelectedConnectionName);
                    });

                // Restores the saved selection after the watcher is attached, so the callback runs
                // and rewrites the listener address from the cache.
                var connectionName = _execonfig.ReadTag();

                if (!String.IsNullOrEmpty(connectionName))
                {
                    SelectedConnectionName = connectionName;

                    if (IsUsingInternet)
                    {
                        repository.GetTextByKey(connectionName);
                    }
                }
            }

            // With the local resolver on, the field stays as the IsUsingLocalResolver setter left
            // it. Otherwise it is rebuilt from ReadLowerText and ReadLimitOrMinusOne.
            if (!IsUsingLocalResolver)
            {
                var result = _execonfig.ReadLimitOrMinusOne();
                var nic = _execonfig.ReadLowerText();

                RemoteResolverIpPort = String.Format("{0}:{1}", nic, result.ToString());
            }
        }

        #endregion Private Methods
    }
}
