/*
 * Runs the administrative side of a TCP resolver service. Init checks stored license settings and
 * key material, reserves a port and then starts a BackgroundWorker, whose accept loop hands each
 * incoming connection to a new thread. Each connection thread reads one XML message and acts on
 * its command element through LicenseCacheService calls: register, list, validate, renew,
 * unregister, or a probe answered from settings. It then writes an XML reply, and may start
 * further threads that push a CallRecord to each subscriber in SubscriberDatabase. Every thread
 * reports progress by enqueueing text that a 100 ms timer moves into StatusText. A flag in _flags
 * keeps the accept loop alive, and the stop path clears it and connects once so the blocking
 * Accept returns.
 */
namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Cache;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml.Linq;

    using DALTEDOR.Desktop.PrivateMessenger.Licensing;

    /// <summary>
    /// View model behind the resolver window, built on ViewModelBase, which supplies
    /// OnPropertyChanged, this.GetService and the Dispose override used below. Its state is shared
    /// between the UI thread, the timer thread, the worker thread and one thread per accepted
    /// client, so the shared collections are concurrent types and cache calls are serialised by a
    /// mutex.
    /// </summary>
    public class ResolverAdmin : ViewModelBase
    {
        private readonly PropertyChangeWatcher<ResolverAdmin> _propertyWatcher;

        #region Private fields
        /// <summary>
        /// Status lines waiting to be shown. Any thread may enqueue; only the timer callback
        /// created in Init dequeues, so UI text is written from one place at a 100 ms rhythm.
        /// </summary>
        private ConcurrentQueue<string> _responseText;
        /// <summary>
        /// Nothing in this class removes entries, so a port handed out once by GetNextPortNumber is
        /// skipped on every later call for the life of this object.
        /// </summary>
        private ConcurrentDictionary<int, string> _usedEphermalPorts;
        /// <summary>
        /// Keyed by three lookup strings, all set false in the constructor so later indexer reads
        /// cannot throw KeyNotFoundException. Key 844913939 keeps the accept loop running; key
        /// 844913931 is true while the listener is up and stops OnLoadedHandler from running Init
        /// again.
        /// </summary>
        private ConcurrentDictionary<string, bool> _flags;
        /// <summary>
        /// Runs backgroundWorker_DoWork, which does not return until the accept loop ends, so
        /// IsBusy on this worker stays true for as long as the resolver is listening.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Created in Init and drained every 100 ms; Dispose stops it and sets it to null, which
        /// the callback checks before touching it.
        /// </summary>
        private Timer _statusTextUpdateTimer;

        private string _currentStatusText;
        private string _localIP;
        private string _resolverButtonText;
        private string _currentIPAddressPort;
        private string _selectedConnectionName;
        private string _keyHash;

        /// <summary>
        /// When true, the StatusText setter replaces the text instead of appending to it; the start
        /// path sets it only around a single clearing assignment.
        /// </summary>
        private bool _isClearStatusText;
        /// <summary>
        /// Chooses between a dual-mode IPv6 listener on any address and an IPv4 listener bound to
        /// _localIP.
        /// </summary>
        private bool _isIPV6Address;
        /// <summary>
        /// Starts true; the start/stop handler reads it to decide which way to toggle, and a failed
        /// bind sets it back to true.
        /// </summary>
        private bool _isResolverStopped;
        /// <summary>
        /// True from the start of StartBackgroundListener until it exits; Init reads it so it does
        /// not call RunWorkerAsync on a worker that is already running.
        /// </summary>
        private bool _isListening;
        private bool _buttonsEnabled;
        /// <summary>
        /// Gates the fan-out of notifications to stored subscribers after a register or unregister
        /// request.
        /// </summary>
        private bool _clientsCanChat;
        private bool _startButtonIsEnabled;
        /// <summary>
        /// Set by Dispose so that a timer callback already queued returns without reading the
        /// queue.
        /// </summary>
        private bool _isStopped;

        /// <summary>
        /// Filled from settings by SetServerIPAndPort; the listener binds to it and SelfTest and
        /// SendResolverCommand connect to it.
        /// </summary>
        private int _resolverPort;
        /// <summary>
        /// Zero until Init reads the configured value, which happens only when ReadVisibleFlag is
        /// true; in this class it is used only in a status message.
        /// </summary>
        private int _configuredResolverPort;

        /// <summary>
        /// Backing fields for the command properties; each getter returns the field when it is set
        /// and otherwise builds a new RelayCommand around the matching Execute method.
        /// </summary>
        private RelayCommand _flushResolverCommand;
        private RelayCommand _resolverCommand;
        private RelayCommand _listClientsCommand;
        private RelayCommand _cleanUpCommand;
        private RelayCommand _selfTestCommand;
        private RelayCommand _onLoadedCommand;

        private Window _mainWindow;

        public static string _dynamicMessageName;

        /// <summary>
        /// Serialises the LicenseCacheService calls made by client threads. A Mutex is owned by the
        /// thread that acquired it, so each branch calls WaitOne and ReleaseMutex on the same
        /// client thread.
        /// </summary>
        private Mutex _eventswriteLock;
        /// <summary>
        /// AES key used by NotifySubscriber together with each subscriber's IV; Init refuses to
        /// start unless it is exactly 32 bytes, and NotifySubscriber checks the length again.
        /// </summary>
        private byte[] _cipherKey;
        private bool _isBusy;
        private string _busyTextString;
        /// <summary>
        /// GUID text created once in the constructor; sent as the channel id of every reply and as
        /// a field of the self-test request.
        /// </summary>
        private string _aPartyID;
        #endregion

        #region Constructors

        /// <summary>
        /// Wires the handlers behind the commands and leaves the resolver stopped: the run flag is
        /// false, the button shows the start text and nothing listens until Init runs. Because it
        /// reads Application.Current.MainWindow, which belongs to the dispatcher thread, the
        /// constructor has to run on the UI thread.
        /// </summary>
        public ResolverAdmin()
        {
            this.DisplayName = EncryptedStrings.GetString(844913970);
            ResolverButtonText = EncryptedStrings.GetString(844892353);
            _usedEphermalPorts = new ConcurrentDictionary<int, string>();   // a dictionary holds port numbers used to help generate a new one unique ephermal port number
            _flags = new ConcurrentDictionary<string, bool>();  // a dictionary used to see if working threads are in a stopped state or still working 

            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += backgroundWorker_DoWork;
            // CancelAsync in the stop path throws InvalidOperationException unless cancellation
            // support is switched on here.
            _backgroundWorker.WorkerSupportsCancellation = true;

            _propertyWatcher = new PropertyChangeWatcher<ResolverAdmin>(this);
            _responseText = new ConcurrentQueue<string>();
            // set up event handlers for administrative functions
            _listClientsHandler += OnListClientsResolver;
            // The self-test runs on its own thread because its connect and receive calls block,
            // and the UI thread must stay free to show the status lines it produces.
            _testResolverHandler += (s, e) =>
            {
                Thread selfTestThread = new Thread(new ThreadStart(SelfTest));
                selfTestThread.Start();
            };
            // Toggle behind the resolver button. From the stopped state it clears the status text
            // and calls Init, which starts listening. From the running state it clears the run
            // flag and sends the stop string to the resolver's own endpoint, so the blocked Accept
            // returns and the loop sees the cleared flag.
            _resolverHandler += (s, e) =>
            {
                // see if stopped
                if (_isResolverStopped)
                {
                    _isResolverStopped = false;
                    ResolverButtonText = EncryptedStrings.GetString(844892469);
                    // StatusTextClear makes the next StatusText assignment replace rather than
                    // append, so the empty string wipes the log; switching it back off restores
                    // appending for the queued lines.
                    StatusTextClear = true;
                    StatusText = string.Empty;
                    StatusTextClear = false;

                    // Init also sets this flag, but setting it here first keeps it true even when
                    // Init returns early before reaching its own start block.
                    _flags[EncryptedStrings.GetString(844913939)] = true;
                    _responseText.Enqueue(EncryptedStrings.GetString(844912439));
                    Init();
                    // Init may already have called RunWorkerAsync; calling it again on a busy
                    // worker throws InvalidOperationException, hence the IsBusy guard.
                    if (!_backgroundWorker.IsBusy)
                    {
                        _backgroundWorker.RunWorkerAsync();
                    }
                    return;
                }
                _isResolverStopped = true;
                // The flag must be false before the stop string arrives; otherwise the loop would
                // go back to Accept after serving that connection and never exit.
                _flags[EncryptedStrings.GetString(844913939)] = false;

                // The listener honours this string only when the remote and local addresses of the
                // connection match, which holds because the call connects to _localIP, the
                // listener's own address. The call blocks until the listener thread closes the
                // connection.
                SendResolverCommand(EncryptedStrings.GetString(844905452), true);

                // CancelAsync only raises CancellationPending; the worker actually ends when the
                // accept loop sees the cleared flag.
                _backgroundWorker.CancelAsync();

                ResolverButtonText = EncryptedStrings.GetString(844892353);
                IsBusy = false;
            };

            _flushResolverHandler += OnFlushResolverCacheEvent;
            _cleanUpHandler += DoCleanupResolverCache;
            _onLoadedHandler += OnLoadedHandler;

            // Created without an initial owner, so the first WaitOne from any client thread
            // acquires it.
            _eventswriteLock = new Mutex();

            _dynamicMessageName = EncryptedStrings.GetString(844913965);

            _mainWindow = Application.Current.MainWindow;

            global::App.Controls.KeyApplication.GetSharedContext().Register(this);

            _isClearStatusText = false;
            _isIPV6Address = false;
            _isResolverStopped = true;
            _isListening = false;
            _isStopped = false;
            APartyID = System.Guid.NewGuid().ToString(EncryptedStrings.GetString(844942439));

            // All three flag keys are seeded here because the ConcurrentDictionary indexer throws
            // KeyNotFoundException when it reads a missing key.
            _flags[EncryptedStrings.GetString(844913939)] = false;
            _flags[EncryptedStrings.GetString(844913931)] = false;
            _flags[EncryptedStrings.GetString(844914018)] = false;

            _configuredResolverPort = 0;
        }

        #endregion

        #region Events
        /// <summary>
        /// Raised with EventArgs.Empty by the private Execute methods; the constructor subscribes
        /// the handlers that do the work, so extra subscribers added elsewhere run on the same
        /// command.
        /// </summary>
        public event EventHandler _flushResolverHandler;
        public event EventHandler _resolverHandler;
        public event EventHandler _listClientsHandler;
        public event EventHandler _updateResolverAddressHandler;
        public event EventHandler _cleanUpHandler;
        public event EventHandler _testResolverHandler;
        public event EventHandler _onLoadedHandler;
        #endregion

        #region Initialization
        // Initialization
        public void Init()
        {
            // Init runs in this order: start the status timer, validate the license settings,
            // check and decrypt the key material, reserve a port, read display settings, then
            // start the worker. Each failed check enqueues a message, clears IsBusy and returns,
            // so the listener is started only when all checks pass and the attach flag from
            // ReadLockFlagDefaultOn is on. The timer callback runs on a thread-pool thread.
            _statusTextUpdateTimer = new Timer((object s) =>
            {
                if (_isStopped || _statusTextUpdateTimer == null)
                {
                    return;
                }
                // Pauses the timer while draining so that a slow drain cannot overlap with the
                // next tick and interleave lines.
                _statusTextUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                string statusText = string.Empty;
                while (_responseText.TryDequeue(out statusText))
                {
                    StatusText = statusText;
                }
                // Re-arms the timer at 100 ms after the queue is empty; for example, five lines
                // queued between ticks all appear in one drain.
                _statusTextUpdateTimer.Change(100, 100);
            });
            _statusTextUpdateTimer.Change(100, 100);

            // Placeholder shown until SetServerIPAndPort fills in the real address and connection
            // name.
            CurrentIPAddressPort = EncryptedStrings.GetString(844914010);
            SelectedConnectionName = EncryptedStrings.GetString(844914010);

            SettingsStore configIO = new SettingsStore();

            // ReadLockFlag gates the whole license block; when it is false, settingsAreValid stays
            // false and control drops to the generic invalid-settings message below.
            bool settingsAreValid = configIO.ReadLockFlag();

            if (settingsAreValid)
            {
                // These three values are trimmed first, so a value made only of whitespace counts
                // as missing, just like an empty one.
                string accountRegistrationEmail = configIO.ReadFontName().Trim();

                if (string.IsNullOrEmpty(accountRegistrationEmail))
                {
                    settingsAreValid = false;
                }

                string googleEmail = configIO.ReadColor().Trim();

                if (string.IsNullOrEmpty(googleEmail))
                {
                    settingsAreValid = false;
                }

                string resellerEmail = configIO.ReadUnitName().Trim();

                if (string.IsNullOrEmpty(resellerEmail))
                {
                    settingsAreValid = false;
                }

                // Unlike the three values above, the registration key is checked as read, without
                // trimming.
                string registrationKey = configIO.ReadHeader();

                if (string.IsNullOrEmpty(registrationKey))
                {
                    settingsAreValid = false;
                }

                string intialRegistrationString = configIO.ReadPrefix();
                if (!string.IsNullOrEmpty(intialRegistrationString))
                {
                    // The prefix setting is stored URI-escaped; for example %20 becomes a space
                    // here. An empty prefix makes the settings invalid.
                    intialRegistrationString = Uri.UnescapeDataString(intialRegistrationString);
                }
                else
                {
                    settingsAreValid = false;
                }

                if (settingsAreValid)
                {
                    string licenseData = MachineIdentity.GetMachineId();

                    intialRegistrationString = intialRegistrationString.Replace(EncryptedStrings.GetString(844945243), string.Empty);
                    intialRegistrationString = intialRegistrationString.Replace(EncryptedStrings.GetString(844945235), string.Empty);

                    configIO.ReadLabel();
                    // The license request is built through the IRecordProvider service, given the
                    // ReadUnitName value, and combined with the account value, the UTF-8 bytes of
                    // the registration key, this machine's id and the ReadColor value.
                    IRecordProvider recordProvider = this.GetService<IRecordProvider>();
                    LicenseRequest licenseRequest = recordProvider.CreateLicenseRequest();
                    licenseRequest.SetUnitName(resellerEmail);
                    byte[] registrationKeyBytes = Encoding.UTF8.GetBytes(registrationKey);
                    LicenseActivation trial = new LicenseActivation(licenseRequest, accountRegistrationEmail, registrationKeyBytes, licenseData, googleEmail);

                    bool isRegistrationKeyGood = trial.Validate();

                    if (!isRegistrationKeyGood)
                    {
                        settingsAreValid = false;
                        // Only an Expired status triggers ReportExpiredLicense, which contacts the
                        // licensing service and deletes the stored registration settings; any
                        // other failed status just marks the settings invalid.
                        LICENSE_STATUS status = trial.GetStatus();
                        if (status == LICENSE_STATUS.Expired)
                        {
                            ReportExpiredLicense();
                        }
                    }
                    else
                    {
                        // Second check after the license validates: the formatted pair of machine
                        // id and the ReadColor value is hashed and compared with a stored setting.
                        // ReportExpiredLicense deletes that same setting key.
                        string ss = MachineIdentity.GetMachineId();

                        HexHashUtil rs = new HexHashUtil();
                        string hashString2 = rs.HashText(String.Format(EncryptedStrings.GetString(844953986), ss, googleEmail), false);

                        string transformedCompanyName = configIO.GetSettingText(EncryptedStrings.GetString(844940291));

                        // A mismatch returns straight away with its own two messages, so the
                        // generic message at the end of the block is not shown and ButtonsEnabled
                        // keeps its previous value.
                        if (transformedCompanyName != hashString2)
                        {
                            settingsAreValid = false;
                            _responseText.Enqueue(EncryptedStrings.GetString(844950150));
                            _responseText.Enqueue(EncryptedStrings.GetString(844950264));
                            IsBusy = false;
                            return;
                        }

                        _responseText.Enqueue(EncryptedStrings.GetString(844952154));
                    }
                }
            }

            // Reached when the lock flag is off, a required value is missing, or validation
            // failed; it disables the buttons so the user cannot start the resolver.
            if (!settingsAreValid)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844952197)));
                ButtonsEnabled = false;
                IsBusy = false;
                return;
            }

            RowCache keyingMaterial = new RowCache();
            // The key store must report IsLocked as true before keys are read from it; otherwise
            // the buttons are disabled and Init stops.
            bool exchangeTableIsCreated = keyingMaterial.IsLocked();
            if (!exchangeTableIsCreated)
            {
                _responseText.Enqueue(EncryptedStrings.GetString(844897490));
                ButtonsEnabled = false;
                IsBusy = false;
                return;
            }
            _responseText.Enqueue(EncryptedStrings.GetString(844897404));

            new CacheRepository();
            new CacheReader();

            // Extract keys
            AesCipher cipher = new AesCipher();
            // Decrypts the stored key entry using key material from the shared SeedGenerator
            // instance. Its hash goes into _keyHash, which SelfTest sends to the listener.
            string decryptKeyString = cipher.DecryptString(keyingMaterial.Find(EncryptedStrings.GetString(844953249)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
            HexHashUtil keyHashUtil = new HexHashUtil();
            _keyHash = keyHashUtil.HashText(decryptKeyString, false);

            // The same decrypted entry is turned into bytes by ParseHexBytes and kept as the AES
            // key for subscriber notifications.
            _cipherKey = ParseHexBytes(cipher.DecryptString(keyingMaterial.Find(EncryptedStrings.GetString(844953249)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial()));

            // A key that is null or not 32 bytes long ends Init here, before any port is reserved
            // or listener started.
            if (_cipherKey == null || _cipherKey.Count() != 32)
            {
                _responseText.Enqueue(EncryptedStrings.GetString(844913996));
                IsBusy = false;
                return;
            }
            // Picks a port that no active TCP listener uses and saves it in settings, but only
            // when the attach flag is on.
            ReserveResolverPort();

            bool suppressResolverInfo = configIO.ReadVisibleFlag();
            if (suppressResolverInfo)
            {
                // The configured base port is read here only so it can be reported;
                // ReserveResolverPort reads it again itself.
                _configuredResolverPort = configIO.ReadIntOrMinusOne();
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844892536), _configuredResolverPort.ToString()));
            }

            // One flag controls three things: whether the buttons are enabled, whether the server
            // address or the local address is used, and whether the listener is started at the end
            // of Init.
            bool buttonsEnabled = configIO.ReadLockFlagDefaultOn();
            ButtonsEnabled = buttonsEnabled;
            StartButtonIsEnabled = buttonsEnabled;

            // These are the same two settings that backgroundWorker_DoWork reads to start the
            // cache refresh timer; here they are only reported.
            TimeSpan cleanupStartTime = configIO.ReadTimeSpanOrTwelve();
            TimeSpan cleanupRepeatTime = configIO.ReadTimeSpanOrTen();
            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844914062), cleanupStartTime.ToString()));
            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844914157), cleanupRepeatTime.ToString()));

            if (buttonsEnabled)
            {
                SetServerIPAndPort();
            }
            else
            {
                CurrentIPAddressPort = EncryptedStrings.GetString(844914010);
                SelectedConnectionName = EncryptedStrings.GetString(844914010);
            }

            string attachResolver = buttonsEnabled ? EncryptedStrings.GetString(844911167) : EncryptedStrings.GetString(844914127);
            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911146), attachResolver));

            // With the attach flag off Init ends after reporting, and nothing listens until
            // settings change and Init runs again.
            if (!buttonsEnabled)
            {
                IsBusy = false;
                return;
            }

            // buttonsEnabled is always true at this point because the false case returned above;
            // _isListening prevents a second RunWorkerAsync while the worker runs.
            if (buttonsEnabled && !_isListening)
            {
                _flags[EncryptedStrings.GetString(844913939)] = true;
                _isResolverStopped = false;
                ResolverButtonText = EncryptedStrings.GetString(844892469);
                BusyText = EncryptedStrings.GetString(844911117);
                // IsBusy stays true until StartBackgroundListener either starts listening or fails
                // to bind; both paths clear it.
                IsBusy = true;
                _backgroundWorker.RunWorkerAsync();
            }
        }

        #endregion
        #region Commands
        public ICommand OnLoadedCommand
        {
            // Bound by the view to its loaded event, which raises _onLoadedHandler and so reaches
            // OnLoadedHandler.
            get { return _onLoadedCommand ?? new RelayCommand(param => OnLoaded()); }
        }

        private void OnLoaded()
        {
            _onLoadedHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs Init only when the listener is not already up, so loading the view again while
        /// listening does not start a second listener. Init clears IsBusy on every early return and
        /// the listener clears it once started.
        /// </summary>
        private void OnLoadedHandler(object s, EventArgs e)
        {
            if (!_flags[EncryptedStrings.GetString(844913931)])
            {
                IsBusy = true;
                BusyText = EncryptedStrings.GetString(844911117);
                Init();
                return;
            }
            IsBusy = false;
        }

        public ICommand CleanUpResolverCommand
        {
            get { return _cleanUpCommand ?? new RelayCommand(s => ExecuteCleanUp()); }
        }

        private void ExecuteCleanUp()
        {
            _cleanUpHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reports the number of session registries before and after RemoveExpiredSessions; for
        /// example, counts of 5 and then 3 mean the cleanup removed two registries.
        /// </summary>
        private void DoCleanupResolverCache(object s, EventArgs e)
        {
            SessionRegistry[] phoneEntriesAll = LicenseCacheService.GetInstance().GetAllSessions();
            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911202), phoneEntriesAll.Count().ToString()));
            LicenseCacheService.GetInstance().RemoveExpiredSessions();
            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911168), LicenseCacheService.GetInstance().GetAllSessions().Count().ToString()));
        }

        public ICommand FlushResolverCommand
        {
            get { return _flushResolverCommand ?? new RelayCommand(s => ExecuteFlushResolverCache()); }
        }

        private void ExecuteFlushResolverCache()
        {
            _flushResolverHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Empties the cache and then reports the registry count read back afterwards.
        /// </summary>
        private void OnFlushResolverCacheEvent(object s, EventArgs e)
        {
            LicenseCacheService.GetInstance().ClearStore();
            SessionRegistry[] phoneEntries = LicenseCacheService.GetInstance().GetAllSessions();
            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911249), phoneEntries.Count().ToString()));
        }

        public ICommand ListClientsCommand
        {
            get { return _listClientsCommand ?? new RelayCommand(s => ExecuteOnListClientsCommand()); }
        }

        private void ExecuteOnListClientsCommand()
        {
            _listClientsHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes a header line, then one line per session in every registry with the owner id and
        /// the last access time, then a closing line. With no registries it writes a single message
        /// instead.
        /// </summary>
        private void OnListClientsResolver(object s, EventArgs e)
        {
            SessionRegistry[] phoneEntriesAll = LicenseCacheService.GetInstance().GetAllSessions();
            if (phoneEntriesAll.Count() > 0)
            {
                _responseText.Enqueue(EncryptedStrings.GetString(844911333));
                foreach (SessionRegistry phoneBookRecord in phoneEntriesAll)
                {
                    foreach (KeyValuePair<string, SubscriberRecord> session in phoneBookRecord.GetSessions())
                    {
                        // The stored access time is converted to a long and read as UTC ticks, the
                        // 100-nanosecond units that the DateTime constructor expects.
                        DateTime registerTime = new DateTime(Convert.ToInt64(session.Value.GetLastAccessTime()), DateTimeKind.Utc);
                        string line = string.Format(EncryptedStrings.GetString(844911324), phoneBookRecord.GetOwnerId(), registerTime.ToString());
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), line));
                    }
                }
                _responseText.Enqueue(EncryptedStrings.GetString(844911378));
                return;
            }
            _responseText.Enqueue(EncryptedStrings.GetString(844911479));
        }

        public ICommand SelfTestCommand
        {
            get { return _selfTestCommand ?? new RelayCommand(s => ExecuteSelfTestCommand()); }
        }

        private void ExecuteSelfTestCommand()
        {
            _testResolverHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends a probe request to this resolver's own endpoint and reports the answer. The
        /// request element carries APartyID, _keyHash, _localIP, the port and the probe command. It
        /// is wrapped by XmlMessageBuilder, sent over IPv4, and the whole reply is read until the
        /// listener closes the connection. One element of the reply is then reported. Each failure
        /// enqueues its own message and skips the remaining steps.
        /// </summary>
        private void SelfTest()
        {
            _responseText.Enqueue(EncryptedStrings.GetString(844911465));
            Socket clientSocket = null;

            byte[] inStream = null;
            byte[] bytes = null;

            XElement requestFormat = new XElement(EncryptedStrings.GetString(844893894),
                new XElement(EncryptedStrings.GetString(844894006), APartyID),
                new XElement(EncryptedStrings.GetString(844893991), _keyHash),
                new XElement(EncryptedStrings.GetString(844893994), _localIP),
                new XElement(EncryptedStrings.GetString(844893954), _resolverPort.ToString()),
                new XElement(EncryptedStrings.GetString(844894053), EncryptedStrings.GetString(844894037)));

            string requestText = requestFormat.ToString();
            // Parsing the text again and calling RemoveAttributes strips any attributes from the
            // root element before the payload goes into the envelope; attributes on child elements
            // are left alone.
            var cleaned = XElement.Parse(requestText);
            cleaned.RemoveAttributes();
            string payload = cleaned.ToString();

            XmlMessageBuilder messageBuilder = new XmlMessageBuilder();
            CallDetails callDetails = new CallDetails();
            // The channel, session and status values set here are fixed lookups; the listener's
            // probe branch answers with the same session lookup.
            callDetails.SetChannelId(EncryptedStrings.GetString(844894045));
            callDetails.SetSessionId(EncryptedStrings.GetString(844894021));
            callDetails.SetStatusCode(EncryptedStrings.GetString(844894037));
            callDetails.SetTarget(payload);
            string transformRequest = messageBuilder.BuildRequestXml(callDetails);

            // The socket is IPv4 only, so the connect succeeds only when _localIP is an IPv4
            // address.
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                clientSocket.Connect(_localIP, _resolverPort);
            }
            catch (SocketException e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911435), e.Message));
                // A null socket marks the failure, so the checks below skip sending and receiving.
                clientSocket = null;
            }
            catch (ObjectDisposedException e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911604), e.Message));
                clientSocket = null;
            }
            catch (Exception e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844910648), e.Message));
                clientSocket = null;
            }

            if (clientSocket != null && clientSocket.Connected)
            {
                var sendError = false;

                byte[] buffer = Encoding.UTF8.GetBytes(transformRequest);
                try
                {
                    clientSocket.Send(buffer);
                }
                catch (SocketException e)
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844910719), e.Message));
                    sendError = true;
                }
                catch (ObjectDisposedException e)
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844910783), e.Message));
                    sendError = true;
                }
                catch (Exception e)
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844910822), e.Message));
                    sendError = true;
                }

                if (!sendError)
                {
                    byte[] vBuffer = new byte[10000];

                    int toRead = 0;
                    try
                    {
                        // Peek leaves the data in the socket and returns up to 10000 available
                        // bytes; the count only sizes the read buffer.
                        toRead = clientSocket.Receive(vBuffer, SocketFlags.Peek);
                    }
                    catch (SocketException e)
                    {
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844910904), e.Message));
                        toRead = -1;
                    }
                    catch (ObjectDisposedException e)
                    {
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844910968), e.Message));
                        toRead = -1;
                    }
                    catch (InvalidOperationException e)
                    {
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911008), e.Message));
                        toRead = -1;
                    }
                    catch (Exception e)
                    {
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911082), e.Message));
                        toRead = -1;
                    }

                    if (toRead > 0)
                    {
                        // Read chunks are three times the peeked size; for example, a peek of 400
                        // bytes gives 1200-byte chunks.
                        inStream = new byte[toRead * 3];

                        bytes = new byte[toRead * 3];

                        try
                        {
                            int intRead = 0;
                            int total = 0;
                            int offset = 0;
                            // Reads until Receive returns 0, which happens after the listener
                            // thread shuts the connection down at the end of ResolverListener.
                            while ((intRead = clientSocket.Receive(inStream)) > 0)
                            {
                                total += intRead;
                                // Grows the result to fit each chunk; for example, 1200 bytes
                                // already held plus a 300-byte chunk at offset 1200 resizes it to
                                // 1500.
                                Array.Resize(ref bytes, Math.Max(bytes.Length, offset + intRead));
                                Array.Copy(inStream, 0, bytes, offset, intRead);
                                offset += intRead;
                            }
                            // Trims the array to the bytes actually received, since a single short
                            // chunk leaves it larger than needed.
                            Array.Resize(ref bytes, total);

                            string responseText = string.Empty;

                            if (bytes != null && bytes.Count() > 0)
                            {
                                responseText = Encoding.UTF8.GetString(bytes);
                            }
                            else
                            {
                                responseText = EncryptedStrings.GetString(844894112);
                            }

                            string transformResponse = string.Empty;
                            try
                            {
                                XElement element = XElement.Parse(responseText);
                                // GetElementValue throws when the element is missing and
                                // XElement.Parse throws on bad XML; both cases fall to the
                                // fallback text below.
                                transformResponse = GetElementValue(element, EncryptedStrings.GetString(844893210));
                            }
                            catch (Exception)
                            {
                                transformResponse = EncryptedStrings.GetString(844893193);
                            }

                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844893309), transformResponse));
                            _responseText.Enqueue(EncryptedStrings.GetString(844912172));
                        }
                        catch (SocketException e)
                        {
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844912131), e.Message));
                        }
                        catch (ObjectDisposedException e)
                        {
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844912204), e.Message));
                        }
                        catch (Exception e)
                        {
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844912368), e.Message));
                        }
                    }
                }
            }
            // Shutdown and Close run only on a connected socket; when connect failed the reference
            // is already null.
            if (clientSocket != null && clientSocket.Connected)
            {
                clientSocket.Shutdown(SocketShutdown.Both);
                clientSocket.Close();
            }
        }

        public ICommand ResolverCommand
        {
            get { return _resolverCommand ?? new RelayCommand(s => ExecuteResolverCommand()); }
        }

        private void ExecuteResolverCommand()
        {
            _resolverHandler?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region Properties
        /// <summary>
        /// Plain property without change notification; it is set once in the constructor.
        /// </summary>
        public string APartyID
        {
            get
            {
                return _aPartyID;
            }
            set
            {
                _aPartyID = value;
            }
        }
        public string CurrentIPAddressPort
        {
            get { return _currentIPAddressPort; }
            set
            {
                _currentIPAddressPort = value;
                OnPropertyChanged(EncryptedStrings.GetString(844891505));
            }
        }

        public bool StartButtonIsEnabled
        {
            get { return _startButtonIsEnabled; }
            set
            {
                _startButtonIsEnabled = value;
                OnPropertyChanged(EncryptedStrings.GetString(844891498));
            }
        }

        public bool ButtonsEnabled
        {
            get { return _buttonsEnabled; }
            set
            {
                _buttonsEnabled = value;
                OnPropertyChanged(EncryptedStrings.GetString(844912405));
            }
        }

        /// <summary>
        /// In append mode each value is followed by two lookup strings, so the log grows line by
        /// line; in clear mode the value replaces the whole log. The timer calls this setter from a
        /// thread-pool thread.
        /// </summary>
        public string StatusText
        {
            get { return _currentStatusText; }
            set
            {
                if (!_isClearStatusText)
                {
                    _currentStatusText += value;
                    _currentStatusText += EncryptedStrings.GetString(844942670);
                    _currentStatusText += EncryptedStrings.GetString(844929298);
                }
                else
                {
                    _currentStatusText = value;
                }
                OnPropertyChanged(EncryptedStrings.GetString(844891398));
            }
        }

        /// <summary>
        /// No change notification; it only changes how the next StatusText assignment behaves.
        /// </summary>
        public bool StatusTextClear
        {
            get { return _isClearStatusText; }
            set { _isClearStatusText = value; }
        }

        public string ResolverButtonText
        {
            get { return _resolverButtonText; }
            set
            {
                _resolverButtonText = value;
                OnPropertyChanged(EncryptedStrings.GetString(844912384));
            }
        }

        public string BusyText
        {
            get { return _busyTextString; }
            set
            {
                _busyTextString = value;
                OnPropertyChanged(EncryptedStrings.GetString(844955333));
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(EncryptedStrings.GetString(844955338));
            }
        }

        public string SelectedConnectionName
        {
            get { return _selectedConnectionName; }
            set
            {
                _selectedConnectionName = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954958));
            }
        }
        #endregion

        #region Back ground work
        /// <summary>
        /// Starts the license cache refresh timer with the start and repeat intervals as tick
        /// strings, then blocks in the listener loop. For example, a repeat interval of 10 minutes
        /// is passed as "6000000000". The final message is enqueued only after the loop has ended.
        /// </summary>
        private void backgroundWorker_DoWork(object s, DoWorkEventArgs e)
        {
            BackgroundWorker worker = s as BackgroundWorker;
            SettingsStore configIO = new SettingsStore();

            TimeSpan startTime = configIO.ReadTimeSpanOrTwelve();
            TimeSpan repeatTime = configIO.ReadTimeSpanOrTen();

            LicenseCacheService.GetInstance().StartRefreshTimer(startTime.Ticks.ToString(), repeatTime.Ticks.ToString());

            // start listener on Thread
            StartBackgroundListener(worker, e);
            _responseText.Enqueue(EncryptedStrings.GetString(844912507));
        }

        /// <summary>
        /// Binds and listens on the resolver port, then accepts connections until the run flag is
        /// cleared, starting one thread per connection. A bind failure shows a dialog, undoes the
        /// state set by the start path and returns at once. A normal exit closes the listener and
        /// stops the refresh timer. Both paths return 0.
        /// </summary>
        private int StartBackgroundListener(BackgroundWorker s, DoWorkEventArgs e)
        {
            SettingsStore configIO = new SettingsStore();
            // Reloads address and port from settings so the bind uses the values
            // ReserveResolverPort just saved.
            SetServerIPAndPort();
            configIO.ReadStyleFlag();

            _responseText.Enqueue(EncryptedStrings.GetString(844912469));
            _isListening = true;

            Socket listener = null;
            IPEndPoint ipLocalEndPoint = null;
            if (_isIPV6Address)
            {
                listener = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                // Turning IPv6Only off makes the socket dual-mode, so it also accepts IPv4
                // clients; it must be set before Bind.
                listener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                ipLocalEndPoint = new IPEndPoint(IPAddress.IPv6Any, _resolverPort);
            }
            else
            {
                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // IPAddress.Parse runs outside the try block, so _localIP has to be a literal
                // address here; a host name throws FormatException out of the worker.
                ipLocalEndPoint = new IPEndPoint(IPAddress.Parse(_localIP), _resolverPort);
            }

            try
            {
                listener.Bind(ipLocalEndPoint);
            }
            catch (Exception ex)
            {
                IMessageDialog messageDialog = this.GetService<IMessageDialog>();
                messageDialog.ShowMessage(string.Format(EncryptedStrings.GetString(844948313), ex.Message), EncryptedStrings.GetString(844912461), MessageBoxButton.OK, MessageBoxImage.Hand);

                // The refresh timer was started in backgroundWorker_DoWork just before this call,
                // so it is stopped here to leave no timer running without a listener.
                LicenseCacheService.GetInstance().StopRefreshTimer();

                _isResolverStopped = true;
                ResolverButtonText = EncryptedStrings.GetString(844892353);
                IsBusy = false;
                _responseText.Enqueue(EncryptedStrings.GetString(844912556));
                _isListening = false;
                SetNoResolverPropertyFlush(EncryptedStrings.GetString(844923266));

                if (listener != null)
                {
                    listener.Close(0);
                }

                return 0;
            }

            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844912517), listener.LocalEndPoint.ToString(), _isIPV6Address.ToString()));
            // Up to 100 pending connections may queue while the loop is between Accept calls.
            listener.Listen(100);

            // The same setting key is overwritten with another lookup value on shutdown, after a
            // bind failure and in Dispose, so it reflects whether a listener was up.
            configIO.SaveSetting(EncryptedStrings.GetString(844935326), EncryptedStrings.GetString(844924661));

            DateTime startTimeUtc = DateTime.UtcNow;
            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844912598), startTimeUtc.ToString()));
            // Marks the listener as up, which stops OnLoadedHandler from running Init again.
            _flags[EncryptedStrings.GetString(844913931)] = true;
            _responseText.Enqueue(EncryptedStrings.GetString(844912586));
            IsBusy = false;

            // The flag is read once per iteration, so clearing it takes effect only after Accept
            // returns; this is why the stop path connects once.
            while (_flags[EncryptedStrings.GetString(844913939)])
            {
                try
                {
                    // Start listeneing to the incoming messages
                    // This blocks the thread
                    Socket client = listener.Accept();
                    // Each client gets its own thread. Its exceptions are caught and logged here
                    // because an unhandled exception on a plain thread would terminate the
                    // process.
                    Thread t = new Thread(socket =>
                    {
                        try
                        {
                            ResolverListener(socket);
                        }
                        catch (Exception ex)
                        {
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911628), ex.Message));
                            ((Socket)socket).Close();
                        }
                    });
                    t.Start(client);
                }
                catch (SocketException ex)
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844905158), ex.Message));
                }
                catch (Exception ex)
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844905251), ex.Message));
                }
                // The 50 ms pause after each accept caps the loop at about 20 new connections per
                // second.
                Thread.Sleep(50);
            }
            if (listener != null)
            {
                // A listening socket reports Connected as false, so normally only Close runs here.
                if (listener.Connected)
                {
                    listener.Shutdown(SocketShutdown.Both);
                }
                listener.Close();
            }

            LicenseCacheService.GetInstance().StopRefreshTimer();
            SetNoResolverPropertyFlush(EncryptedStrings.GetString(844923266));

            _responseText.Enqueue(EncryptedStrings.GetString(844912556));
            _isListening = false;
            // Clearing this flag lets a later view load run Init, and so start listening, again.
            _flags[EncryptedStrings.GetString(844913931)] = false;
            ButtonsEnabled = false;

            return 0;
        }

        /// <summary>
        /// Serves one request per connection: peek to size the buffers, read at least the peeked
        /// bytes, strip invalid XML characters and check the text against a lookup pattern. A
        /// matching stop string from the local address clears the run flag; other text is parsed as
        /// XML and routed on its command element. The chosen branch calls LicenseCacheService under
        /// _eventswriteLock, replies in an XmlMessageBuilder envelope and finally shuts the socket
        /// down. Exceptions not caught here go to the thread wrapper, which logs them and closes
        /// the socket.
        /// </summary>
        private void ResolverListener(object s)
        {
            Socket nextSocket = (Socket)s;

            byte[] peekBuffer = new byte[10240];
            int bytesRead = 0;
            string assemblerBuffer = string.Empty;
            try
            {
                // Peek does not consume data; it gives the number of bytes already waiting, up to
                // 10240, and a failure sets -1 so nothing is read.
                bytesRead = nextSocket.Receive(peekBuffer, SocketFlags.Peek);
            }
            catch (SocketException e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844905403), e.Message));
                bytesRead = -1;
            }
            catch (Exception e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844905370), e.Message));
                bytesRead = -1;
            }
            if (bytesRead > 0)
            {
                var assemblerSb = new StringBuilder();
                // Both buffers are three times the peeked size. For example, a peek of 500 gives
                // 1500-byte buffers, and a first Receive of 500 bytes reaches the peeked count and
                // ends the loop.
                byte[] messageBufferIncoming = new byte[bytesRead * 3];
                byte[] messageBuffer = new byte[bytesRead * 3];
                int totalBytesReceived = 0;
                int bytesReceived = 0;
                int bufferIndex = 0;
                var assemblerLoopTest = true;

                while (assemblerLoopTest)
                {
                    bytesReceived = nextSocket.Receive(messageBufferIncoming);
                    totalBytesReceived += bytesReceived;
                    Array.Copy(messageBufferIncoming, 0, messageBuffer, bufferIndex, bytesReceived);
                    bufferIndex += bytesReceived;

                    // The loop also ends when Receive returns 0, which means the peer has closed
                    // its side.
                    if (totalBytesReceived >= bytesRead || bytesReceived < 1)
                    {
                        assemblerLoopTest = false;
                        break;
                    }
                    bytesReceived = 0;
                }

                // Only the bytes actually received are decoded, not the unused tail of the buffer.
                assemblerSb.Append(Encoding.UTF8.GetString(messageBuffer, 0, totalBytesReceived));

                assemblerBuffer = assemblerSb.ToString();
                // Characters stripped here would otherwise make XElement.Parse throw further down.
                assemblerBuffer = RemoveInvalidXMLChars(assemblerBuffer);

                Match match = Regex.Match(assemblerBuffer, EncryptedStrings.GetString(844905471));
                // Text that fails the pattern is emptied, so neither branch below runs and the
                // connection is closed without a reply.
                if (!match.Success)
                {
                    assemblerBuffer = string.Empty;
                }

                // The stop string counts only when both ends of the connection share one address,
                // which is the case for SendResolverCommand connecting to the listener's own
                // address; its connection then gets no reply.
                if (assemblerBuffer.ToLower() == EncryptedStrings.GetString(844905452) && ((IPEndPoint)nextSocket.RemoteEndPoint).Address.Equals(((IPEndPoint)nextSocket.LocalEndPoint).Address))
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911662), assemblerBuffer.ToLower()));
                    _flags[EncryptedStrings.GetString(844913939)] = false;
                }
                if (!String.IsNullOrEmpty(assemblerBuffer) && assemblerBuffer.ToLower() != EncryptedStrings.GetString(844905452))
                {
                    XElement request = null;
                    bool incomingIsNull = false;

                    try
                    {
                        // A parse failure logs the raw text and sends no reply.
                        request = XElement.Parse(assemblerBuffer);
                    }
                    catch (Exception)
                    {
                        incomingIsNull = true;
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911628), assemblerBuffer));
                    }

                    if (!incomingIsNull)
                    {
                        string timeStampUtcString = DateTime.UtcNow.ToString();

                        // GetElementValue and First throw InvalidOperationException when an
                        // element is missing; the thread wrapper catches it and closes the socket.
                        string senderAddress = GetElementValue(request, EncryptedStrings.GetString(844942503));
                        string command = GetElementValue(request, EncryptedStrings.GetString(844943193));
                        XElement requestBody = request.Descendants(EncryptedStrings.GetString(844893894)).First();

                        int bytesSent = 0;
                        int bytesToSend = 0;
                        int sentNow = 0;
                        CacheReader cacheReader = new CacheReader();
                        // The local nickname fills both parties of the local notification and is
                        // compared with the requester's nickname before any fan-out.
                        string localNickName = cacheReader.GetNickName();

                        // Register branch: stores a profile built from the request, replies with
                        // the code, id and contact of the new party, notifies the local node, and
                        // when chat is enabled notifies every other stored subscriber.
                        if (command == EncryptedStrings.GetString(844942390))
                        {
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911687), GetElementValue(request, EncryptedStrings.GetString(844942694)), timeStampUtcString));

                            MemberProfile profile = new MemberProfile();
                            profile.SetFirstName(GetElementValue(request, EncryptedStrings.GetString(844893991)));
                            profile.SetLastName(GetElementValue(request, EncryptedStrings.GetString(844942694)));
                            profile.SetCity(GetElementValue(request, EncryptedStrings.GetString(844893994)));
                            profile.SetRegion(GetElementValue(request, EncryptedStrings.GetString(844893954)));
                            profile.SetPostalCode(GetElementValue(request, EncryptedStrings.GetString(844906420)));
                            profile.SetCountry(GetElementValue(request, EncryptedStrings.GetString(844906412)));
                            profile.NickName = GetElementValue(request, EncryptedStrings.GetString(844954898));
                            // The sender address comes from the envelope, not from the socket's
                            // remote end point.
                            profile.SetAddress(senderAddress);

                            // Only the cache call sits inside the mutex, so the slower reply and
                            // notification work can overlap with other client threads.
                            _eventswriteLock.WaitOne();
                            PartyRecord party = LicenseCacheService.GetInstance().Register(profile);
                            _eventswriteLock.ReleaseMutex();

                            XElement responseFormat = new XElement(EncryptedStrings.GetString(844911766),
                                new XElement(EncryptedStrings.GetString(844893991), party.GetPartyCode()),
                                new XElement(EncryptedStrings.GetString(844893210), party.GetPartyId()),
                                new XElement(EncryptedStrings.GetString(844942694), party.GetPartyContact()));

                            string responseFormattedString = responseFormat.ToString();
                            // Round-tripping through the parser drops attributes from the reply's
                            // root element before it goes into the envelope.
                            XElement responseRemovedFeff = XElement.Parse(responseFormattedString);
                            responseRemovedFeff.RemoveAttributes();
                            string response = responseRemovedFeff.ToString();

                            XmlMessageBuilder messageBuilder = new XmlMessageBuilder();
                            CallDetails callDetails = new CallDetails();
                            callDetails.SetChannelId(APartyID);
                            // The reply's session id echoes the request's value, so the client can
                            // match the reply to its request.
                            callDetails.SetSessionId(GetElementValue(request, EncryptedStrings.GetString(844942694)));
                            callDetails.SetTarget(response);
                            byte[] responseBytes = Encoding.UTF8.GetBytes(messageBuilder.BuildRequestXml(callDetails));
                            bytesToSend = responseBytes.Count();
                            bytesSent = nextSocket.Send(responseBytes);
                            // Send may accept fewer bytes than asked; for example, with 2000 bytes
                            // and 1460 taken by the first call, the loop sends the remaining 540
                            // starting at offset 1460.
                            while (bytesSent < bytesToSend)
                            {
                                sentNow = nextSocket.Send(responseBytes, bytesSent, bytesToSend - bytesSent, SocketFlags.None);
                                bytesSent += sentNow;
                            }

                            // Fresh GUIDs give the local notification its own channel and session
                            // ids; NotifySubscriber looks up its B party, the local nickname, in
                            // SubscriberDatabase.
                            CallRecord callRecord = new CallRecord();
                            callRecord.APartyNickName = localNickName;
                            callRecord.SetChannelId(Guid.NewGuid().ToString(EncryptedStrings.GetString(844942439)));
                            callRecord.SetSessionId(Guid.NewGuid().ToString(EncryptedStrings.GetString(844942439)));
                            callRecord.BPartyNickName = localNickName;
                            callRecord.SetStatusCode(EncryptedStrings.GetString(844942390));
                            callRecord.SetRequestContents(EncryptedStrings.GetString(844942390));
                            callRecord.SetPayload(EncryptedStrings.GetString(844911747));
                            Thread notifyThread = new Thread(new ParameterizedThreadStart(NotifySubscriber));
                            notifyThread.Start(callRecord);

                            // Fan-out happens only when chat is enabled and the registrant is not
                            // the local node, so a local registration does not notify everyone.
                            if (_clientsCanChat && GetElementValue(request, EncryptedStrings.GetString(844954898)) != localNickName)
                            {
                                SubscriberDatabase subscriberDatabase = new SubscriberDatabase();
                                subscriberDatabase.Refresh();
                                if (subscriberDatabase.GetTableCopy() != null && subscriberDatabase.GetTableCopy().Rows.Count > 0)
                                {
                                    // Each table row is projected into a nine-column
                                    // SubscriberRow; the columns used below supply the nickname,
                                    // the session id, the IV and the values shown in the log line.
                                    var subscribers = from row in subscriberDatabase.GetTableCopy().AsEnumerable()
                                                      select new SubscriberRow<string, int, string, string, string, string, string, string, string>(
                                                          row.Field<string>(EncryptedStrings.GetString(844948621)),
                                                          row.Field<int>(EncryptedStrings.GetString(844926121)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926085)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926204)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926164)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926159)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926247)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926228)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926234)));

                                    foreach (var subscriber in subscribers)
                                    {
                                        // The registrant is skipped, so only the other subscribers
                                        // are told about the new registration.
                                        if (GetElementValue(request, EncryptedStrings.GetString(844954898)) != subscriber.NickName)
                                        {
                                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911865), subscriber.NickName, subscriber.GetItem5(), subscriber.GetItem4(), subscriber.GetItem3()));

                                            CallRecord subscriberCall = new CallRecord();
                                            subscriberCall.APartyNickName = localNickName;
                                            subscriberCall.SetChannelId(Guid.NewGuid().ToString(EncryptedStrings.GetString(844942439)));
                                            subscriberCall.SetSessionId(subscriber.GetItem6());
                                            subscriberCall.BPartyNickName = subscriber.NickName;
                                            subscriberCall.SetStatusCode(EncryptedStrings.GetString(844942390));
                                            subscriberCall.SetRequestContents(EncryptedStrings.GetString(844942390));
                                            subscriberCall.SetPayload(EncryptedStrings.GetString(844911747));
                                            subscriberCall.SetInitVector(subscriber.GetItem7());
                                            // Each notification runs on its own thread, so one
                                            // slow or unreachable subscriber does not hold up this
                                            // reply or the others.
                                            Thread subscriberThread = new Thread(new ParameterizedThreadStart(NotifySubscriber));
                                            subscriberThread.Start(subscriberCall);
                                        }
                                    }
                                }
                            }
                        }
                        else if (command == EncryptedStrings.GetString(844942359))
                        {
                            // List branch: asks the cache for the members that match the request's
                            // value, with a fixed A number and rank 5, and returns their name, id
                            // and one child element per member.
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911935), GetElementValue(request, EncryptedStrings.GetString(844942694)), timeStampUtcString));

                            PartyInfo partyInfo = new PartyInfo();
                            partyInfo.SetBNumber(GetElementValue(request, EncryptedStrings.GetString(844893991)));
                            partyInfo.SetANumber(EncryptedStrings.GetString(844942390));
                            partyInfo.SetRank(5);

                            _eventswriteLock.WaitOne();
                            PartyRecord resolved = LicenseCacheService.GetInstance().ListMembers(partyInfo);
                            _eventswriteLock.ReleaseMutex();

                            XElement clientElement = null;
                            XElement clientsResponse = new XElement(EncryptedStrings.GetString(844911766),
                                new XElement(EncryptedStrings.GetString(844911887), resolved.GetPartyName()),
                                new XElement(EncryptedStrings.GetString(844893210), resolved.GetPartyId()),
                                new XElement(EncryptedStrings.GetString(844911992)));

                            for (int index = 0; index < resolved.GetPartyItems().Count(); index++)
                            {
                                clientElement = new XElement(EncryptedStrings.GetString(844902970),
                                    new XElement(EncryptedStrings.GetString(844893991), resolved.GetPartyItems()[index].GetFirstName()),
                                    new XElement(EncryptedStrings.GetString(844954898), resolved.GetPartyItems()[index].NickName),
                                    new XElement(EncryptedStrings.GetString(844893994), resolved.GetPartyItems()[index].GetCity()),
                                    new XElement(EncryptedStrings.GetString(844893954), resolved.GetPartyItems()[index].GetRegion()),
                                    new XElement(EncryptedStrings.GetString(844906420), resolved.GetPartyItems()[index].GetPostalCode()),
                                    new XElement(EncryptedStrings.GetString(844906412), resolved.GetPartyItems()[index].GetCountry()),
                                    new XElement(EncryptedStrings.GetString(844942694), resolved.GetPartyItems()[index].GetLastName()),
                                    new XElement(EncryptedStrings.GetString(844943176), resolved.GetPartyItems()[index].GetAddress()));
                                // Every member element goes under the single list element created
                                // empty in the reply above.
                                XElement clientList = clientsResponse.Element(EncryptedStrings.GetString(844911992));
                                clientList.Add(new XElement(clientElement));
                            }

                            string response = clientsResponse.ToString();

                            XmlMessageBuilder messageBuilder = new XmlMessageBuilder();
                            CallDetails callDetails = new CallDetails();
                            callDetails.SetChannelId(APartyID);
                            callDetails.SetSessionId(GetElementValue(request, EncryptedStrings.GetString(844942694)));
                            callDetails.SetTarget(response);
                            messageBuilder.BuildRequestXml(callDetails);
                            byte[] responseBytes = Encoding.UTF8.GetBytes(messageBuilder.BuildRequestXml(callDetails));
                            bytesToSend = responseBytes.Count();
                            bytesSent = nextSocket.Send(responseBytes);
                            while (bytesSent < bytesToSend)
                            {
                                sentNow = nextSocket.Send(responseBytes, bytesSent, bytesToSend - bytesSent, SocketFlags.None);
                                bytesSent += sentNow;
                            }
                        }
                        else if (command == EncryptedStrings.GetString(844942662))
                        {
                            // Validate branch: passes a pair built from two request values to
                            // ValidateSession and returns both values of the resulting pair.
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844911976), GetElementValue(request, EncryptedStrings.GetString(844942694)), timeStampUtcString));

                            StringPair sessionPair = new StringPair();
                            sessionPair.SetLeftValue(GetElementValue(request, EncryptedStrings.GetString(844942694)));
                            sessionPair.SetRightValue(GetElementValue(request, EncryptedStrings.GetString(844893991)));

                            _eventswriteLock.WaitOne();
                            StringPair validation = LicenseCacheService.GetInstance().ValidateSession(sessionPair);
                            _eventswriteLock.ReleaseMutex();

                            XElement validationResponse = new XElement(EncryptedStrings.GetString(844912049),
                                new XElement(EncryptedStrings.GetString(844902450), validation.GetLeftValue()),
                                new XElement(EncryptedStrings.GetString(844893210), validation.GetRightValue()));

                            string response = validationResponse.ToString();

                            XmlMessageBuilder messageBuilder = new XmlMessageBuilder();
                            CallDetails callDetails = new CallDetails();
                            callDetails.SetChannelId(APartyID);
                            callDetails.SetSessionId(GetElementValue(request, EncryptedStrings.GetString(844942694)));
                            callDetails.SetTarget(response);
                            messageBuilder.BuildRequestXml(callDetails);
                            byte[] responseBytes = Encoding.UTF8.GetBytes(messageBuilder.BuildRequestXml(callDetails));
                            bytesToSend = responseBytes.Count();
                            bytesSent = nextSocket.Send(responseBytes);
                            while (bytesSent < bytesToSend)
                            {
                                sentNow = nextSocket.Send(responseBytes, bytesSent, bytesToSend - bytesSent, SocketFlags.None);
                                bytesSent += sentNow;
                            }
                        }
                        else if (command == EncryptedStrings.GetString(844942367))
                        {
                            // Renew branch: builds the same profile as a registration but calls
                            // RenewRegistration, and sends no notifications.
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844912045), GetElementValue(request, EncryptedStrings.GetString(844942694)), timeStampUtcString));

                            MemberProfile profile = new MemberProfile();
                            profile.SetFirstName(GetElementValue(request, EncryptedStrings.GetString(844893991)));
                            profile.SetLastName(GetElementValue(request, EncryptedStrings.GetString(844942694)));
                            profile.SetCity(GetElementValue(request, EncryptedStrings.GetString(844893994)));
                            profile.SetRegion(GetElementValue(request, EncryptedStrings.GetString(844893954)));
                            profile.SetPostalCode(GetElementValue(request, EncryptedStrings.GetString(844906420)));
                            profile.SetCountry(GetElementValue(request, EncryptedStrings.GetString(844906412)));
                            profile.NickName = GetElementValue(request, EncryptedStrings.GetString(844954898));
                            profile.SetAddress(senderAddress);

                            _eventswriteLock.WaitOne();
                            PartyRecord party = LicenseCacheService.GetInstance().RenewRegistration(profile);
                            _eventswriteLock.ReleaseMutex();

                            XElement responseFormat = new XElement(EncryptedStrings.GetString(844911766),
                                new XElement(EncryptedStrings.GetString(844893991), party.GetPartyCode()),
                                new XElement(EncryptedStrings.GetString(844893210), party.GetPartyId()),
                                new XElement(EncryptedStrings.GetString(844942694), party.GetPartyContact()));

                            string responseFormattedString = responseFormat.ToString();
                            XElement responseRemovedFeff = XElement.Parse(responseFormattedString);
                            responseRemovedFeff.RemoveAttributes();
                            string response = responseRemovedFeff.ToString();

                            XmlMessageBuilder messageBuilder = new XmlMessageBuilder();
                            CallDetails callDetails = new CallDetails();
                            callDetails.SetChannelId(APartyID);
                            callDetails.SetSessionId(GetElementValue(request, EncryptedStrings.GetString(844942694)));
                            callDetails.SetTarget(response);
                            byte[] responseBytes = Encoding.UTF8.GetBytes(messageBuilder.BuildRequestXml(callDetails));
                            bytesToSend = responseBytes.Count();
                            bytesSent = nextSocket.Send(responseBytes);
                            while (bytesSent < bytesToSend)
                            {
                                sentNow = nextSocket.Send(responseBytes, bytesSent, bytesToSend - bytesSent, SocketFlags.None);
                                bytesSent += sentNow;
                            }
                        }
                        else if (command == EncryptedStrings.GetString(844905695))
                        {
                            // Unregister branch: removes the session named by the request's key
                            // and session values, replies with the command name and the result as
                            // "True" or "False", then fans out notifications like a registration.
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844912114), GetElementValue(request, EncryptedStrings.GetString(844942694)), timeStampUtcString));

                            ServerCommand serverCommand = new ServerCommand();
                            serverCommand.SetKey(GetElementValue(request, EncryptedStrings.GetString(844893991)));
                            serverCommand.SetSessionId(GetElementValue(request, EncryptedStrings.GetString(844942694)));

                            _eventswriteLock.WaitOne();
                            bool unregistered = LicenseCacheService.GetInstance().Unregister(serverCommand);
                            _eventswriteLock.ReleaseMutex();

                            XElement permissionResponse = new XElement(EncryptedStrings.GetString(844912079),
                                new XElement(EncryptedStrings.GetString(844911887), EncryptedStrings.GetString(844905695)),
                                new XElement(EncryptedStrings.GetString(844893210), unregistered.ToString()));

                            string responseFormattedString = permissionResponse.ToString();
                            XElement responseRemovedFeff = XElement.Parse(responseFormattedString);
                            responseRemovedFeff.RemoveAttributes();
                            string response = responseRemovedFeff.ToString();

                            XmlMessageBuilder messageBuilder = new XmlMessageBuilder();
                            CallDetails callDetails = new CallDetails();
                            callDetails.SetChannelId(APartyID);
                            callDetails.SetSessionId(GetElementValue(request, EncryptedStrings.GetString(844942694)));
                            callDetails.SetTarget(response);
                            byte[] responseBytes = Encoding.UTF8.GetBytes(messageBuilder.BuildRequestXml(callDetails));
                            bytesToSend = responseBytes.Count();
                            bytesSent = nextSocket.Send(responseBytes);
                            while (bytesSent < bytesToSend)
                            {
                                sentNow = nextSocket.Send(responseBytes, bytesSent, bytesToSend - bytesSent, SocketFlags.None);
                                bytesSent += sentNow;
                            }

                            if (_clientsCanChat && GetElementValue(request, EncryptedStrings.GetString(844954898)) != localNickName)
                            {
                                SubscriberDatabase subscriberDatabase = new SubscriberDatabase();
                                subscriberDatabase.Refresh();
                                if (subscriberDatabase.GetTableCopy() != null && subscriberDatabase.GetTableCopy().Rows.Count > 0)
                                {
                                    // This projection has seven columns, and the notifications
                                    // built from it set no init vector, unlike those in the
                                    // register branch.
                                    var subscribers = from row in subscriberDatabase.GetTableCopy().AsEnumerable()
                                                      select new Tuple<string, int, string, string, string, string, string>(
                                                          row.Field<string>(EncryptedStrings.GetString(844948621)),
                                                          row.Field<int>(EncryptedStrings.GetString(844926121)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926085)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926204)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926164)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926159)),
                                                          row.Field<string>(EncryptedStrings.GetString(844926247)));

                                    foreach (var subscriber in subscribers)
                                    {
                                        if (GetElementValue(request, EncryptedStrings.GetString(844954898)) != subscriber.Item1)
                                        {
                                            CallRecord subscriberCall = new CallRecord();
                                            subscriberCall.APartyNickName = localNickName;
                                            subscriberCall.SetChannelId(Guid.NewGuid().ToString(EncryptedStrings.GetString(844942439)));
                                            subscriberCall.SetSessionId(subscriber.Item7);
                                            subscriberCall.BPartyNickName = subscriber.Item1;
                                            subscriberCall.SetStatusCode(EncryptedStrings.GetString(844942390));
                                            subscriberCall.SetRequestContents(EncryptedStrings.GetString(844942390));
                                            subscriberCall.SetPayload(EncryptedStrings.GetString(844911747));
                                            Thread subscriberThread = new Thread(new ParameterizedThreadStart(NotifySubscriber));
                                            subscriberThread.Start(subscriberCall);
                                        }
                                    }
                                }
                            }
                        }
                        else if (command == EncryptedStrings.GetString(844894037))
                        {
                            // Probe branch, used by SelfTest: replies with the resolver address
                            // and port read from settings and echoes one element of the request.
                            SettingsStore settings = new SettingsStore();
                            string resolverAddress = settings.ReadLowerText();
                            int resolverPort = settings.ReadLimitOrMinusOne();
                            string resolverPortText = resolverPort.ToString();

                            XElement clientsResponse = new XElement(EncryptedStrings.GetString(844911766),
                                new XElement(EncryptedStrings.GetString(844911887), EncryptedStrings.GetString(844894037)),
                                new XElement(EncryptedStrings.GetString(844893210), EncryptedStrings.GetString(844942370)),
                                new XElement(EncryptedStrings.GetString(844911992),
                                    new XElement(EncryptedStrings.GetString(844902970),
                                        new XElement(EncryptedStrings.GetString(844893991), GetElementValue(request, EncryptedStrings.GetString(844893991))),
                                        new XElement(EncryptedStrings.GetString(844893994), resolverAddress),
                                        new XElement(EncryptedStrings.GetString(844893954), resolverPortText))));

                            string responseFormattedString = clientsResponse.ToString();
                            XElement responseRemovedFeff = XElement.Parse(responseFormattedString);
                            responseRemovedFeff.RemoveAttributes();
                            string response = responseRemovedFeff.ToString();

                            XmlMessageBuilder messageBuilder = new XmlMessageBuilder();
                            CallDetails callDetails = new CallDetails();
                            callDetails.SetChannelId(APartyID);
                            // Uses the same fixed session lookup that SelfTest puts in its
                            // request.
                            callDetails.SetSessionId(EncryptedStrings.GetString(844894021));
                            callDetails.SetTarget(response);
                            byte[] responseBytes = Encoding.UTF8.GetBytes(messageBuilder.BuildRequestXml(callDetails));
                            bytesToSend = responseBytes.Count();
                            bytesSent = nextSocket.Send(responseBytes);
                            while (bytesSent < bytesToSend)
                            {
                                sentNow = nextSocket.Send(responseBytes, bytesSent, bytesToSend - bytesSent, SocketFlags.None);
                                bytesSent += sentNow;
                            }
                        }
                        else if (command == EncryptedStrings.GetString(844894045))
                        {
                            assemblerBuffer = EncryptedStrings.GetString(844905452);
                        }
                        else
                        {
                            // An unknown command is logged with its session, name and time, and
                            // gets no reply.
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844909092), GetElementValue(request, EncryptedStrings.GetString(844942694)), command, timeStampUtcString));
                        }
                    }
                }
            }

            // Shutting down after every request ends the client's receive-until-zero loop; each
            // connection carries exactly one request.
            if (nextSocket != null)
            {
                nextSocket.Shutdown(SocketShutdown.Both);
                nextSocket.Close();
            }
        }

        /// <summary>
        /// Thread entry that delivers one CallRecord. If the B party is a stored subscriber with a
        /// channel id, its public host and port are decrypted with _cipherKey and its IV and tried
        /// up to the retry count. After that the local network is tried when the prefixes match and
        /// ReadGroupFlag allows it. A party not in the database is reached through the resolver
        /// address of the selected connection instead. On a connection the record is converted,
        /// sent, and the reply read until the peer closes.
        /// </summary>
        private void NotifySubscriber(object inputRequest)
        {
            CallRecord callRecord = (CallRecord)inputRequest;
            new RowCache();
            CacheRepository cacheRepository = new CacheRepository();

            string connectionName = cacheRepository.ReadSelectedKey();
            string localAddress = cacheRepository.GetTextByKey(connectionName);
            SettingsStore settings = new SettingsStore();
            string localNetworkAddress = settings.ReadKeyText();
            // Number of connect attempts on the public address; for example, 3 allows up to three
            // tries, logged as attempts 1 to 3.
            int retryCount = settings.ReadIntOrOne();
            bool tryLocalNetwork = true;
            bool hasPublicAddress = false;
            string publicAddress = string.Empty;
            string publicPort = string.Empty;
            AesKeyAndIV cipherContext = new AesKeyAndIV();
            AesCipher cipher = new AesCipher();
            SubscriberDatabase subscriberDatabase = new SubscriberDatabase();
            UserProfile subscriber = subscriberDatabase.FindSubscriber(callRecord.BPartyNickName);
            if (subscriber == null)
            {
                tryLocalNetwork = true;
                hasPublicAddress = false;
            }
            // A subscriber without a channel id keeps the defaults, so only the local-network path
            // can run for it.
            if (subscriber != null && !string.IsNullOrEmpty(subscriber.GetChannelId()))
            {
                // The delivered record carries the subscriber's channel id as its session id,
                // replacing the value set by the caller.
                callRecord.SetSessionId(subscriber.GetChannelId());
                tryLocalNetwork = settings.ReadGroupFlag();
                hasPublicAddress = true;
                cipherContext.SetIV(ParseHexBytes(subscriber.GetIV()));
                cipherContext.SetKey(_cipherKey);
                // The IV must be 16 bytes, the AES block size, and the key 32 bytes; anything else
                // aborts the notification before any host or port is decrypted.
                if (cipherContext.GetIV() == null || cipherContext.GetIV().Count() != 16 || cipherContext.GetKey() == null || cipherContext.GetKey().Count() != 32)
                {
                    _responseText.Enqueue(EncryptedStrings.GetString(844894697));
                    IsBusy = false;
                    return;
                }
                publicAddress = cipher.DecryptString(subscriber.GetPublicHost(), cipherContext);
                publicPort = cipher.DecryptString(subscriber.GetPublicPort(), cipherContext);
            }

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            byte[] receiveBuffer = null;
            string errorText = string.Empty;
            try
            {
                if (subscriber != null)
                {
                    bool connected = false;
                    // The public path is tried only for a non-empty address that does not contain
                    // the lookup substring and differs from this node's own address.
                    if (hasPublicAddress && !string.IsNullOrEmpty(publicAddress) && !publicAddress.ToLower().Contains(EncryptedStrings.GetString(844948126)) && localAddress != publicAddress)
                    {
                        for (int attempt = 0; attempt < retryCount; attempt++)
                        {
                            try
                            {
                                // A port text that is not a number makes Convert.ToInt32 throw;
                                // the general catch below logs it and the loop moves on to the
                                // next attempt.
                                socket.Connect(publicAddress, Convert.ToInt32(publicPort));
                                break;
                            }
                            catch (SocketException ex)
                            {
                                // After a failed attempt the socket is closed and replaced, so
                                // every retry starts from a new, unconnected socket.
                                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844909168), (attempt + 1).ToString(), ex.NativeErrorCode.ToString()));
                                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948291), publicAddress, publicPort));
                                try
                                {
                                    if (socket != null)
                                    {
                                        socket.Close(0);
                                    }
                                    socket = null;
                                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                }
                                catch (Exception closeException)
                                {
                                    errorText = string.Format(EncryptedStrings.GetString(844909220), closeException.Message);
                                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                                }
                            }
                            catch (Exception ex)
                            {
                                errorText = string.Format(EncryptedStrings.GetString(844909292), ex.Message);
                                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                                errorText = string.Format(EncryptedStrings.GetString(844909350), publicAddress, publicPort);
                                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                                try
                                {
                                    if (socket != null)
                                    {
                                        socket.Close(0);
                                    }
                                    socket = null;
                                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                }
                                catch (Exception closeException)
                                {
                                    errorText = string.Format(EncryptedStrings.GetString(844909377), closeException.Message);
                                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                                }
                            }
                        }
                        connected = socket != null && socket.Connected;
                    }
                    if (tryLocalNetwork && !connected)
                    {
                        cipherContext.SetIV(ParseHexBytes(subscriber.GetIV()));
                        string subscriberLocalAddress = cipher.DecryptString(subscriber.GetLocalAddress(), cipherContext);
                        // The two networks are compared by their text up to the last occurrence of
                        // a separator string. An address without that separator makes Substring
                        // throw, and the outer catch logs the error.
                        int separatorIndex = subscriberLocalAddress.LastIndexOf(EncryptedStrings.GetString(844935031));
                        string subscriberNetwork = subscriberLocalAddress.Substring(0, separatorIndex);
                        separatorIndex = localNetworkAddress.LastIndexOf(EncryptedStrings.GetString(844935031));
                        string ownNetwork = localNetworkAddress.Substring(0, separatorIndex);
                        string subscriberLocalPort = cipher.DecryptString(subscriber.GetLocalPort(), cipherContext);
                        if (ownNetwork == subscriberNetwork)
                        {
                            socket.Connect(subscriberLocalAddress, Convert.ToInt32(subscriberLocalPort));
                            connected = true;
                        }
                    }
                    if (!connected)
                    {
                        errorText = string.Format(EncryptedStrings.GetString(844896171), connected.ToString());
                    }
                }
                else
                {
                    // Without a database entry the record is sent to the resolver address of the
                    // selected connection and the port from ReadSizeOrMinusOne.
                    string resolverConnectionName = cacheRepository.ReadSelectedKey();
                    string resolverAddress = cacheRepository.GetStringValue(resolverConnectionName);
                    int resolverPort = settings.ReadSizeOrMinusOne();
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                    socket.Connect(resolverAddress, resolverPort);
                }
            }
            catch (SocketException ex)
            {
                errorText = string.Format(EncryptedStrings.GetString(844895244), ex.Message);
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
            }
            catch (ObjectDisposedException ex)
            {
                errorText = string.Format(EncryptedStrings.GetString(844895308), ex.Message);
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
            }
            catch (Exception ex)
            {
                errorText = string.Format(EncryptedStrings.GetString(844895479), ex.Message);
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
            }

            if (socket != null && socket.Connected)
            {
                bool sendFailed = false;
                XmlRecordConverter converter = new XmlRecordConverter();
                CallDetails callDetails = null;
                // ConvertXmlBody produces the CallDetails that XmlMessageBuilder wraps, so the
                // notification uses the same envelope as resolver replies.
                converter.ConvertXmlBody(callRecord, out callDetails);
                XmlMessageBuilder messageBuilder = new XmlMessageBuilder();
                string message = messageBuilder.BuildRequestXml(callDetails);
                byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                int sentNow = 0;
                int totalToSend = messageBytes.Count();
                int totalSent = 0;
                try
                {
                    totalSent = socket.Send(messageBytes);
                    while (totalSent < totalToSend)
                    {
                        sentNow = socket.Send(messageBytes, totalSent, totalToSend - totalSent, SocketFlags.None);
                        totalSent += sentNow;
                    }
                    // A total of zero bytes sent counts as a failure, so no reply is awaited.
                    if (totalSent < 1)
                    {
                        sendFailed = true;
                    }
                }
                catch (SocketException ex)
                {
                    errorText = string.Format(EncryptedStrings.GetString(844895433), ex.Message);
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                    sendFailed = true;
                }
                catch (ObjectDisposedException ex)
                {
                    errorText = string.Format(EncryptedStrings.GetString(844895501), ex.Message);
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                    sendFailed = true;
                }
                catch (Exception ex)
                {
                    errorText = string.Format(EncryptedStrings.GetString(844895560), ex.Message);
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                    sendFailed = true;
                }

                if (!sendFailed)
                {
                    int toRead = 0;
                    byte[] peekBuffer = new byte[10000];
                    byte[] received = null;
                    try
                    {
                        toRead = socket.Receive(peekBuffer, SocketFlags.Peek);
                    }
                    catch (SocketException ex)
                    {
                        errorText = string.Format(EncryptedStrings.GetString(844895622), ex.Message);
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                        toRead = 0;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        errorText = string.Format(EncryptedStrings.GetString(844895706), ex.Message);
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                        toRead = 0;
                    }
                    catch (Exception ex)
                    {
                        errorText = string.Format(EncryptedStrings.GetString(844892673), ex.Message);
                        _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                        toRead = 0;
                    }
                    if (toRead > 0)
                    {
                        // Same reading scheme as SelfTest: chunks three times the peeked size,
                        // growing the result until Receive returns 0, then trimming it to the
                        // bytes read.
                        receiveBuffer = new byte[toRead * 3];
                        received = new byte[toRead * 3];
                        try
                        {
                            int readNow = 0;
                            int totalRead = 0;
                            int offset = 0;
                            while ((readNow = socket.Receive(receiveBuffer)) > 0)
                            {
                                totalRead += readNow;
                                Array.Resize(ref received, Math.Max(received.Length, offset + readNow));
                                Array.Copy(receiveBuffer, 0, received, offset, readNow);
                                offset += readNow;
                            }
                            Array.Resize(ref received, totalRead);
                        }
                        catch (SocketException ex)
                        {
                            errorText = string.Format(EncryptedStrings.GetString(844892767), ex.Message);
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                        }
                        catch (ObjectDisposedException ex)
                        {
                            errorText = string.Format(EncryptedStrings.GetString(844892828), ex.Message);
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                        }
                        catch (Exception ex)
                        {
                            errorText = string.Format(EncryptedStrings.GetString(844892868), ex.Message);
                            _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844948313), errorText));
                        }
                    }
                }
            }
            else
            {
                _responseText.Enqueue(EncryptedStrings.GetString(844892959));
            }
            // Only a connected socket is shut down; a failed or never-connected socket is left to
            // the garbage collector.
            if (socket != null && socket.Connected)
            {
                socket.Shutdown(SocketShutdown.Both);
                socket.Close(0);
            }
        }

        /// <summary>
        /// Called only when validation reports an expired license. It sends an empty request with
        /// caching disabled to a URL built from the stored account values and the machine id. Its
        /// three replacements rewrite parts of that URL before it is sent. Whether or not the
        /// request succeeds, it then writes one setting and removes eight others, including the one
        /// Init compares its hash against.
        /// </summary>
        private void ReportExpiredLicense()
        {
            SettingsStore configIO = new SettingsStore();
            string accountRegistrationEmail = configIO.ReadFontName();
            string googleEmail = configIO.ReadColor();
            string machineId = MachineIdentity.GetMachineId();

            string requestUrl = string.Format(EncryptedStrings.GetString(844954559), EncryptedStrings.GetString(844954609), accountRegistrationEmail, machineId, googleEmail);
            StringBuilder urlBuilder = new StringBuilder(requestUrl);
            urlBuilder.Replace(EncryptedStrings.GetString(844945297), EncryptedStrings.GetString(844945280));
            urlBuilder.Replace(EncryptedStrings.GetString(844945396), EncryptedStrings.GetString(844945383));
            urlBuilder.Replace(EncryptedStrings.GetString(844954566), EncryptedStrings.GetString(844945346));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlBuilder.ToString());
            request.Method = EncryptedStrings.GetString(844944404);
            request.ContentLength = 0L;
            request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

            bool requestFailed = false;
            try
            {
                // A WebException only marks the request as failed; the settings below are changed
                // either way.
                request.GetResponse();
            }
            catch (WebException)
            {
                requestFailed = true;
            }

            if (!requestFailed)
            {
                string responseText = string.Empty;
                using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    responseText = reader.ReadToEnd();
                }
            }

            configIO.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
            configIO.RemoveSetting(EncryptedStrings.GetString(844941272));
            configIO.RemoveSetting(EncryptedStrings.GetString(844941263));
            configIO.RemoveSetting(EncryptedStrings.GetString(844940339));
            configIO.RemoveSetting(EncryptedStrings.GetString(844940308));
            configIO.RemoveSetting(EncryptedStrings.GetString(844940324));
            configIO.RemoveSetting(EncryptedStrings.GetString(844943236));
            configIO.RemoveSetting(EncryptedStrings.GetString(844945312));
            configIO.RemoveSetting(EncryptedStrings.GetString(844940291));
        }

        /// <summary>
        /// Sends a raw command string, not an XML envelope, to the resolver's own endpoint and
        /// waits for one receive. Every path returns a PartyRecord holding only a fixed party id,
        /// and each failure logs a message first. With connect false no connection is made, so the
        /// not-connected message is logged.
        /// </summary>
        private PartyRecord SendResolverCommand(string command, bool connect)
        {
            PartyRecord result = new PartyRecord();
            result.SetPartyId(EncryptedStrings.GetString(844942398));
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                if (connect)
                {
                    socket.Connect(_localIP, _resolverPort);
                }
            }
            catch (SocketException e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844904774), e.Message));
                return result;
            }
            catch (ObjectDisposedException e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844904877), e.Message));
                return result;
            }
            catch (Exception e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844904944), e.Message));
                return result;
            }

            if (socket.Connected)
            {
                byte[] commandBytes = Encoding.UTF8.GetBytes(command);
                try
                {
                    socket.Send(commandBytes);
                }
                catch (SocketException e)
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844904918), e.Message));
                    return result;
                }
                catch (ObjectDisposedException e)
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844906032), e.Message));
                    return result;
                }
                catch (Exception e)
                {
                    _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844906010), e.Message));
                    return result;
                }
            }
            else
            {
                _responseText.Enqueue(EncryptedStrings.GetString(844906111));
                return result;
            }

            byte[] responseBuffer = new byte[10240];
            try
            {
                // The listener sends nothing back for the stop string; this receive returns when
                // the listener thread closes the connection, which keeps the caller waiting until
                // then.
                socket.Receive(responseBuffer);
            }
            catch (SocketException e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844906052), e.Message));
                return result;
            }
            catch (ObjectDisposedException e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844906150), e.Message));
                return result;
            }
            catch (Exception e)
            {
                _responseText.Enqueue(string.Format(EncryptedStrings.GetString(844906120), e.Message));
                return result;
            }
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();

            return result;
        }

        /// <summary>
        /// Null or empty input returns an empty string; otherwise every match of the lookup pattern
        /// is removed. The regex is compiled again on each call.
        /// </summary>
        public string RemoveInvalidXMLChars(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            Regex invalidChars = new Regex(EncryptedStrings.GetString(844903806), RegexOptions.Compiled);
            return invalidChars.Replace(text, string.Empty);
        }

        /// <summary>
        /// Picks the address to bind and contact from the selected connection. With the attach flag
        /// on it uses GetStringValue, otherwise GetTextByKey. The display always shows the
        /// GetTextByKey address with the port from settings.
        /// </summary>
        private void SetServerIPAndPort()
        {
            SettingsStore configIO = new SettingsStore();
            CacheRepository cacheRepository = new CacheRepository();
            string connectionName = cacheRepository.ReadSelectedKey();
            bool attachResolver = configIO.ReadLockFlagDefaultOn();
            if (attachResolver)
            {
                _localIP = cacheRepository.GetStringValue(connectionName);
            }
            else
            {
                _localIP = cacheRepository.GetTextByKey(connectionName);
            }
            _resolverPort = configIO.ReadLimitOrMinusOne();
            CurrentIPAddressPort = string.Format(EncryptedStrings.GetString(844955549), cacheRepository.GetTextByKey(connectionName), _resolverPort.ToString());
            SelectedConnectionName = connectionName;
        }

        /// <summary>
        /// Does nothing unless the attach flag is on. It then picks a free port above the
        /// configured base when ReadVisibleFlag is set, or above 50000 otherwise, and saves that
        /// port's text in settings.
        /// </summary>
        private void ReserveResolverPort()
        {
            SettingsStore configIO = new SettingsStore();
            if (configIO.ReadLockFlagDefaultOn())
            {
                bool useConfiguredPort = configIO.ReadVisibleFlag();
                string portText = string.Empty;
                if (useConfiguredPort)
                {
                    int basePort = configIO.ReadIntOrMinusOne();
                    int nextPort = GetNextPortNumber(basePort);
                    portText = nextPort.ToString();
                }
                else
                {
                    portText = GetNextPortNumber().ToString();
                }
                configIO.SaveSetting(EncryptedStrings.GetString(844955552), portText);
            }
        }

        public int GetNextPortNumber()
        {
            // The default base of 50000 makes 50001 the first candidate.
            return GetNextPortNumber(50000);
        }

        /// <summary>
        /// Records every active TCP listener port above the base, then returns the lowest port
        /// above the base that is not recorded, and records it too. For example, with base 50000
        /// and listeners on 50001 and 50002 the call returns 50003, and a second call returns
        /// 50004. A base of -1 makes 0 the first candidate.
        /// </summary>
        public int GetNextPortNumber(int basePortnumber)
        {
            int nextPort = 0;
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] listeners = properties.GetActiveTcpListeners();
            for (int index = 0; index < listeners.Count(); index++)
            {
                if (listeners[index].Port > basePortnumber)
                {
                    _usedEphermalPorts.TryAdd(listeners[index].Port, listeners[index].Port.ToString());
                }
            }
            int candidate = basePortnumber + 1;
            while (true)
            {
                if (!_usedEphermalPorts.ContainsKey(candidate))
                {
                    nextPort = candidate;
                    _usedEphermalPorts.TryAdd(candidate, candidate.ToString());
                    break;
                }
                candidate++;
            }
            return nextPort;
        }

        /// <summary>
        /// Writes the given value under the same setting key that StartBackgroundListener sets once
        /// listening begins.
        /// </summary>
        private void SetNoResolverPropertyFlush(string value)
        {
            SettingsStore configIO = new SettingsStore();
            configIO.SaveSetting(EncryptedStrings.GetString(844935326), value);
        }

        /// <summary>
        /// Sets _isStopped before stopping the timer so that a callback already queued returns
        /// without touching it. Then it disposes the timer, writes the shutdown value to the
        /// listener setting, stops the cache refresh timer and closes the mutex.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _isStopped = true;
            if (_statusTextUpdateTimer != null)
            {
                _statusTextUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _statusTextUpdateTimer.Dispose();
                _statusTextUpdateTimer = null;
            }
            SettingsStore configIO = new SettingsStore();
            configIO.SaveSetting(EncryptedStrings.GetString(844935326), EncryptedStrings.GetString(844923266));
            if (LicenseCacheService.GetInstance() != null)
            {
                LicenseCacheService.GetInstance().StopRefreshTimer();
            }
            _eventswriteLock.Close();
        }

        /// <summary>
        /// Returns the text of the first element with this name anywhere below the given element.
        /// First throws InvalidOperationException when there is none, and a name without a
        /// namespace does not match elements that have one.
        /// </summary>
        private static string GetElementValue(XElement element, string name)
        {
            return (string)(from item in element.Descendants(name) select item).First();
        }
        #endregion

        /// <summary>
        /// Adds the holder's text to the status queue, so it appears on the next timer tick like
        /// any other status line.
        /// </summary>
        [Metadata("Message3", TargetType = typeof(TextHolder))]
        public void ShowSavedNickName(TextHolder textObject)
        {
            _responseText.Enqueue(textObject.Text);
        }
    }
}
