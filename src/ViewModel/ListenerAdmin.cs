/*
 * Runs a TCP listener for the messenger on a background worker and hands each accepted connection
 * to its own thread, which parses an XML request and dispatches it. Separately, it opens
 * short-lived TCP connections to a remote server to register, refresh, resolve subscribers, renew
 * and unregister. Every thread reports progress by enqueuing text on _queue, and a 100 ms timer
 * drains that queue into the bound StatusText property. Shared state lives in _flags, the
 * decrypted 32-byte _serverKey, _registrationToken, _listeningPort and the addresses loaded during
 * validation. The required order is ValidateInstallation, then RunListener, whose one-shot timer
 * calls RegisterWithServer; on success that arms the refresh timer and starts a subscriber
 * resolve.
 */
namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Cache;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using App.Controls;
    using DALTEDOR.Desktop.PrivateMessenger.Licensing;

    /// <summary>
    /// View model behind the listener admin window. Its commands raise the public events, and the
    /// constructor wires those events to this instance's own handler methods.
    /// </summary>
    public class ListenerAdmin : ViewModelBase {
        /// <summary>
        /// Ids passed to GetText. The returned texts, not these numbers, are the keys of _flags, so
        /// all five flags live in one dictionary that any thread may read or write.
        /// </summary>
        private const int ListeningFlagId = 844892257;
        private const int RegisteredFlagId = 844892249;
        private const int StartedFlagId = 844892349;
        private const int HiddenModeFlagId = 844892308;
        private const int SessionSeededFlagId = 844892303;

        private PropertyChangeWatcher<ListenerAdmin> _propertyWatcher;
        /// <summary>
        /// Status lines produced on every thread. Only the status timer dequeues them, so producers
        /// never assign StatusText directly.
        /// </summary>
        private ConcurrentQueue<string> _queue;
        /// <summary>
        /// Ports already handed out by GetNextPortNumber, plus the active listeners it saw above
        /// its base. Entries are only ever added, so one instance never hands out the same port
        /// twice.
        /// </summary>
        private ConcurrentDictionary<int, string> _usedPorts;
        private BackgroundWorker listenerBackgroundWorker;
        private Timer _statusTextBoxUpdateTimer;
        private Timer _refreshRegistrationTimer;
        private Timer _serverNotificationTimer;
        private string _statusText;
        private string _serverAddress;
        private string _hostName;
        private int _connectionCount;
        private int _listeningPort;
        /// <summary>
        /// Number of connect attempts per SendToServer call, read in ValidateInstallation. At zero
        /// or below, the attempt loop does not run and the call reports a connect failure.
        /// </summary>
        private int _connectRetries;
        private int _configuredListeningPort;
        private bool _statusTextClear;
        private bool _listenerStopped;
        private bool _listenerRunning;
        private bool _useIpv6;
        private bool _listClientsButtonEnabled;
        private bool _isHostEnabled;
        private bool _inUse;
        private bool _groupEnabled;
        private bool _groupFlag;
        private bool _keysLoaded;
        private bool _isLocalServer;
        private bool _buttonsAreEnabled;
        private bool _startButtonIsEnabled;
        private bool _isApplicationShuttingDown;
        /// <summary>
        /// Due time and period of the registration refresh timer, read from settings in
        /// ValidateInstallation.
        /// </summary>
        private TimeSpan _pingInterval;
        private string _localAddress;
        private string _listenerButtonText;
        private string _currentIPAddressPort;
        private string _keyHash;
        private string _channelIdSetting;
        private string _hostNameCopy;
        /// <summary>
        /// Token sent with refresh, resolve, renew and unregister requests. It is set only after
        /// RegisterWithServer has built and checked all its encrypted fields.
        /// </summary>
        private string _registrationToken;
        private RelayCommand _listenerCommand;
        private RelayCommand _selfTestCommand;
        private RelayCommand _pingCommand;
        private RelayCommand _onLoadedCommand;
        private RelayCommand _publicKeyTestCommand;
        private RelayCommand _resolveCommand;
        private RelayCommand _refreshCommand;
        private RelayCommand _updateRegistrationCommand;
        /// <summary>
        /// Run-state flags keyed by the texts of the *FlagId constants. All five entries are
        /// created in the constructor, so the indexer reads used everywhere never miss.
        /// </summary>
        private ConcurrentDictionary<string, bool> _flags;
        private int _serverPort;
        private Window _currentWindow;
        private RowCache _settings;
        private ConnectionMode _connectionMode;
        /// <summary>
        /// Key used for registration and subscriber encryption. Each place that builds a cipher
        /// context from it checks for exactly 32 bytes first.
        /// </summary>
        private byte[] _serverKey;
        private bool _isBusy;
        private string _busyText;
        private string _resolverId;
        private string _channelId;
        private string _schemaName;

        /// <summary>
        /// Wires handlers, timers and flags, then hashes the stored server key into _keyHash, which
        /// goes into every server request. Events are raised only later through the commands, so
        /// the flags set further down exist before any handler indexes them.
        /// </summary>
        public ListenerAdmin() {
            DisplayName = GetText(844892278);
            _queue = new ConcurrentQueue<string>();
            _flags = new ConcurrentDictionary<string, bool>();
            _usedPorts = new ConcurrentDictionary<int, string>();
            _propertyWatcher = new PropertyChangeWatcher<ListenerAdmin>(this);

            _listenerHandler += ListenerHandler;
            _selfTestHandler += SelfTestHandler;
            _refreshHandler += refreshEventHandler;
            // Resolve runs on its own thread. The busy overlay is raised only for a remote server
            // and is cleared at the end of ThreadEntryForResolveCommand.
            _resolveHandler += (s, e) => {
                Thread theThead = new Thread(ThreadEntryForResolveCommand);
                theThead.Start();
                if (!_isLocalServer) {
                    IsBusy = true;
                    BusyText = GetText(844893374);
                }
            };
            _pingHandler += pingEventHandler;
            _updateRegistrationHandler += updateRegistrationEventHandler;
            // Init runs only while the started flag is false. RunListener sets that flag once the
            // socket listens, so reloading the view does not start a second listener.
            _onLoadedHandler += (s, e) => {
                if (!_flags[GetText(StartedFlagId)]) {
                    IsBusy = true;
                    BusyText = GetText(844891425);
                    Init();
                }
            };
            _publicKeyTestHandler += publicKeyTestEventHandler;

            // Settings cache read for the hidden-mode setting, the public key test's key and IV,
            // and the server key hashed below.
            _settings = new RowCache();
            _connectionMode = ConnectionMode.Networked;
            // The worker runs RunListener, which blocks in Accept until the listening flag is
            // cleared and a connection wakes it.
            listenerBackgroundWorker = new BackgroundWorker();
            listenerBackgroundWorker.DoWork += new DoWorkEventHandler(listenerBackgroundWorker_DoWork);
            _statusTextClear = false;
            _listenerStopped = true;
            _listenerRunning = false;
            _useIpv6 = false;
            _inUse = false;
            _isApplicationShuttingDown = false;

            // Registers with the shared context; ProcessIncomingRequest later sends received
            // CallRecords through that same context.
            KeyApplication.GetSharedContext().Register(this);

            /**********************************************************************************************
             * Timer Declarations
             **********************************************************************************************/
            _statusTextBoxUpdateTimer = new Timer((o) => {
                // Exits once Dispose has started or the timer field is unset, so no property
                // change is raised during shutdown.
                if (_isApplicationShuttingDown == true || _statusTextBoxUpdateTimer == null) {
                    return;
                }
                // Paused while draining so a slow UI update cannot cause overlapping callbacks. It
                // is restarted at 100 ms due and period once the queue is empty.
                _statusTextBoxUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                string currentLine = string.Empty;
                // Each dequeued line is assigned on its own. With StatusTextClear false every line
                // is appended; with it true only the last line survives.
                while (_queue.TryDequeue(out currentLine)) {
                    StatusText = currentLine;
                }
                _statusTextBoxUpdateTimer.Change(100, 100);
            });
            _statusTextBoxUpdateTimer.Change(100, 100);

            // Fires 2000 ms after RunListener arms it. The callback stops the timer first, so
            // RegisterWithServer runs once per listener start despite the 1000 ms period.
            _serverNotificationTimer = new Timer((o) => {
                _serverNotificationTimer.Change(Timeout.Infinite, Timeout.Infinite);
                switch (_connectionMode) {
                    case ConnectionMode.Standalone:
                        break;
                    case ConnectionMode.Networked:
                        RegisterWithServer();
                        break;
                    default:
                        break;
                }
            });

            // Created without a schedule, so it never fires until RegisterWithServer or
            // RefreshRegistration calls Change with _pingInterval.
            _refreshRegistrationTimer = new Timer(RefreshRegistrationCallback);

            // All five flags start false. They must exist before any handler runs, because every
            // access uses the indexer.
            _flags[GetText(ListeningFlagId)] = false;
            _flags[GetText(RegisteredFlagId)] = false;
            _flags[GetText(StartedFlagId)] = false;
            _flags[GetText(HiddenModeFlagId)] = false;
            _flags[GetText(SessionSeededFlagId)] = false;
            // Captured once here. Its Dispatcher is used from worker threads to set the mouse
            // cursor and to reach the shared context.
            _currentWindow = Application.Current.MainWindow;

            // Starts this setting at the same text RegisterWithServer writes after a failed or
            // standalone registration; a successful one writes the other text.
            _settings.Upsert(GetText(844892396), GetText(844923266));
            AesCipher cipher = new AesCipher();
            // The stored server key is decrypted with the seed generator's key material and then
            // hashed. The hash, not the key itself, identifies this instance in requests.
            string serverKeyText = cipher.DecryptString(_settings.Find(GetText(844953249)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            HexHashUtil hashUtil = new HexHashUtil();
            _keyHash = hashUtil.HashText(serverKeyText, false);
        } //---- End of Constructor

        public event EventHandler _listenerHandler;
        public event EventHandler _selfTestHandler;
        public event EventHandler _refreshHandler;
        public event EventHandler _resolveHandler;
        public event EventHandler _pingHandler;
        public event EventHandler _updateRegistrationHandler;
        public event EventHandler _onLoadedHandler;
        public event EventHandler _publicKeyTestHandler;

        /// <summary>
        /// Every literal in this class comes from EncryptedStrings by numeric id, including XML
        /// element names, setting keys, flag keys and messages.
        /// </summary>
        private static string GetText(int id) {
            return EncryptedStrings.GetString(id);
        }

        /// <summary>
        /// Called from the loaded handler. Starts the worker only when ValidateInstallation
        /// succeeds and no listener is running; otherwise the messages and button text set during
        /// validation stay, and both button groups are disabled.
        /// </summary>
        public void Init() {
            ListenerButtonText = GetText(844892353);
            if (ValidateInstallation() && !_listenerRunning) {
                _listenerStopped = false;
                _flags[GetText(ListeningFlagId)] = true;
                ListenerButtonText = GetText(844892469);
                // RunWorkerAsync returns at once. From then on RunListener owns _listenerRunning
                // until its loop ends.
                listenerBackgroundWorker.RunWorkerAsync();
                return;
            }
            ButtonsAreEnabled = false;
            StartButtonIsEnabled = false;
        }

        /// <summary>
        /// Checks the stored licence values, activates and cross-checks them, loads the server key,
        /// then loads the connection settings into fields. Every failure enqueues a message,
        /// disables the start button, clears IsBusy and returns false. Success returns true with
        /// _serverKey, addresses, ports and _pingInterval ready for RunListener and registration.
        /// </summary>
        private bool ValidateInstallation() {
            SettingsStore settings = new SettingsStore();
            // Resets the setting that RunListener switches to the other text once listening and
            // back after stopping; Dispose resets it the same way.
            settings.SaveSetting(GetText(844935498), GetText(844923266));
            bool isValid = settings.ReadLockFlag();
            if (isValid) {
                _isHostEnabled = settings.ReadEnabledFlag();
                string productName = settings.ReadFontName().Trim();
                // Each of the five licence values must be non-empty. An empty one sets isValid
                // false, but the remaining values are still read.
                if (string.IsNullOrEmpty(productName)) {
                    isValid = false;
                }
                string licenseCode = settings.ReadColor().Trim();
                if (string.IsNullOrEmpty(licenseCode)) {
                    isValid = false;
                }
                string unitName = settings.ReadUnitName().Trim();
                if (string.IsNullOrEmpty(unitName)) {
                    isValid = false;
                }
                string header = settings.ReadHeader();
                if (string.IsNullOrEmpty(header)) {
                    isValid = false;
                }
                string prefix = settings.ReadPrefix();
                if (!string.IsNullOrEmpty(prefix)) {
                    prefix = Uri.UnescapeDataString(prefix);
                } else {
                    isValid = false;
                }
                if (isValid) {
                    string machineId = MachineIdentity.GetMachineId();
                    prefix = prefix.Replace(GetText(844945243), string.Empty);
                    prefix = prefix.Replace(GetText(844945235), string.Empty);
                    settings.ReadLabel();
                    IRecordProvider provider = GetService<IRecordProvider>();
                    LicenseRequest request = provider.CreateLicenseRequest();
                    request.SetUnitName(unitName);
                    byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                    // Activation combines product, header bytes, machine id and licence code with
                    // the request. Only an Expired status triggers ReportExpiredLicense; any other
                    // failure falls through to the generic invalid message.
                    LicenseActivation activation = new LicenseActivation(request, productName, headerBytes, machineId, licenseCode);
                    if (!activation.Validate()) {
                        isValid = false;
                        LICENSE_STATUS licenseStatus = activation.GetStatus();
                        if (licenseStatus == LICENSE_STATUS.Expired) {
                            ReportExpiredLicense();
                        }
                    } else {
                        string currentMachineId = MachineIdentity.GetMachineId();
                        HexHashUtil hashUtil = new HexHashUtil();
                        // Integrity check: hashes the current machine id with the licence code
                        // through a fixed format and compares the result to a stored value. A
                        // mismatch returns early without resetting ListenerButtonText.
                        string computedIntegrityValue = hashUtil.HashText(string.Format(GetText(844953986), currentMachineId, licenseCode), false);
                        string storedIntegrityValue = settings.GetSettingText(GetText(844940291));
                        if (storedIntegrityValue != computedIntegrityValue) {
                            _queue.Enqueue(GetText(844950150));
                            _queue.Enqueue(GetText(844950264));
                            StartButtonIsEnabled = false;
                            IsBusy = false;
                            return false;
                        }
                        _queue.Enqueue(GetText(844952154));
                    }
                }
            }
            if (!isValid) {
                _queue.Enqueue(string.Format(GetText(844952197)));
                ListenerButtonText = GetText(844892353);
                StartButtonIsEnabled = false;
                IsBusy = false;
                return false;
            }

            RowCache keyCache = new RowCache();
            // Without locked keys no server key can be loaded, so validation fails here and the
            // listener cannot start.
            bool hasKeys = keyCache.IsLocked();
            if (hasKeys) {
                _queue.Enqueue(GetText(844897404));
                AesCipher cipher = new AesCipher();
                _serverKey = ParseHexBytes(cipher.DecryptString(keyCache.Find(GetText(844953249)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial()));
                // The decrypted key must parse to exactly 32 bytes, the same length
                // RegisterWithServer, RenewRegistration and the resolve thread require.
                if (_serverKey == null || _serverKey.Count() != 32) {
                    _queue.Enqueue(GetText(844892478));
                    ListenerButtonText = GetText(844892353);
                    StartButtonIsEnabled = false;
                    IsBusy = false;
                    return false;
                }
            } else {
                _queue.Enqueue(GetText(844897490));
                ListenerButtonText = GetText(844892353);
                StartButtonIsEnabled = false;
                IsBusy = false;
                return false;
            }
            _keysLoaded = true;
            // Retry count used by each SendToServer call.
            _connectRetries = settings.ReadIntOrOne();
            bool hasFixedPort = settings.ReadVisibleFlag();
            // A fixed port is only reported here. GetNextPortNumber reads the setting again and
            // searches the ports above it.
            if (hasFixedPort) {
                _configuredListeningPort = settings.ReadIntOrMinusOne();
                _queue.Enqueue(string.Format(GetText(844892536), _configuredListeningPort.ToString()));
            }
            string hiddenSetting = _settings.Find(GetText(844894768));
            // Hidden mode decides, in ProcessIncomingRequest, whether message records go to the
            // display queue or through the UI thread.
            _flags[GetText(HiddenModeFlagId)] = hiddenSetting.ToLower() == GetText(844924661);
            CacheReader cacheReader = new CacheReader();
            new CacheRepository();
            // A fresh GUID is written to the key cache on every validation, before the channel id
            // is read back from it.
            keyCache.Upsert(GetText(844892486), Guid.NewGuid().ToString(GetText(844942439)));
            _channelIdSetting = keyCache.GetMode();
            SetChannelId(_channelIdSetting);
            _queue.Enqueue(string.Format(GetText(844892607), _keyHash));
            SetSchemaName(cacheReader.GetNickName());
            // Fills _localAddress, _serverAddress, _hostName and _serverPort. _keysLoaded is
            // already true here, so the host name is loaded too.
            LoadServerAddress();
            _serverPort = settings.ReadLimitOrMinusOne();
            bool isServerMarker = settings.ReadMarkerFlag();
            _isLocalServer = settings.ReadLockFlagDefaultOn();
            _groupEnabled = settings.ReadGroupFlagDefaultOn();
            // The marker and local-server flags must agree: false/true and true/false both fail,
            // so only both set or both clear continue. Example: marker true with local false
            // enqueues the second message below and returns false.
            if (!isServerMarker && _isLocalServer) {
                _queue.Enqueue(GetText(844892587));
                ListenerButtonText = GetText(844892353);
                StartButtonIsEnabled = false;
                IsBusy = false;
                return false;
            }
            if (isServerMarker && !_isLocalServer) {
                _queue.Enqueue(GetText(844892624));
                StartButtonIsEnabled = false;
                IsBusy = false;
                return false;
            }
            _queue.Enqueue(string.Format(GetText(844893697), _serverAddress, _serverPort.ToString()));
            _pingInterval = settings.ReadTimeSpan();
            _queue.Enqueue(string.Format(GetText(844893806), _pingInterval.ToString()));
            // _keysLoaded was set above and is not cleared in between, so one of the two host
            // messages is always enqueued, chosen by the host-enabled flag.
            if (_keysLoaded) {
                if (!_isHostEnabled) {
                    _queue.Enqueue(string.Format(GetText(844893876), _hostName));
                } else {
                    _queue.Enqueue(string.Format(GetText(844893831), _hostName));
                }
            }
            _groupFlag = settings.ReadGroupFlag();
            return true;
        }

        /// <summary>
        /// For a local server, both the listen address and the server address come from the
        /// repository by tag; otherwise the server address is read from settings. The host name is
        /// kept only once keys are loaded, and the bound address:port text is refreshed at the end.
        /// </summary>
        private void LoadServerAddress() {
            SettingsStore settings = new SettingsStore();
            CacheRepository repository = new CacheRepository();
            string tag = settings.ReadTag();
            bool isLocalServer = settings.ReadLockFlagDefaultOn();
            if (isLocalServer) {
                _localAddress = repository.GetStringValue(tag);
                _serverAddress = repository.GetStringValue(tag);
            } else {
                _localAddress = repository.GetStringValue(tag);
                _serverAddress = settings.ReadLowerText();
            }
            if (_keysLoaded) {
                _hostName = repository.GetTextByKey(tag);
                _hostNameCopy = _hostName;
            } else {
                _hostName = string.Empty;
            }
            _serverPort = settings.ReadLimitOrMinusOne();
            CurrentIPAddressPort = string.Format(GetText(844955549), _serverAddress, _serverPort.ToString());
        }

        #region Commands
        /// <summary>
        /// Returns the stored command if one is set, otherwise a new RelayCommand that raises the
        /// update-registration event. The other command properties follow the same pattern.
        /// </summary>
        public ICommand UpdateRegistrationCommand {
            get {
                return _updateRegistrationCommand ?? new RelayCommand(new Action<object>((param) => RaiseUpdateRegistration()));
            }
        }

        /// <summary>
        /// Copies the delegate before the null check so a handler removed on another thread cannot
        /// cause a null call. The other Raise methods do the same.
        /// </summary>
        private void RaiseUpdateRegistration() {
            EventHandler handler = _updateRegistrationHandler;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reloads _serverKey from the key cache, which StoreExchangedKeys overwrites under the
        /// same id. It then renews on a background thread, showing the busy overlay only for a
        /// remote server.
        /// </summary>
        private void updateRegistrationEventHandler(object sender, EventArgs e) {
            AesCipher cipher = new AesCipher();
            RowCache keyCache = new RowCache();
            _serverKey = ParseHexBytes(cipher.DecryptString(keyCache.Find(GetText(844953249)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial()));
            Thread registrationThread = new Thread(RenewRegistration);
            registrationThread.Start();
            if (!_isLocalServer) {
                IsBusy = true;
                BusyText = GetText(844893908);
            }
        }

        public ICommand PingCommand {
            get {
                return _pingCommand ?? new RelayCommand(new Action<object>((param) => RaisePing()));
            }
        }

        private void RaisePing() {
            EventHandler handler = _pingHandler;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs on the caller's thread and sends a plain ping carrying the server address and port
        /// from settings, unencrypted. In Standalone mode responseText stays empty, so the parse
        /// below fails and the fallback result text is reported.
        /// </summary>
        private void pingEventHandler(object sender, EventArgs e) {
            SettingsStore settings = new SettingsStore();
            string serverAddress = settings.ReadLowerText();
            string serverPort = settings.ReadLimitOrMinusOne().ToString();
            XElement request = new XElement(GetText(844893894),
                new XElement(GetText(844894006), GetChannelId()),
                new XElement(GetText(844893991), _keyHash),
                new XElement(GetText(844893994), serverAddress),
                new XElement(GetText(844893954), serverPort),
                new XElement(GetText(844894053), GetText(844894037)));
            // Round-tripped through Parse and RemoveAttributes so the payload holds only elements.
            // Every request builder in this class repeats this step.
            string requestText = request.ToString();
            XElement cleaned = XElement.Parse(requestText);
            cleaned.RemoveAttributes();
            string payload = cleaned.ToString();
            XmlMessageBuilder builder = new XmlMessageBuilder();
            CallDetails details = new CallDetails();
            details.SetChannelId(GetText(844894045));
            details.SetSessionId(GetText(844894021));
            details.SetStatusCode(GetText(844894037));
            details.SetTarget(payload);
            string responseText = string.Empty;
            _queue.Enqueue(GetText(844894029));
            switch (_connectionMode) {
                case ConnectionMode.Networked:
                    try {
                        // A null or empty reply and an exception both produce the same fallback
                        // text, so the parse below always receives a string.
                        byte[] response = SendToServer(builder.BuildRequestXml(details), false);
                        if (response != null && response.Count() > 0) {
                            responseText = Encoding.UTF8.GetString(response);
                        } else {
                            responseText = GetText(844894112);
                        }
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844894090), ex.Message));
                        responseText = GetText(844894112);
                    }
                    break;
                case ConnectionMode.Standalone:
                    _queue.Enqueue(GetText(844893247));
                    break;
            }
            string result = string.Empty;
            try {
                XElement responseXml = XElement.Parse(responseText);
                // First throws when the result element is missing. The catch turns that, and
                // malformed XML, into the fallback text.
                result = (string)(from el in responseXml.Descendants(GetText(844893210)) select el).First();
            } catch (Exception) {
                result = GetText(844893193);
            }
            _queue.Enqueue(string.Format(GetText(844893309), result));
            _queue.Enqueue(GetText(844893254));
        }

        public ICommand RefreshCommand {
            get {
                return _refreshCommand ?? new RelayCommand(new Action<object>((param) => RaiseRefresh()));
            }
        }

        private void RaiseRefresh() {
            EventHandler handler = _refreshHandler;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs one refresh synchronously on the caller's thread; RefreshRegistration also rearms
        /// the refresh timer at its end.
        /// </summary>
        private void refreshEventHandler(object sender, EventArgs e) {
            RefreshRegistrationCallback(null);
        }

        public ICommand ResolveCommand {
            get {
                return _resolveCommand ?? new RelayCommand(new Action<object>((param) => RaiseResolve()));
            }
        }

        private void RaiseResolve() {
            EventHandler handler = _resolveHandler;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        public ICommand PublicKeyTestCommand {
            get {
                return _publicKeyTestCommand ?? new RelayCommand(new Action<object>((param) => RaisePublicKeyTest()));
            }
        }

        private void RaisePublicKeyTest() {
            EventHandler handler = _publicKeyTestHandler;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs the test on a new thread because it blocks on a loopback socket.
        /// </summary>
        private void publicKeyTestEventHandler(object sender, EventArgs e) {
            Thread testThread = new Thread(RunPublicKeyTest);
            testThread.Start();
        }

        /// <summary>
        /// Sends two key messages to this instance's own listener to exercise its key command. Each
        /// attempt encrypts a fresh P-256 public key blob with the data key and IV from settings.
        /// Both the key and the IV must decrypt to non-empty text, or nothing is sent.
        /// </summary>
        private void RunPublicKeyTest() {
            _queue.Enqueue(GetText(844893355));
            Socket socket;
            AesCipher cipher = new AesCipher();
            AesKeyAndIV context = new AesKeyAndIV();
            string dataKey = cipher.DecryptString(_settings.Find(GetText(844953238)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            string dataIv = cipher.DecryptString(_settings.Find(GetText(844953266)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            if (string.IsNullOrEmpty(dataKey) || string.IsNullOrEmpty(dataIv)) {
                _queue.Enqueue(GetText(844897425));
                return;
            }
            context.SetKey(ParseHexBytes(dataKey));
            context.SetIV(ParseHexBytes(dataIv));
            // Two attempts, numbered 0 and 1 inside the container name, each on its own
            // connection.
            for (int attempt = 0; attempt < 2; attempt++) {
                byte[] chunk = null;
                byte[] response = null;
                // The key pair only supplies a public key blob; it is cleared and disposed right
                // after the export.
                ECDiffieHellmanCng ecdh = new ECDiffieHellmanCng(256);
                ecdh.KeyDerivationFunction = ECDiffieHellmanKeyDerivationFunction.Hash;
                ecdh.HashAlgorithm = CngAlgorithm.Sha256;
                byte[] publicKey = ecdh.PublicKey.ToByteArray();
                ecdh.Clear();
                ecdh.Dispose();

                string encryptedPublicKey = cipher.EncryptString(ToHexString(publicKey), context);
                string ivText = ToHexString(context.GetIV());
                // These element names are the same ones ProcessIncomingRequest reads into
                // SigningKeyInfo for its key command.
                XElement keyMessage = new XElement(GetText(844951420),
                    new XElement(GetText(844951394), string.Format(GetText(844893401), attempt.ToString())),
                    new XElement(GetText(844955184), encryptedPublicKey),
                    new XElement(GetText(844951385), ivText));
                XElement cleaned = XElement.Parse(keyMessage.ToString());
                cleaned.RemoveAttributes();
                string payload = cleaned.ToString();

                XmlMessageBuilder builder = new XmlMessageBuilder();
                CallRecord record = new CallRecord();
                record.SetChannelId(GetChannelId());
                record.SetSessionId(GetText(844951371));
                record.BPartyNickName = GetText(844893493);
                record.APartyNickName = GetText(844950871);
                record.SetPayload(payload);
                record.SetRequestContents(GetText(844942662));
                record.SetStatusCode(GetText(844942359));
                record.SetInitVector(ToHexString(context.GetIV()));
                XmlRecordConverter converter = new XmlRecordConverter();
                CallDetails details = null;
                converter.ConvertXmlPayload(record, out details);
                builder.SetSessionId(GetText(844951371));
                string requestText = builder.BuildRequestXml(details);

                // Connects to _localAddress:_listeningPort, so the listener must already be bound.
                // A failed connect nulls the socket and that attempt sends nothing.
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try {
                    socket.Connect(_localAddress, _listeningPort);
                } catch (SocketException ex) {
                    _queue.Enqueue(string.Format(GetText(844893503), ex.Message));
                    socket = null;
                } catch (ObjectDisposedException ex) {
                    _queue.Enqueue(string.Format(GetText(844893567), ex.Message));
                    socket = null;
                } catch (Exception ex) {
                    _queue.Enqueue(string.Format(GetText(844893606), ex.Message));
                    socket = null;
                }
                if (socket != null && socket.Connected) {
                    bool sendFailed = false;
                    byte[] data = Encoding.UTF8.GetBytes(requestText);
                    try {
                        socket.Send(data);
                    } catch (SocketException ex) {
                        _queue.Enqueue(string.Format(GetText(844893688), ex.Message));
                        sendFailed = true;
                    } catch (ObjectDisposedException ex) {
                        _queue.Enqueue(string.Format(GetText(844890687), ex.Message));
                        sendFailed = true;
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844890725), ex.Message));
                        sendFailed = true;
                    }
                    if (!sendFailed) {
                        // The peek blocks until the listener replies and reports how many bytes
                        // are already buffered. Peeking leaves those bytes in the socket for the
                        // real read.
                        byte[] peekBuffer = new byte[10000];
                        int available = 0;
                        try {
                            available = socket.Receive(peekBuffer, SocketFlags.Peek);
                        } catch (SocketException ex) {
                            _queue.Enqueue(string.Format(GetText(844890802), ex.Message));
                            available = -1;
                        } catch (ObjectDisposedException ex) {
                            _queue.Enqueue(string.Format(GetText(844890865), ex.Message));
                            available = -1;
                        } catch (InvalidOperationException ex) {
                            _queue.Enqueue(string.Format(GetText(844890940), ex.Message));
                            available = -1;
                        } catch (Exception ex) {
                            _queue.Enqueue(string.Format(GetText(844890981), ex.Message));
                            available = -1;
                        }
                        if (available > 0) {
                            // Buffers start at three times the peeked size and response grows as
                            // needed. Reading continues until Receive returns 0, meaning the peer
                            // closed. Example: a peek of 100 gives a 300-byte chunk; reads of 300,
                            // 50 and 0 give total 350 and a 350-byte response.
                            chunk = new byte[available * 3];
                            response = new byte[available * 3];
                            try {
                                int read = 0;
                                int total = 0;
                                int offset = 0;
                                while ((read = socket.Receive(chunk)) > 0) {
                                    total += read;
                                    Array.Resize(ref response, Math.Max(response.Length, offset + read));
                                    Array.Copy(chunk, 0, response, offset, read);
                                    offset += read;
                                }
                                Array.Resize(ref response, total);
                                string responseText = Encoding.UTF8.GetString(response);
                                _queue.Enqueue(string.Format(GetText(844891058), responseText));
                                _queue.Enqueue(GetText(844891039));
                                _queue.Enqueue(GetText(844891135));
                            } catch (SocketException ex) {
                                _queue.Enqueue(string.Format(GetText(844891089), ex.Message));
                            } catch (ObjectDisposedException ex) {
                                _queue.Enqueue(string.Format(GetText(844890129), ex.Message));
                            } catch (Exception ex) {
                                _queue.Enqueue(string.Format(GetText(844890200), ex.Message));
                            }
                        }
                    }
                }
                // A socket left connected is shut down in both directions before closing.
                if (socket != null && socket.Connected) {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
            }
        }

        public ICommand SelfTestCommand {
            get {
                return _selfTestCommand ?? new RelayCommand(new Action<object>((param) => RaiseSelfTest()));
            }
        }

        private void RaiseSelfTest() {
            EventHandler handler = _selfTestHandler;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Refuses when no listener is running, and when the marker is off while local server is
        /// on, the same pair ValidateInstallation rejects.
        /// </summary>
        private void SelfTestHandler(object sender, EventArgs e) {
            SettingsStore settings = new SettingsStore();
            bool isServerMarker = settings.ReadMarkerFlag();
            bool isLocalServer = settings.ReadLockFlagDefaultOn();
            if (!_listenerRunning) {
                _queue.Enqueue(GetText(844890258));
                return;
            }
            if (!isServerMarker) {
                if (isLocalServer) {
                    _queue.Enqueue(GetText(844890344));
                    ListenerButtonText = GetText(844892353);
                    return;
                }
            }
            Thread selfTestThread = new Thread(RunSelfTest);
            selfTestThread.Start();
        }

        /// <summary>
        /// Sends one fixed message to this instance's own listener and waits for the reply. Request
        /// contents and status code are both set to the text for id 844942359. For that command
        /// ProcessIncomingRequest sends no acknowledgement, and under that status it echoes the
        /// request back.
        /// </summary>
        private void RunSelfTest() {
            _queue.Enqueue(GetText(844890390));
            Socket socket;
            byte[] chunk = null;
            byte[] response = null;
            XmlMessageBuilder builder = new XmlMessageBuilder();
            string payload = GetText(844943309);
            CallRecord record = new CallRecord();
            record.SetChannelId(GetChannelId());
            record.SetSessionId(GetText(844951371));
            record.BPartyNickName = GetText(844890480);
            record.APartyNickName = GetText(844890488);
            record.SetPayload(payload);
            record.SetRequestContents(GetText(844942359));
            record.SetStatusCode(GetText(844942359));
            record.SetInitVector(GetText(844951371));
            XmlRecordConverter converter = new XmlRecordConverter();
            CallDetails details = null;
            // Uses ConvertXmlBody, whereas the public key test uses ConvertXmlPayload.
            converter.ConvertXmlBody(record, out details);
            builder.SetSessionId(GetText(844951371));
            string requestText = builder.BuildRequestXml(details);

            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try {
                socket.Connect(_localAddress, _listeningPort);
            } catch (SocketException ex) {
                _queue.Enqueue(string.Format(GetText(844890464), ex.Message));
                socket = null;
            } catch (ObjectDisposedException ex) {
                _queue.Enqueue(string.Format(GetText(844890541), ex.Message));
                socket = null;
            } catch (Exception ex) {
                _queue.Enqueue(string.Format(GetText(844890577), ex.Message));
                socket = null;
            }
            if (socket != null && socket.Connected) {
                bool sendFailed = false;
                byte[] data = Encoding.UTF8.GetBytes(requestText);
                try {
                    socket.Send(data);
                } catch (SocketException ex) {
                    _queue.Enqueue(string.Format(GetText(844891668), ex.Message));
                    sendFailed = true;
                } catch (ObjectDisposedException ex) {
                    _queue.Enqueue(string.Format(GetText(844891732), ex.Message));
                    sendFailed = true;
                } catch (Exception ex) {
                    _queue.Enqueue(string.Format(GetText(844891807), ex.Message));
                    sendFailed = true;
                }
                if (!sendFailed) {
                    byte[] peekBuffer = new byte[10000];
                    int available = 0;
                    try {
                        available = socket.Receive(peekBuffer, SocketFlags.Peek);
                    } catch (SocketException ex) {
                        _queue.Enqueue(string.Format(GetText(844891857), ex.Message));
                        available = -1;
                    } catch (ObjectDisposedException ex) {
                        _queue.Enqueue(string.Format(GetText(844891921), ex.Message));
                        available = -1;
                    } catch (InvalidOperationException ex) {
                        _queue.Enqueue(string.Format(GetText(844891993), ex.Message));
                        available = -1;
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844892035), ex.Message));
                        available = -1;
                    }
                    // Same peek-then-read-until-close pattern as SendToServer. A reply of any
                    // content counts as success.
                    if (available > 0) {
                        chunk = new byte[available * 3];
                        response = new byte[available * 3];
                        try {
                            int read = 0;
                            int total = 0;
                            int offset = 0;
                            while ((read = socket.Receive(chunk)) > 0) {
                                total += read;
                                Array.Resize(ref response, Math.Max(response.Length, offset + read));
                                Array.Copy(chunk, 0, response, offset, read);
                                offset += read;
                            }
                            Array.Resize(ref response, total);
                            _queue.Enqueue(GetText(844892101));
                            _queue.Enqueue(GetText(844891174));
                        } catch (SocketException ex) {
                            _queue.Enqueue(string.Format(GetText(844891141), ex.Message));
                        } catch (ObjectDisposedException ex) {
                            _queue.Enqueue(string.Format(GetText(844891206), ex.Message));
                        } catch (Exception ex) {
                            _queue.Enqueue(string.Format(GetText(844891274), ex.Message));
                        }
                    }
                }
            }
            if (socket != null && socket.Connected) {
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
        }

        /// <summary>
        /// Application commands
        /// </summary>
        public ICommand ListenerCommand
        {
            get
            {
                return _listenerCommand ?? new RelayCommand(new Action<object>((param) => RaiseListener()));
            }
        }

        private void RaiseListener() {
            EventHandler handler = _listenerHandler;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Toggles the listener. When stopped, it reloads settings and keys through
        /// ValidateInstallation and restarts the worker. Otherwise it unregisters if needed, clears
        /// the listening flag and wakes the blocked Accept through StopListener.
        /// </summary>
        private void ListenerHandler(object sender, EventArgs e) {
            if (_listenerStopped) {
                ValidateInstallation();
                _listenerStopped = false;
                _flags[GetText(ListeningFlagId)] = true;
                ListenerButtonText = GetText(844892469);
                _queue.Enqueue(GetText(844891337));
                // RunWorkerAsync throws InvalidOperationException while the worker is still busy,
                // so the previous RunListener must have returned first.
                listenerBackgroundWorker.RunWorkerAsync();
                return;
            }
            if (_flags[GetText(RegisteredFlagId)]) {
                Unregister();
                _flags[GetText(RegisteredFlagId)] = false;
            }
            // The flag must be false before StopListener connects, because the accept loop checks
            // it only after Accept returns that connection.
            _listenerStopped = true;
            _flags[GetText(ListeningFlagId)] = false;
            StopListener();
            ListenerButtonText = GetText(844892353);
            ButtonsAreEnabled = false;
            IsBusy = false;
        }

        public ICommand OnLoadedCommand {
            get {
                return _onLoadedCommand ?? new RelayCommand(new Action<object>((param) => RaiseOnLoaded()));
            }
        }

        private void RaiseOnLoaded() {
            EventHandler handler = _onLoadedHandler;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Filled from accepted registration and renewal replies. Used as the session id on
        /// unregister, resolve and refresh requests.
        /// </summary>
        public string ResolverID {
            get {
                return _resolverId;
            }
            set {
                _resolverId = value;
            }
        }

        /// <summary>
        /// Appends each value followed by two fixed texts, unless StatusTextClear is set, in which
        /// case the value replaces the whole text. Either way, the change is announced under a
        /// looked-up property name.
        /// </summary>
        public string StatusText {
            get {
                return _statusText;
            }
            set {
                if (!StatusTextClear) {
                    _statusText += value;
                    _statusText += GetText(844942670);
                    _statusText += GetText(844929298);
                } else {
                    _statusText = value;
                }
                OnPropertyChanged(GetText(844891398));
            }
        }

        /// <summary>
        /// When true, each status line replaces the displayed text instead of being appended.
        /// </summary>
        public bool StatusTextClear {
            get {
                return _statusTextClear;
            }
            set {
                _statusTextClear = value;
            }
        }

        /// <summary>
        /// Set by LoadServerAddress to the server address and port joined through a format text.
        /// </summary>
        public string CurrentIPAddressPort {
            get {
                return _currentIPAddressPort;
            }
            set {
                _currentIPAddressPort = value;
                OnPropertyChanged(GetText(844891505));
            }
        }

        public bool StartButtonIsEnabled {
            get {
                return _startButtonIsEnabled;
            }
            set {
                _startButtonIsEnabled = value;
                OnPropertyChanged(GetText(844891498));
            }
        }

        public bool ButtonsAreEnabled {
            get {
                return _buttonsAreEnabled;
            }
            set {
                _buttonsAreEnabled = value;
                OnPropertyChanged(GetText(844891471));
            }
        }

        public bool ListClientsButtonEnabled {
            get {
                return _listClientsButtonEnabled;
            }
            set {
                _listClientsButtonEnabled = value;
                OnPropertyChanged(GetText(844891559));
            }
        }

        public string ListenerButtonText {
            get {
                return _listenerButtonText;
            }
            set {
                _listenerButtonText = value;
                OnPropertyChanged(GetText(844891524));
            }
        }

        public string BusyText {
            get {
                return _busyText;
            }
            set {
                _busyText = value;
                OnPropertyChanged(GetText(844955333));
            }
        }

        /// <summary>
        /// Set true before background resolve and renew work; those threads set it false when they
        /// finish.
        /// </summary>
        public bool IsBusy {
            get {
                return _isBusy;
            }
            set {
                _isBusy = value;
                OnPropertyChanged(GetText(844955338));
            }
        }

        private string GetChannelId() {
            return _channelId;
        }

        private void SetChannelId(string channelId) {
            _channelId = channelId;
        }

        private string GetSchemaName() {
            return _schemaName;
        }

        private void SetSchemaName(string schemaName) {
            _schemaName = schemaName;
        }
        #endregion

        #region Listener
        /// <summary>
        /// The worker result is always 0. Callers learn the outcome from flags and status lines.
        /// </summary>
        private void listenerBackgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
            BackgroundWorker worker = sender as BackgroundWorker;
            e.Result = RunListener(worker);
        }

        /// <summary>
        /// Picks a port, binds, listens and accepts until the listening flag is cleared, then
        /// unregisters, closes the socket and resets state. Ports below 50001, including the 0
        /// GetNextPortNumber returns for a bad fixed port, skip straight to the cleanup.
        /// </summary>
        private int RunListener(BackgroundWorker worker) {
            bool canListen = true;
            _queue.Enqueue(GetText(844891647));
            BusyText = GetText(844891626);
            _listenerRunning = true;
            _connectionCount = 0;
            SettingsStore settings = new SettingsStore();
            Socket listener = null;
            IPEndPoint endPoint = null;
            // Example: with no fixed port and 50001 free, this yields 50001, which is saved and
            // passes the check below.
            _listeningPort = GetNextPortNumber(true);
            settings.SaveSetting(GetText(844955377), _listeningPort.ToString());
            if (_listeningPort < 50001) {
                canListen = false;
                _queue.Enqueue(string.Format(GetText(844905012), _listeningPort.ToString()));
            }
            if (canListen) {
                // IPv6 mode binds dual-stack on every address. Otherwise it binds only to
                // _localAddress, so loopback tests and StopListener must connect to that same
                // address.
                if (_useIpv6) {
                    listener = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                    listener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                    endPoint = new IPEndPoint(IPAddress.IPv6Any, _listeningPort);
                } else {
                    listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    listener.ReceiveBufferSize = 8192;
                    endPoint = new IPEndPoint(IPAddress.Parse(_localAddress), _listeningPort);
                }
                try {
                    listener.Bind(endPoint);
                    _queue.Enqueue(string.Format(GetText(844904971), _localAddress, _listeningPort.ToString()));
                    settings.SaveSetting(GetText(844955377), _listeningPort.ToString());
                } catch (Exception ex) {
                    // Bind failure shows a dialog, resets the running state and returns before the
                    // accept loop, so no registration is attempted.
                    IMessageDialog dialog = GetService<IMessageDialog>();
                    dialog.ShowMessage(string.Format(GetText(844948313), ex.Message), GetText(844905054), MessageBoxButton.OK, MessageBoxImage.Hand);
                    _listenerStopped = true;
                    ListenerButtonText = GetText(844892353);
                    _queue.Enqueue(GetText(844905145));
                    _listenerRunning = false;
                    IsBusy = false;
                    if (listener != null) {
                        listener.Close();
                    }
                    return 0;
                }
                _queue.Enqueue(string.Format(GetText(844905110), listener.LocalEndPoint.ToString(), _useIpv6.ToString()));
                IsBusy = false;
                // Allows up to 100 pending connections.
                listener.Listen(100);
                DateTime startedAt = DateTime.UtcNow;
                _queue.Enqueue(string.Format(GetText(844905187), startedAt.ToString()));
                // Marks the listener as running in settings. The cleanup below,
                // ValidateInstallation and Dispose set it back.
                settings.SaveSetting(GetText(844935498), GetText(844924661));
                if (!_flags[GetText(StartedFlagId)]) {
                    _flags[GetText(StartedFlagId)] = true;
                }
                // Due in 2000 ms; the callback cancels the timer on its first run.
                _serverNotificationTimer.Change(2000, 1000);
                // The flag is read only after each Accept returns, so clearing it alone does not
                // stop the loop. StopListener's self-connection provides the wake-up.
                while (_flags[GetText(ListeningFlagId)]) {
                    try {
                        // Each client gets a new thread. Accept errors are logged and the loop
                        // continues.
                        Socket client = listener.Accept();
                        Thread clientThread = new Thread(new ParameterizedThreadStart(HandleIncomingConnection));
                        clientThread.Start(client);
                    } catch (SocketException ex) {
                        _queue.Enqueue(string.Format(GetText(844905158), ex.Message));
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844905251), ex.Message));
                    }
                }
            }
            // Also unregisters on the way out, which covers a stop caused by an incoming stop
            // message.
            if (_flags[GetText(RegisteredFlagId)]) {
                Unregister();
                _flags[GetText(RegisteredFlagId)] = false;
                _queue.Enqueue(GetText(844905222));
            }
            if (listener != null) {
                if (listener.Connected) {
                    listener.Shutdown(SocketShutdown.Both);
                }
                listener.Close();
            }
            settings.SaveSetting(GetText(844935498), GetText(844923266));
            _queue.Enqueue(GetText(844905313));
            _serverNotificationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // Both timers are disarmed so no registration or refresh runs without a listener.
            _refreshRegistrationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _listenerRunning = false;
            string hiddenSetting = _settings.Find(GetText(844894768));
            // Reloads hidden mode from settings for the next start.
            _flags[GetText(HiddenModeFlagId)] = hiddenSetting.ToLower() == GetText(844924661);
            return 0;
        }

        /// <summary>
        /// Handles one accepted socket on its own thread. It reads about as many bytes as the first
        /// peek reported, cleans the text and checks it against a pattern, then either dispatches
        /// it or treats it as a stop request. Finally it shuts the socket down.
        /// </summary>
        private void HandleIncomingConnection(object state) {
            Socket client = (Socket)state;
            bool isConnected = client.Connected;
            byte[] buffer = new byte[10000];
            string request = string.Empty;
            int available = 0;
            if (isConnected) {
                try {
                    available = client.Receive(buffer, SocketFlags.Peek);
                } catch (SocketException ex) {
                    _queue.Enqueue(string.Format(GetText(844905403), ex.Message));
                    available = 0;
                } catch (Exception ex) {
                    _queue.Enqueue(string.Format(GetText(844905370), ex.Message));
                    available = 0;
                }
            }
            if (available > 0) {
                Array.Clear(buffer, 0, buffer.Length);
                int read = 0;
                int total = 0;
                StringBuilder requestBuilder = new StringBuilder();
                // Reads until at least the peeked byte count has arrived or the peer closes. Each
                // Receive is at most 10000 bytes, the buffer size.
                do {
                    read = client.Receive(buffer);
                    total += read;
                    requestBuilder.Append(Encoding.UTF8.GetString(buffer, 0, read));
                    Array.Clear(buffer, 0, buffer.Length);
                } while (total < available && read > 0);
                request = requestBuilder.ToString();
                request = RemoveInvalidXMLChars(request);
                // Requests that fail the pattern are blanked and take the stop branch below.
                Match match = Regex.Match(request, GetText(844905471));
                if (!match.Success) {
                    request = string.Empty;
                }
                // The request is lowered before it is compared with the stop text. Anything
                // non-empty that differs is dispatched, and dispatch errors are logged together
                // with the request text.
                if (!string.IsNullOrEmpty(request) && request.ToLower() != GetText(844905452)) {
                    try {
                        ProcessIncomingRequest(client, request);
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844905425), ex.Message, request));
                    }
                } else if (((IPEndPoint)client.RemoteEndPoint).Address.Equals(((IPEndPoint)client.LocalEndPoint).Address)) {
                    // Reached for empty or stop requests. It ends the listener only when the
                    // remote and local addresses are equal, as with StopListener's connection to
                    // _localAddress; the same text from another host is ignored.
                    _flags[GetText(ListeningFlagId)] = false;
                }
            }
            if (client != null) {
                client.Shutdown(SocketShutdown.Both);
                client.Close();
            }
        }

        /// <summary>
        /// Parses the request and dispatches on its command and status elements. Every First lookup
        /// throws when its element is missing, and HandleIncomingConnection catches and logs that.
        /// </summary>
        private void ProcessIncomingRequest(Socket client, string request) {
            XElement requestXml = null;
            bool parseFailed = false;
            try {
                requestXml = XElement.Parse(request);
            } catch (Exception ex) {
                parseFailed = true;
                _queue.Enqueue(string.Format(GetText(844905425), ex.Message, request));
            }
            if (parseFailed) {
                return;
            }
            string command = (string)(from el in requestXml.Descendants(GetText(844943189)) select el).First();
            string status = (string)(from el in requestXml.Descendants(GetText(844943193)) select el).First();
            // Hidden mode is reread for each request, so a changed setting applies without a
            // restart. An empty value counts as off.
            string hiddenSetting = _settings.Find(GetText(844894768));
            bool isHidden;
            if (string.IsNullOrEmpty(hiddenSetting)) {
                isHidden = false;
            } else {
                isHidden = hiddenSetting.ToLower() == GetText(844924661);
            }
            XmlRecordConverter converter = new XmlRecordConverter();
            XmlMessageBuilder builder = new XmlMessageBuilder();
            CallDetails reply = new CallDetails();
            reply.SetSessionId((string)(from el in requestXml.Descendants(GetText(844943167)) select el).First());
            reply.SetChannelId((string)(from el in requestXml.Descendants(GetText(844943148)) select el).First());
            string payload = (string)(from el in requestXml.Descendants(GetText(844943176)) select el).First();
            reply.SetTarget(GetText(844904509));
            string replyXml = builder.BuildRequestXml(reply);
            // Every command except the one for id 844942359 gets an acknowledgement before
            // dispatch, carrying the request's session and channel. That command is answered by
            // the echo below instead.
            if (command != GetText(844942359)) {
                client.Send(Encoding.UTF8.GetBytes(replyXml));
            }

            // Under the first status, only the matching command starts a resolve thread; any other
            // command is just logged.
            if (status == GetText(844942390)) {
                if (command == GetText(844942390)) {
                    Thread resolveThread = new Thread(ThreadEntryForResolveCommand);
                    resolveThread.Start();
                    if (!_isLocalServer) {
                        IsBusy = true;
                        BusyText = GetText(844893374);
                    }
                } else {
                    _queue.Enqueue(string.Format(GetText(844904470), command));
                }
            } else if (status == GetText(844942359)) {
                if (command == GetText(844942390)) {
                    CallRecord record = null;
                    converter.TryParseXmlRecord(requestXml, out record);
                    // Hidden mode posts the record's XML to the display queue. Otherwise the
                    // record goes through the shared context on the UI thread, via a blocking
                    // Dispatcher.Invoke.
                    if (isHidden) {
                        XElement recordXml = XElement.Parse(record.ToXml());
                        recordXml.RemoveAttributes();
                        string recordText = recordXml.ToString();
                        SingletonHolder<DisplayMessageQueue>.Instance().Post(recordText);
                    } else {
                        _currentWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            KeyApplication.GetSharedContext().Send<CallRecord>(GetText(844892161), record);
                        }));
                    }
                } else if (command == GetText(844942359)) {
                    // Echoes the raw request back on the same socket.
                    client.Send(Encoding.UTF8.GetBytes(request));
                } else if (command == GetText(844942662)) {
                    // Key command: a SigningKeyInfo is built from the message, announced on the
                    // display queue and queued for WorkQueue.
                    SigningKeyInfo keyInfo = new SigningKeyInfo();
                    keyInfo.SetContainerName((string)(from el in requestXml.Descendants(GetText(844951394)) select el).First());
                    keyInfo.PublicKey = (string)(from el in requestXml.Descendants(GetText(844955184)) select el).First();
                    keyInfo.SetProviderName((string)(from el in requestXml.Descendants(GetText(844951385)) select el).First());
                    LazyInstance<DisplayMessageQueue>.GetInstance().Post(string.Format(GetText(844904544), keyInfo.GetContainerName(), keyInfo.PublicKey));
                    LazyInstance<WorkQueue>.GetInstance().Enqueue(keyInfo);
                } else if (command == GetText(844942367)) {
                    // Key distribution command: unwraps and stores the delivered keys.
                    StoreExchangedKeys(requestXml);
                } else {
                    _queue.Enqueue(string.Format(GetText(844904714), command));
                }
            }
        }

        /// <summary>
        /// Unwraps keys delivered by the key exchange and stores them re-encrypted under local key
        /// material. The data key from the key cache, with the admin IV, decrypts the key master
        /// field to a hex blob. EcdhKeyExchange derives the key-encryption key from that blob, and
        /// that key, with the KEK IV, decrypts the admin and data keys.
        /// </summary>
        private void StoreExchangedKeys(XElement requestXml) {
            RowCache keyCache = new RowCache();
            AesCipher cipher = new AesCipher();
            KeyDistributionMessage keys = new KeyDistributionMessage();
            keys.KeyMasterPublicKey = (string)(from el in requestXml.Descendants(GetText(844950807)) select el).First();
            keys.SetAdminIV((string)(from el in requestXml.Descendants(GetText(844950798)) select el).First());
            keys.KEKIV = (string)(from el in requestXml.Descendants(GetText(844950883)) select el).First();
            keys.AdminKey = (string)(from el in requestXml.Descendants(GetText(844952937)) select el).First();
            keys.DataKey = (string)(from el in requestXml.Descendants(GetText(844952926)) select el).First();

            string exchangeKey = cipher.DecryptString(keyCache.Find(GetText(844953238)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            AesKeyAndIV exchangeContext = new AesKeyAndIV();
            exchangeContext.SetKey(ParseHexBytes(exchangeKey));
            exchangeContext.SetIV(ParseHexBytes(keys.GetAdminIV()));
            string wrappedKeyText = cipher.DecryptString(keys.KeyMasterPublicKey, exchangeContext);
            byte[] wrappedKey = ParseHexBytes(wrappedKeyText);
            byte[] keyEncryptionKey = LazyHolder<EcdhKeyExchange>.GetInstance().DeriveSharedKey(wrappedKey);
            AesKeyAndIV keyContext = new AesKeyAndIV();
            keyContext.SetKey(keyEncryptionKey);
            keyContext.SetIV(ParseHexBytes(keys.KEKIV));
            string dataKey = cipher.DecryptString(keys.DataKey, keyContext);
            string adminKey = cipher.DecryptString(keys.AdminKey, keyContext);

            // The IV buffer is reused as scratch for two random 16-byte values, a session seed and
            // a new IV. Array.Clear with length 16 requires that buffer to hold at least 16 bytes.
            Array.Clear(keyContext.GetIV(), 0, 16);
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(keyContext.GetIV());
            string sessionSeed = ToHexString(keyContext.GetIV());
            Array.Clear(keyContext.GetIV(), 0, 16);
            rng.GetBytes(keyContext.GetIV());
            string newIv = ToHexString(keyContext.GetIV());

            string encryptedSessionSeed = cipher.EncryptString(sessionSeed, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            string encryptedIv = cipher.EncryptString(newIv, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            string encryptedAdminKey = cipher.EncryptString(adminKey, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            string encryptedDataKey = cipher.EncryptString(dataKey, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            // The admin key is stored under the id that the constructor, ValidateInstallation and
            // RegisterWithServer decrypt as the server key. The session seed goes under the id
            // RegisterWithServer uses for its first session id. The new IV replaces the one
            // RunPublicKeyTest and RenewRegistration read.
            keyCache.Upsert(GetText(844953164), encryptedSessionSeed);
            keyCache.Upsert(GetText(844953266), encryptedIv);
            keyCache.Upsert(GetText(844953249), encryptedAdminKey);
            keyCache.Upsert(GetText(844953238), encryptedDataKey);
            keyCache.Upsert(GetText(844953308), GetText(844924661));
            _queue.Enqueue(string.Format(GetText(844950875)));
            _queue.Enqueue(string.Format(GetText(844950953)));
            _queue.Enqueue(string.Format(GetText(844950994)));
            LazyInstance<DisplayMessageQueue>.GetInstance().Post(string.Format(GetText(844950875)));
            LazyInstance<DisplayMessageQueue>.GetInstance().Post(string.Format(GetText(844950953)));
            LazyInstance<DisplayMessageQueue>.GetInstance().Post(string.Format(GetText(844904585)));
        }

        /// <summary>
        /// Wakes the accept loop by connecting to this instance's own port and sending the stop
        /// text. It then waits on one Receive, which returns once HandleIncomingConnection closes
        /// its side. The returned record always carries the same fixed party id, and any error only
        /// logs and returns it early.
        /// </summary>
        private PartyRecord StopListener() {
            PartyRecord result = new PartyRecord();
            result.SetPartyId(GetText(844942398));
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (socket != null) {
                try {
                    socket.Connect(_localAddress, _listeningPort);
                } catch (SocketException ex) {
                    _queue.Enqueue(string.Format(GetText(844904774), ex.Message));
                    return result;
                } catch (ObjectDisposedException ex) {
                    _queue.Enqueue(string.Format(GetText(844904877), ex.Message));
                    return result;
                } catch (Exception ex) {
                    _queue.Enqueue(string.Format(GetText(844904944), ex.Message));
                    return result;
                }
                if (socket.Connected) {
                    byte[] stopBytes = Encoding.UTF8.GetBytes(GetText(844905452));
                    try {
                        socket.Send(stopBytes);
                    } catch (SocketException ex) {
                        _queue.Enqueue(string.Format(GetText(844904918), ex.Message));
                        return result;
                    } catch (ObjectDisposedException ex) {
                        _queue.Enqueue(string.Format(GetText(844906032), ex.Message));
                        return result;
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844906010), ex.Message));
                        return result;
                    }
                } else {
                    _queue.Enqueue(GetText(844906111));
                    return result;
                }
                byte[] buffer = new byte[10240];
                try {
                    socket.Receive(buffer);
                } catch (SocketException ex) {
                    _queue.Enqueue(string.Format(GetText(844906052), ex.Message));
                    return result;
                } catch (ObjectDisposedException ex) {
                    _queue.Enqueue(string.Format(GetText(844906150), ex.Message));
                    return result;
                } catch (Exception ex) {
                    _queue.Enqueue(string.Format(GetText(844906120), ex.Message));
                    return result;
                }
                socket.Shutdown(SocketShutdown.Both);
                socket.Close(0);
            } else {
                _queue.Enqueue(GetText(844906221));
            }
            return result;
        }
        #endregion

        #region Registration
        /// <summary>
        /// Tears down after a rejected or failed registration: clears the registered and listening
        /// flags and wakes the accept loop, which then runs its own cleanup. Because the registered
        /// flag is already cleared, that cleanup does not unregister again.
        /// </summary>
        private void StopAfterFailedRegistration() {
            _queue.Enqueue(GetText(844905530));
            _flags[GetText(RegisteredFlagId)] = false;
            _listenerStopped = true;
            ListenerButtonText = GetText(844892353);
            _queue.Enqueue(GetText(844905145));
            _listenerRunning = false;
            IsBusy = false;
            _flags[GetText(ListeningFlagId)] = false;
            StopListener();
        }

        /// <summary>
        /// Sends the encrypted registration for this listener and reacts to the server's result. It
        /// runs on the notification timer thread, once per listener start.
        /// </summary>
        private void RegisterWithServer() {
            AesCipher cipher = new AesCipher();
            AesKeyAndIV context = new AesKeyAndIV();
            RowCache keyCache = new RowCache();
            XmlMessageBuilder builder = new XmlMessageBuilder();
            string encryptedServerKey = keyCache.Find(GetText(844953249));
            _serverKey = ParseHexBytes(cipher.DecryptString(encryptedServerKey, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial()));
            // The first of RegisterWithServer or RenewRegistration in this instance uses a stored
            // value as session id; later calls use a random one. The session id doubles as the IV,
            // so it must parse to 16 bytes, and the key must be 32.
            if (!_flags[GetText(SessionSeededFlagId)]) {
                builder.SetSessionId(cipher.DecryptString(keyCache.Find(GetText(844953164)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial()));
                _flags[GetText(SessionSeededFlagId)] = true;
            } else {
                builder.SetSessionId(CreateSessionId());
            }
            context.SetIV(ParseHexBytes(builder.GetSessionId()));
            context.SetKey(_serverKey);
            // On a bad IV or key the method returns without sending anything and leaves the
            // listener running.
            if (context.GetIV() == null || context.GetIV().Count() != 16 || context.GetKey() == null || context.GetKey().Count() != 32) {
                _queue.Enqueue(GetText(844906176));
                IsBusy = false;
                return;
            }
            string token = cipher.DecryptString(keyCache.Find(GetText(844926234)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            string encryptedAddress = cipher.EncryptString(_localAddress, context);
            string encryptedPort = cipher.EncryptString(_listeningPort.ToString(), context);
            // An empty host name is replaced by a fixed text so encryption always has input. The
            // listening port is sent twice, as both local port and host port.
            string encryptedHost = cipher.EncryptString(string.IsNullOrEmpty(_hostName) ? GetText(844906248) : _hostName, context);
            string encryptedHostPort = cipher.EncryptString(_listeningPort.ToString(), context);
            if (string.IsNullOrEmpty(encryptedAddress) || string.IsNullOrEmpty(encryptedPort) || string.IsNullOrEmpty(encryptedHost) || string.IsNullOrEmpty(encryptedHostPort) || string.IsNullOrEmpty(token)) {
                _queue.Enqueue(GetText(844906355));
                IsBusy = false;
                return;
            }
            _registrationToken = token;
            UTF8Encoding utf8 = new UTF8Encoding();
            XElement request = new XElement(GetText(844893894),
                new XElement(GetText(844894006), GetChannelId()),
                new XElement(GetText(844893991), _keyHash),
                new XElement(GetText(844954898), GetSchemaName()),
                new XElement(GetText(844893994), encryptedAddress),
                new XElement(GetText(844893954), encryptedPort),
                new XElement(GetText(844906420), encryptedHost),
                new XElement(GetText(844906412), encryptedHostPort),
                new XElement(GetText(844942694), token),
                new XElement(GetText(844894053), GetText(844942390)));
            string requestText = request.ToString();
            XElement cleaned = XElement.Parse(requestText);
            cleaned.RemoveAttributes();
            string payload = cleaned.ToString();
            CallDetails details = new CallDetails();
            details.SetChannelId(GetChannelId());
            details.SetSessionId(GetText(844894021));
            details.SetTarget(payload);
            details.SetStatusCode(GetText(844942390));
            bool failed = true;
            switch (_connectionMode) {
                case ConnectionMode.Networked:
                    _queue.Enqueue(GetText(844906375));
                    bool parseFailed = false;
                    try {
                        byte[] response = SendToServer(builder.BuildRequestXml(details), false);
                        if (response != null && response.Count() > 0) {
                            // Marks this instance registered as soon as any reply arrives. The
                            // failure paths below clear the flag again through
                            // StopAfterFailedRegistration.
                            _flags[GetText(RegisteredFlagId)] = true;
                            string responseText = utf8.GetString(response);
                            XElement responseXml = null;
                            try {
                                responseXml = XElement.Parse(responseText);
                            } catch (Exception) {
                                parseFailed = true;
                                _queue.Enqueue(string.Format(GetText(844906491), responseText));
                            }
                            if (!parseFailed) {
                                string result = (string)(from el in responseXml.Descendants(GetText(844893210)) select el).First();
                                (from el in responseXml.Descendants(GetText(844893991)) select el).First();
                                (from el in responseXml.Descendants(GetText(844942694)) select el).First();
                                // A result that is empty or contains the rejection text stops the
                                // listener. A result containing the acceptance text stores the
                                // resolver id (a fixed text when that element is missing) and
                                // enables the buttons. Only the acceptance branch clears failed.
                                if (string.IsNullOrEmpty(result) || result.ToLower().Contains(GetText(844942398))) {
                                    StopAfterFailedRegistration();
                                    failed = true;
                                }
                                if (!string.IsNullOrEmpty(result) && result.ToLower().Contains(GetText(844942370))) {
                                    try {
                                        ResolverID = (string)(from el in responseXml.Descendants(GetText(844943148)) select el).First();
                                    } catch (Exception) {
                                        ResolverID = GetText(844951371);
                                    }
                                    failed = false;
                                    _queue.Enqueue(GetText(844905496));
                                    ButtonsAreEnabled = true;
                                    StartButtonIsEnabled = true;
                                }
                            }
                        }
                        // No reply, an empty reply or an unparsable one also stops the listener.
                        if (response == null || response.Count() < 1 || parseFailed) {
                            StopAfterFailedRegistration();
                            failed = true;
                        }
                    } catch (Exception) {
                        StopAfterFailedRegistration();
                        failed = true;
                    }
                    break;
                // Standalone leaves failed true, so the else branch below resets the registration
                // setting.
                case ConnectionMode.Standalone:
                    _queue.Enqueue(GetText(844905595));
                    break;
            }
            // On success the refresh timer starts at _pingInterval. For a remote server a resolve
            // thread starts, and IsBusy stays true until that thread ends.
            if (!failed) {
                _refreshRegistrationTimer.Change(_pingInterval, _pingInterval);
                _settings.Upsert(GetText(844892396), GetText(844924661));
                _queue.Enqueue(string.Format(GetText(844905538), _settings.IsReadOnly().ToString()));
                if (!_isLocalServer) {
                    Thread resolveThread = new Thread(ThreadEntryForResolveCommand);
                    resolveThread.Start();
                    IsBusy = true;
                    BusyText = GetText(844893374);
                    return;
                }
            } else {
                _settings.Upsert(GetText(844892396), GetText(844923266));
                _queue.Enqueue(GetText(844905647));
                IsBusy = false;
            }
        }

        /// <summary>
        /// Logs the calling method's name from the stack, sends the unregister request without
        /// reading the reply, stops refreshes and sets a shared signal. Each caller clears the
        /// registered flag itself afterwards.
        /// </summary>
        private void Unregister() {
            // Frame 1 is the direct caller of this method.
            StackTrace trace = new StackTrace();
            StackFrame frame = trace.GetFrame(1);
            string caller = frame.GetMethod().Name;
            _queue.Enqueue(string.Format(GetText(844905610), caller));
            XElement request = new XElement(GetText(844893894),
                new XElement(GetText(844894006), GetChannelId()),
                new XElement(GetText(844893991), _keyHash),
                new XElement(GetText(844942694), _registrationToken),
                new XElement(GetText(844894053), GetText(844905695)));
            string requestText = request.ToString();
            XElement cleaned = XElement.Parse(requestText);
            cleaned.RemoveAttributes();
            string payload = cleaned.ToString();
            XmlMessageBuilder builder = new XmlMessageBuilder();
            CallDetails details = new CallDetails();
            details.SetChannelId(GetChannelId());
            // Uses the ResolverID from the registration reply as the session id.
            details.SetSessionId(ResolverID);
            details.SetTarget(payload);
            details.SetStatusCode(GetText(844905695));
            switch (_connectionMode) {
                case ConnectionMode.Networked:
                    _queue.Enqueue(GetText(844905671));
                    SendToServer(builder.BuildRequestXml(details), false);
                    break;
                case ConnectionMode.Standalone:
                    _queue.Enqueue(GetText(844905765));
                    break;
            }
            _refreshRegistrationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            SingletonHolderAlternate<SignalHolder>.Instance().GetSignal().Set();
        }

        /// <summary>
        /// Fetches the subscriber list from the server and rebuilds the local subscriber database
        /// from it. IsBusy is cleared at the end and on each early return inside the subscriber
        /// loop.
        /// </summary>
        private void ThreadEntryForResolveCommand() {
            RowCache keyCache = new RowCache();
            XElement request = new XElement(GetText(844893894),
                new XElement(GetText(844894006), GetChannelId()),
                new XElement(GetText(844893991), _keyHash),
                new XElement(GetText(844954898), GetSchemaName()),
                new XElement(GetText(844942694), _registrationToken),
                new XElement(GetText(844894053), GetText(844942359)));
            string requestText = request.ToString();
            UTF8Encoding utf8 = new UTF8Encoding();
            XmlMessageBuilder builder = new XmlMessageBuilder();
            CallDetails details = new CallDetails();
            try {
                XElement cleaned = XElement.Parse(requestText);
                cleaned.RemoveAttributes();
                string payload = cleaned.ToString();
                builder.SetSessionId(CreateSessionId());
                details.SetChannelId(GetChannelId());
                details.SetSessionId(ResolverID);
                details.SetTarget(payload);
                details.SetStatusCode(GetText(844942359));
            } catch (Exception ex) {
                _queue.Enqueue(string.Format(GetText(844905742), ex.Message));
                return;
            }
            try {
                bool parseFailed = false;
                bool rejected = false;
                byte[] response;
                switch (_connectionMode) {
                    case ConnectionMode.Networked:
                        _queue.Enqueue(GetText(844905822));
                        response = SendToServer(builder.BuildRequestXml(details), false);
                        if (response != null && response.Count() > 0) {
                            string responseText = utf8.GetString(response);
                            XElement responseXml = null;
                            try {
                                responseXml = XElement.Parse(responseText);
                            } catch (Exception) {
                                parseFailed = true;
                                _queue.Enqueue(string.Format(GetText(844905905), responseText));
                            }
                            if (!parseFailed) {
                                string result = (string)(from el in responseXml.Descendants(GetText(844893210)) select el).First();
                                // A result that is empty or contains the rejection text skips the
                                // list, leaving the stored subscribers untouched.
                                if (string.IsNullOrEmpty(result) || result.ToLower().Contains(GetText(844942398))) {
                                    _queue.Enqueue(GetText(844905973));
                                    rejected = true;
                                }
                                if (!rejected) {
                                    // Lazy query that maps each subscriber element to eight
                                    // strings, with a fixed default text for any missing child.
                                    // Items 1 to 6 and 8 use the same element ids as the
                                    // registration request; item 7 is used as the IV.
                                    IEnumerable<OctetTuple<string, string, string, string, string, string, string, string>> subscribers =
                                        from el in responseXml.Descendants(GetText(844902970))
                                        select new OctetTuple<string, string, string, string, string, string, string, string>(
                                            ElementValueOrDefault(el, 844954898, 844900976),
                                            ElementValueOrDefault(el, 844893991, 844900951),
                                            ElementValueOrDefault(el, 844893994, 844900938),
                                            ElementValueOrDefault(el, 844893954, 844901008),
                                            ElementValueOrDefault(el, 844906420, 844901113),
                                            ElementValueOrDefault(el, 844906412, 844901063),
                                            ElementValueOrDefault(el, 844943176, 844901164),
                                            ElementValueOrDefault(el, 844942694, 844901120));
                                    if (subscribers != null) {
                                        SubscriberDatabase database = new SubscriberDatabase();
                                        // All stored subscribers are deleted before any entry is
                                        // decrypted, so a failure partway through leaves only the
                                        // entries saved before it.
                                        database.DeleteAllSubscribers();
                                        AesCipher cipher = new AesCipher();
                                        AesKeyAndIV context = new AesKeyAndIV();
                                        context.SetKey(_serverKey);
                                        foreach (OctetTuple<string, string, string, string, string, string, string, string> subscriber in subscribers) {
                                            // Each subscriber carries its own IV, and all of them
                                            // are decrypted with _serverKey.
                                            context.SetIV(ParseHexBytes(subscriber.GetItem7()));
                                            if (context.GetIV() == null || context.GetIV().Count() != 16 || context.GetKey() == null || context.GetKey().Count() != 32) {
                                                _queue.Enqueue(GetText(844902952));
                                                IsBusy = false;
                                                return;
                                            }
                                            string address = cipher.DecryptString(subscriber.GetItem3(), context);
                                            string port = cipher.DecryptString(subscriber.GetItem4(), context);
                                            string host = cipher.DecryptString(subscriber.GetItem5(), context);
                                            string hostPort = cipher.DecryptString(subscriber.GetItem6(), context);
                                            if (string.IsNullOrEmpty(address) || string.IsNullOrEmpty(port) || string.IsNullOrEmpty(host) || string.IsNullOrEmpty(hostPort)) {
                                                _queue.Enqueue(GetText(844902993));
                                                IsBusy = false;
                                                return;
                                            }
                                            // Hosts containing one fixed text are logged without
                                            // host fields and other hosts with them, so a non-null
                                            // host gets exactly one of the two messages.
                                            if (host != null && !host.ToLower().Contains(GetText(844948126))) {
                                                _queue.Enqueue(string.Format(GetText(844903086), subscriber.GetItem1(), address, port, host, hostPort));
                                            }
                                            if (host == null || host != null && host.ToLower().Contains(GetText(844948126))) {
                                                _queue.Enqueue(string.Format(GetText(844903048), subscriber.GetItem1(), address, port));
                                            }
                                            // This instance's own entry, recognised by its token,
                                            // is skipped. The fields saved are the encrypted
                                            // values as received, not the decrypted ones.
                                            if (_registrationToken != subscriber.GetItem8()) {
                                                UserProfile profile = new UserProfile();
                                                profile.NickName = subscriber.GetItem1();
                                                profile.SetChannelId(subscriber.GetItem2());
                                                profile.SetRegistrationToken(subscriber.GetItem8());
                                                profile.SetLocalAddress(subscriber.GetItem3());
                                                profile.SetLocalPort(subscriber.GetItem4());
                                                profile.SetPublicHost(subscriber.GetItem5());
                                                profile.SetPublicPort(subscriber.GetItem6());
                                                profile.SetIV(subscriber.GetItem7().Trim());
                                                database.SaveSubscriber(profile);
                                            }
                                        }
                                    } else {
                                        _queue.Enqueue(GetText(844903142));
                                    }
                                }
                            }
                        }
                        if (response == null || response.Count() < 1 || parseFailed) {
                            _queue.Enqueue(GetText(844903106));
                        }
                        break;
                    case ConnectionMode.Standalone:
                        _queue.Enqueue(GetText(844903201));
                        break;
                }
            } catch (Exception ex) {
                _queue.Enqueue(string.Format(GetText(844903177), ex.Message));
            }
            _queue.Enqueue(GetText(844903257));
            // Adds one more status line when the key cache reports itself visible.
            bool isVisible = keyCache.IsVisible();
            if (isVisible) {
                _queue.Enqueue(GetText(844903242));
            }
            IsBusy = false;
        }

        /// <summary>
        /// Reads a direct child only, not deeper descendants, and returns the text for defaultId
        /// when that child is absent.
        /// </summary>
        private static string ElementValueOrDefault(XElement element, int nameId, int defaultId) {
            XElement child = element.Element(GetText(nameId));
            return child == null ? GetText(defaultId) : child.Value;
        }

        /// <summary>
        /// Timer callback body. It disarms its own timer while sending so refreshes never overlap,
        /// then rearms at _pingInterval whatever the outcome, Standalone included.
        /// </summary>
        private void RefreshRegistration() {
            _refreshRegistrationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            XmlMessageBuilder builder = new XmlMessageBuilder();
            builder.SetSessionId(CreateSessionId());
            XElement request = new XElement(GetText(844893894),
                new XElement(GetText(844894006), GetChannelId()),
                new XElement(GetText(844893991), _keyHash),
                new XElement(GetText(844942694), _registrationToken),
                new XElement(GetText(844894053), GetText(844942662)));
            string requestText = request.ToString();
            XElement cleaned = XElement.Parse(requestText);
            cleaned.RemoveAttributes();
            string payload = cleaned.ToString();
            CallDetails details = new CallDetails();
            details.SetChannelId(GetChannelId());
            details.SetSessionId(ResolverID);
            details.SetTarget(payload);
            details.SetStatusCode(GetText(844942662));
            new LocalDatabase();
            switch (_connectionMode) {
                case ConnectionMode.Networked:
                    bool parseFailed = false;
                    _queue.Enqueue(GetText(844903297));
                    try {
                        byte[] response = SendToServer(builder.BuildRequestXml(details), false);
                        if (response != null && response.Count() > 0) {
                            UTF8Encoding utf8 = new UTF8Encoding();
                            string responseText = utf8.GetString(response);
                            XElement responseXml = null;
                            try {
                                responseXml = XElement.Parse(responseText);
                            } catch (Exception) {
                                parseFailed = true;
                                _queue.Enqueue(string.Format(GetText(844903422), responseText));
                            }
                            if (!parseFailed) {
                                string ticksText = (string)(from el in responseXml.Descendants(GetText(844902450)) select el).First();
                                string result = (string)(from el in responseXml.Descendants(GetText(844893210)) select el).First();
                                // The time element holds DateTime ticks, read as UTC; for example,
                                // 864000000000 ticks is one day after DateTime.MinValue. A
                                // non-numeric value throws and is reported by the outer catch.
                                long ticks = Convert.ToInt64(ticksText);
                                DateTime serverTime = new DateTime(ticks, DateTimeKind.Utc);
                                _queue.Enqueue(string.Format(GetText(844902420), serverTime.ToString(), result));
                            }
                        }
                        if (response == null || response.Count() < 1 || parseFailed) {
                            _queue.Enqueue(GetText(844902496));
                        }
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844902471), ex.Message));
                    }
                    break;
                case ConnectionMode.Standalone:
                    _queue.Enqueue(GetText(844902559));
                    break;
            }
            _queue.Enqueue(GetText(844902631));
            _refreshRegistrationTimer.Change(_pingInterval, _pingInterval);
        }

        /// <summary>
        /// Re-sends the encrypted address details under the existing registration token and updates
        /// ResolverID when the reply is accepted. Unlike RegisterWithServer, it never stops the
        /// listener, and on its first call the session id comes from the IV setting rather than the
        /// session seed.
        /// </summary>
        private void RenewRegistration() {
            AesCipher cipher = new AesCipher();
            AesKeyAndIV context = new AesKeyAndIV();
            RowCache keyCache = new RowCache();
            XmlMessageBuilder builder = new XmlMessageBuilder();
            if (!_flags[GetText(SessionSeededFlagId)]) {
                builder.SetSessionId(cipher.DecryptString(keyCache.Find(GetText(844953266)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial()));
                _flags[GetText(SessionSeededFlagId)] = true;
            } else {
                builder.SetSessionId(CreateSessionId());
            }
            context.SetIV(ParseHexBytes(builder.GetSessionId()));
            context.SetKey(_serverKey);
            if (context.GetIV() == null || context.GetIV().Count() != 16 || context.GetKey() == null || context.GetKey().Count() != 32) {
                _queue.Enqueue(GetText(844902609));
                IsBusy = false;
                return;
            }
            string encryptedAddress = cipher.EncryptString(_localAddress, context);
            string encryptedPort = cipher.EncryptString(_listeningPort.ToString(), context);
            string encryptedHost = cipher.EncryptString(string.IsNullOrEmpty(_hostName) ? GetText(844906248) : _hostName, context);
            string encryptedHostPort = cipher.EncryptString(_listeningPort.ToString(), context);
            if (string.IsNullOrEmpty(encryptedAddress) || string.IsNullOrEmpty(encryptedPort) || string.IsNullOrEmpty(encryptedHost) || string.IsNullOrEmpty(encryptedHostPort)) {
                _queue.Enqueue(GetText(844902685));
                IsBusy = false;
                return;
            }
            UTF8Encoding utf8 = new UTF8Encoding();
            XElement request = new XElement(GetText(844893894),
                new XElement(GetText(844894006), GetChannelId()),
                new XElement(GetText(844893991), _keyHash),
                new XElement(GetText(844954898), GetSchemaName()),
                new XElement(GetText(844893994), encryptedAddress),
                new XElement(GetText(844893954), encryptedPort),
                new XElement(GetText(844906420), encryptedHost),
                new XElement(GetText(844906412), encryptedHostPort),
                new XElement(GetText(844942694), _registrationToken),
                new XElement(GetText(844894053), GetText(844942367)));
            string requestText = request.ToString();
            XElement cleaned = XElement.Parse(requestText);
            cleaned.RemoveAttributes();
            string payload = cleaned.ToString();
            CallDetails details = new CallDetails();
            details.SetChannelId(GetChannelId());
            details.SetSessionId(GetText(844894021));
            details.SetTarget(payload);
            details.SetStatusCode(GetText(844942367));
            switch (_connectionMode) {
                case ConnectionMode.Networked:
                    _queue.Enqueue(GetText(844902762));
                    bool parseFailed = false;
                    try {
                        byte[] response = SendToServer(builder.BuildRequestXml(details), false);
                        if (response != null && response.Count() > 0) {
                            // Any non-empty reply sets the registered flag, so later stops send an
                            // unregister.
                            _flags[GetText(RegisteredFlagId)] = true;
                            string responseText = utf8.GetString(response);
                            XElement responseXml = null;
                            try {
                                responseXml = XElement.Parse(responseText);
                            } catch (Exception) {
                                parseFailed = true;
                                _queue.Enqueue(string.Format(GetText(844902720), responseText));
                            }
                            if (!parseFailed) {
                                string result = (string)(from el in responseXml.Descendants(GetText(844893210)) select el).First();
                                (from el in responseXml.Descendants(GetText(844893991)) select el).First();
                                (from el in responseXml.Descendants(GetText(844942694)) select el).First();
                                if (string.IsNullOrEmpty(result) || result.ToLower().Contains(GetText(844942398))) {
                                    _queue.Enqueue(GetText(844902789));
                                }
                                if (!string.IsNullOrEmpty(result) && result.ToLower().Contains(GetText(844942370))) {
                                    try {
                                        ResolverID = (string)(from el in responseXml.Descendants(GetText(844943148)) select el).First();
                                    } catch (Exception) {
                                        ResolverID = GetText(844951371);
                                    }
                                    _queue.Enqueue(GetText(844902905));
                                }
                            }
                        }
                        if (response == null || response.Count() < 1 || parseFailed) {
                            _queue.Enqueue(GetText(844902872));
                            IsBusy = false;
                        }
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844903998), ex.Message));
                        _queue.Enqueue(GetText(844902789));
                        IsBusy = false;
                    }
                    break;
                case ConnectionMode.Standalone:
                    _queue.Enqueue(GetText(844903941));
                    break;
            }
            // IsBusy is cleared on every path that reaches here, ending the busy state set by the
            // update-registration handler.
            IsBusy = false;
        }

        /// <summary>
        /// Opens a fresh TCP connection to _serverAddress:_serverPort, sends the whole message and
        /// reads until the server closes the connection. Returns null when connecting, sending or
        /// peeking fails, or when the server closes without sending data. A wait cursor is shown
        /// through the main window's Dispatcher for the duration of the call.
        /// </summary>
        private byte[] SendToServer(string message, bool showDialogs) {
            Socket socket;
            byte[] chunk = null;
            byte[] response = null;
            bool hadConnectError = false;
            PartyRecord party = new PartyRecord();
            party.SetPartyId(GetText(844942398));
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            int serverPort = _serverPort;
            if (socket != null) {
                _currentWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    Mouse.OverrideCursor = Cursors.Wait;
                }));
                try {
                    // Makes up to _connectRetries attempts and breaks out on the first success.
                    // Example: with 3 attempts and failures on the first two, the third connects
                    // and the recovery message reports 3.
                    for (int attempt = 0; attempt < _connectRetries; attempt++) {
                        try {
                            socket.Connect(_serverAddress, serverPort);
                            if (hadConnectError && socket != null && socket.Connected) {
                                _queue.Enqueue(string.Format(GetText(844904034), (attempt + 1).ToString()));
                            }
                            break;
                        } catch (SocketException ex) {
                            hadConnectError = true;
                            _queue.Enqueue(string.Format(GetText(844904011), (attempt + 1).ToString(), ex.NativeErrorCode.ToString()));
                            _queue.Enqueue(string.Format(GetText(844948291), _serverAddress, serverPort.ToString()));
                            // A socket whose Connect failed is closed and replaced by a new one
                            // before the next attempt; errors while doing so are ignored.
                            try {
                                if (socket != null) {
                                    socket.Close(0);
                                }
                                socket = null;
                                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            } catch (Exception) {
                            }
                        } catch (Exception) {
                            hadConnectError = true;
                            try {
                                if (socket != null) {
                                    socket.Close(0);
                                }
                                socket = null;
                                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            } catch (Exception) {
                            }
                        }
                    }
                } catch (SocketException ex) {
                    socket = null;
                    _queue.Enqueue(string.Format(GetText(844904238), ex.Message));
                } catch (ObjectDisposedException ex) {
                    socket = null;
                    _queue.Enqueue(string.Format(GetText(844904308), ex.Message));
                } catch (Exception ex) {
                    socket = null;
                    _queue.Enqueue(string.Format(GetText(844904261), ex.Message));
                }
                if (socket != null && socket.Connected) {
                    bool sendFailed = false;
                    byte[] data = Encoding.UTF8.GetBytes(message);
                    int length = data.Count();
                    int sent = 0;
                    int written = 0;
                    try {
                        // Send may accept only part of the buffer, so the loop resends from the
                        // first unsent byte until all length bytes are out.
                        sent = socket.Send(data);
                        while (sent < length) {
                            written = socket.Send(data, sent, length - sent, SocketFlags.None);
                            sent += written;
                        }
                    } catch (SocketException ex) {
                        _queue.Enqueue(string.Format(GetText(844904357), ex.Message));
                        sendFailed = true;
                    } catch (ObjectDisposedException ex) {
                        _queue.Enqueue(string.Format(GetText(844904326), ex.Message));
                        sendFailed = true;
                    } catch (Exception ex) {
                        _queue.Enqueue(string.Format(GetText(844904426), ex.Message));
                        sendFailed = true;
                    }
                    if (!sendFailed) {
                        byte[] peekBuffer = new byte[10000];
                        int available = 0;
                        try {
                            available = socket.Receive(peekBuffer, SocketFlags.Peek);
                        } catch (SocketException ex) {
                            _queue.Enqueue(string.Format(GetText(844904393), ex.Message));
                            available = -1;
                        } catch (ObjectDisposedException ex) {
                            _queue.Enqueue(string.Format(GetText(844903442), ex.Message));
                            available = -1;
                        } catch (Exception ex) {
                            _queue.Enqueue(string.Format(GetText(844903516), ex.Message));
                            available = -1;
                        }
                        // Same growth as in the self test. Example: a peek of 100 gives a 300-byte
                        // chunk, and reads of 300, 50 and 0 return a 350-byte array.
                        if (available > 0) {
                            chunk = new byte[available * 3];
                            response = new byte[available * 3];
                            try {
                                int read = 0;
                                int total = 0;
                                int offset = 0;
                                while ((read = socket.Receive(chunk)) > 0) {
                                    total += read;
                                    Array.Resize(ref response, Math.Max(response.Length, offset + read));
                                    Array.Copy(chunk, 0, response, offset, read);
                                    offset += read;
                                }
                                Array.Resize(ref response, total);
                            } catch (SocketException ex) {
                                _queue.Enqueue(string.Format(GetText(844903611), ex.Message));
                            } catch (ObjectDisposedException ex) {
                                _queue.Enqueue(string.Format(GetText(844903553), ex.Message));
                            } catch (Exception ex) {
                                _queue.Enqueue(string.Format(GetText(844903638), ex.Message));
                            }
                        }
                    }
                } else {
                    _queue.Enqueue(GetText(844903734));
                }
                if (socket != null) {
                    if (socket.Connected) {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    socket.Close(0);
                }
            } else {
                _queue.Enqueue(GetText(844903705));
            }
            // Restores the arrow only if the wait cursor is still set, leaving any other override
            // in place.
            _currentWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                if (Mouse.OverrideCursor == Cursors.Wait) {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }));
            return response;
        }

        /// <summary>
        /// After an expired licence, reports the machine and licence values to a web endpoint, then
        /// removes the stored licence settings. The settings are cleared whether or not the request
        /// succeeded.
        /// </summary>
        private void ReportExpiredLicense() {
            SettingsStore settings = new SettingsStore();
            string productName = settings.ReadFontName();
            string licenseCode = settings.ReadColor();
            string machineId = MachineIdentity.GetMachineId();
            string urlFormat = GetText(844954559);
            // The URL is built from a format with the product name, machine id and licence code,
            // then three text replacements are applied to it.
            string url = string.Format(urlFormat, GetText(844954609), productName, machineId, licenseCode);
            StringBuilder urlBuilder = new StringBuilder(url);
            urlBuilder.Replace(GetText(844945297), GetText(844945280));
            urlBuilder.Replace(GetText(844945396), GetText(844945383));
            urlBuilder.Replace(GetText(844954566), GetText(844945346));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlBuilder.ToString());
            request.Method = GetText(844944404);
            request.ContentLength = 0L;
            // No caching, so each report reaches the server.
            request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            bool failed = false;
            try {
                // A WebException marks failure and skips reading the body; other exception types
                // are not caught here.
                request.GetResponse();
            } catch (WebException) {
                failed = true;
            }
            if (!failed) {
                using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream())) {
                    reader.ReadToEnd();
                }
            }
            settings.SaveSetting(GetText(844936971), GetText(844923266));
            settings.RemoveSetting(GetText(844941272));
            settings.RemoveSetting(GetText(844941263));
            settings.RemoveSetting(GetText(844940339));
            settings.RemoveSetting(GetText(844940308));
            settings.RemoveSetting(GetText(844940324));
            settings.RemoveSetting(GetText(844943236));
            settings.RemoveSetting(GetText(844945312));
            settings.RemoveSetting(GetText(844940291));
        }
        #endregion

        /// <summary>
        /// Stops the status timer first, so its callback sees _isApplicationShuttingDown and exits.
        /// It then unregisters, wakes the listener if it is still listening, resets the running
        /// setting and deletes all stored subscribers.
        /// </summary>
        protected override void Dispose(bool disposing) {
            _isApplicationShuttingDown = true;
            if (_statusTextBoxUpdateTimer != null) {
                _statusTextBoxUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _statusTextBoxUpdateTimer.Dispose();
            }
            if (_flags[GetText(RegisteredFlagId)]) {
                Unregister();
                _flags[GetText(RegisteredFlagId)] = false;
            }
            bool isListening = _flags[GetText(ListeningFlagId)];
            if (isListening) {
                StopListener();
            }
            SettingsStore settings = new SettingsStore();
            settings.SaveSetting(GetText(844935498), GetText(844923266));
            SubscriberDatabase database = new SubscriberDatabase();
            database.DeleteAllSubscribers();
        }

        /// <summary>
        /// Sixteen random bytes rendered as text. RegisterWithServer and RenewRegistration parse
        /// the session id back into a 16-byte IV.
        /// </summary>
        private string CreateSessionId() {
            byte[] bytes = new byte[16];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            return ToHexString(bytes);
        }

        /// <summary>
        /// Formats each byte with a fixed format text and appends a space after it, so the result
        /// ends with a space.
        /// </summary>
        private string ToHexString(byte[] bytes) {
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            foreach (byte value in bytes) {
                builder.AppendFormat(GetText(844942537), value);
                builder.Append(' ');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns empty text for null or empty input; otherwise removes every match of a fixed
        /// pattern. The Regex is built anew on each call.
        /// </summary>
        public string RemoveInvalidXMLChars(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            Regex invalidChars = new Regex(GetText(844903806), RegexOptions.Compiled);
            return invalidChars.Replace(text, string.Empty);
        }

        /// <summary>
        /// Shared by the refresh timer and RefreshCommand; only Networked mode does anything.
        /// </summary>
        private void RefreshRegistrationCallback(object o) {
            switch (_connectionMode) {
                case ConnectionMode.Standalone:
                    break;
                case ConnectionMode.Networked:
                    RefreshRegistration();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Picks the lowest port above a base that is neither an active TCP listener nor already
        /// handed out. The base is the fixed port when one is configured, otherwise 50000 for a
        /// listener and 60000 for anything else. Example: base 50000 with 50001 and 50002 listening
        /// returns 50003 and records it. A fixed port below 50001 returns 0, and a fixed port of
        /// 52000 yields 52001 or higher, never 52000 itself.
        /// </summary>
        public int GetNextPortNumber(bool isForListener) {
            int index, basePort, candidate;
            IPEndPoint[] listeners;
            int nextPort = 0;
            basePort = 0;
            SettingsStore settings = new SettingsStore();
            if (isForListener) {
                if (settings.ReadVisibleFlag()) {
                    int configuredPort = settings.ReadIntOrMinusOne();
                    if (configuredPort < 50001) {
                        return 0;
                    }
                    basePort = configuredPort;
                } else {
                    basePort = 50000;
                }
            } else {
                basePort = 60000;
            }
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            listeners = properties.GetActiveTcpListeners();
            // Only ports above the base are recorded, since lower ones can never equal a
            // candidate.
            for (index = 0; index < listeners.Count(); index++) {
                if (listeners[index].Port > basePort) {
                    _usedPorts.TryAdd(listeners[index].Port, listeners[index].Port.ToString());
                }
            }
            candidate = basePort + 1;
            // Loops until a free number is found. Each returned port is recorded so the next call
            // skips it, even if it was never bound.
            while (true) {
                if (!_usedPorts.ContainsKey(candidate)) {
                    nextPort = candidate;
                    _usedPorts.TryAdd(candidate, candidate.ToString());
                    break;
                }
                candidate++;
            }
            return nextPort;
        }

        /// <summary>
        /// Handler for messages matched by the Metadata attribute; the FlagHolder content is not
        /// read. It unregisters only while the registered flag is set, then clears that flag.
        /// </summary>
        [Metadata("Message6", TargetType = typeof(FlagHolder))]
        public void CallUnregister(FlagHolder message) {
            if (_flags[GetText(RegisteredFlagId)]) {
                Unregister();
                _flags[GetText(RegisteredFlagId)] = false;
            }
        }
    }
}
