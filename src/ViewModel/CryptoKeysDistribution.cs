/*
 * Runs a key-distribution screen built on a shared ECDH key pair. It generates the local public
 * key, lets a non-key-master send that key to one chosen contact, and lets the key master decrypt
 * contacts' queued public keys, derive a shared key with each and send the admin key and IV
 * encrypted under it. Status text from every thread goes into _displayQ, which a 100 ms timer
 * drains into the ever-growing DisplayText, while a second timer relays DisplayMessageQueue
 * entries into _displayQ. Init must succeed before sending, since SendDistributionMsg needs the
 * admin key that Init loads. Each send runs on its own thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    /// <summary>
    /// View model holding the key/IV state, the UI flags and the send logic for key distribution.
    /// From ViewModelBase it takes DisplayName and the Dispose(bool) that it overrides at the end.
    /// </summary>
    public class CryptoKeysDistribution : ViewModelBase
    {
        #region Private Members

        private AesKeyAndIV _securePackage;
        private AesCipher _cryptography;
        private Timer _displayTimer;
        /// <summary>
        /// Created stopped. It is started only by Change calls in the exchange handler and in the
        /// IsKeyMaster setter, and from then on it relays DisplayMessageQueue entries into
        /// _displayQ.
        /// </summary>
        private Timer _errorTimer;
        /// <summary>
        /// The single channel for all status text. The UI handlers, the send threads and the error
        /// timer enqueue into it, and only HandleDisplayTimerTick dequeues, so it has to be a
        /// concurrent queue.
        /// </summary>
        private ConcurrentQueue<string> _displayQ;
        /// <summary>
        /// Long-lived cache used for the stored admin key and IV lookups in the distribute and
        /// exchange handlers. Other methods build their own RowCache instead.
        /// </summary>
        private RowCache _rowCache;

        /// <summary>
        /// Set first in Dispose, so timer callbacks already queued on the thread pool return
        /// without touching the timers.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Guards the one-time configuration, license and contact load in Init. It is reset to
        /// false on failure so that the next Init call repeats the load.
        /// </summary>
        private bool _isInited = false;

        /// <summary>
        /// Captured once here so the send threads can reach its Dispatcher when they change the
        /// mouse cursor.
        /// </summary>
        private Window _mainWindow;

        /// <summary>
        /// Raw local ECDH public key, set by GeneratePublicKeyButtonClicked. Both send handlers
        /// hex-encode it and encrypt it under the admin key.
        /// </summary>
        private byte[] _publicKeyBytes;
        /// <summary>
        /// Decrypted admin key loaded by Init. SendDistributionMsg refuses to use it unless it is
        /// exactly 32 bytes.
        /// </summary>
        private byte[] _adminKeyBytes;
        private int _selectedContactIndex;
        private string _rxDocument;
        /// <summary>
        /// Only grows: the DisplayText setter appends to it and nothing in this class clears it.
        /// </summary>
        private string _displayText;
        /// <summary>
        /// Plain hex of the local public key. It stays empty until a key is generated, and both
        /// send handlers stop early while it is empty or blank.
        /// </summary>
        private string _adminPublicKey = string.Empty;
        private string _selectedContactName = null;
        private string _dataIvString;
        private string _adminIvString;
        private string _dataKeyString;
        private string _adminKeyString;
        /// <summary>
        /// Null until Init loads at least one nickname, because the Contacts setter ignores empty
        /// lists.
        /// </summary>
        private List<string> _contactNickNames;
        /// <summary>
        /// Contacts taken from the WorkQueue, keyed by container name, so a contact queued twice is
        /// decrypted and kept only once. Nothing here removes entries, so each later distribute
        /// click sends to every contact gathered so far.
        /// </summary>
        private ConcurrentDictionary<string, SigningKeyInfo> _contacts;
        private FlowDocument _rxFlowDocument;

        /// <summary>
        /// Becomes true once a public key is generated. Until then the IsKeyMaster setter hides all
        /// three action controls.
        /// </summary>
        private bool _registered = false;
        private bool _isKeyMaster = false;
        /// <summary>
        /// Bound UI flags. Each one is changed only through its property, so bindings always get a
        /// change notification.
        /// </summary>
        private bool _isGeneratePublicKeyEnabled = false;
        private bool _isAdminKeyReadOnly = false;
        private bool _isAdminIVReadOnly = false;
        private bool _isDataKeyReadOnly = false;
        private bool _isDataIVReadOnly = false;
        private bool _isSelectKeyMasterComboVisisble = false;
        private bool _isDistributeVisible = false;
        private bool _isExchangePKVisible = false;
        private bool _isListenerRegistered = false;
        private bool _isKeyMasterCheckBoxEnabled = false;

        // 
        // Commands
        // 

        private RelayCommand _distributeKeyIvCommand;
        /// <summary>
        /// These backing fields are not assigned in this class, so the command getters fall back to
        /// building a new RelayCommand.
        /// </summary>
        private RelayCommand _generatePublicKeyCommand;
        private RelayCommand _exchangePKCommand;

        private PropertyChangeWatcher<CryptoKeysDistribution> _objectStateObservable;

        #endregion

        //
        // Events
        // 

        #region Public Events

        public event EventHandler _distributeKeyIvButtonHandler;

        /// <summary>
        /// The three events are raised through the command properties. The constructor subscribes
        /// this class's own handler to each one, and any handler added from outside runs on the
        /// same click.
        /// </summary>
        public event EventHandler _generatePublicKeyButtonHandler;

        public event EventHandler _exchangePKButtonHandler;

        #endregion

        //
        // Constructor(s)
        // 

        #region Constructors

        public CryptoKeysDistribution()
        {
            // DisplayName is set before the design-mode check, so the designer still gets a title.
            base.DisplayName = EncryptedStrings.GetString(844952908);

            // In the designer the constructor stops here and leaves the queue, timers, contacts
            // and handlers null. Init and the commands therefore work only at run time.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }

            this._contacts = new ConcurrentDictionary<string, SigningKeyInfo>();
            this._objectStateObservable = new PropertyChangeWatcher<CryptoKeysDistribution>(this);
            this._rowCache = new RowCache();

            // Key-master handler. It decrypts the contacts' queued public keys with the stored
            // admin key, then for each contact derives an ECDH shared key and sends the admin key
            // and IV encrypted under it, together with the local public key. The wait cursor set
            // here is cleared on the early returns; otherwise the send threads put it back.
            this._distributeKeyIvButtonHandler += (s, e) =>
            {
                #region Distribute Key/IV Button Handler Method Body
                Mouse.OverrideCursor = Cursors.Wait;

                AesCipher crypt = new AesCipher();
                RowCache rowCache = new RowCache();

                AesKeyAndIV sp;

                // Both stored values are encrypted with the SeedGenerator key material and must be
                // decrypted before use. The IV is only decrypted later, after the contact and key
                // checks have passed.
                string storedAdminKeyString = this._rowCache.Find(EncryptedStrings.GetString(844953238));
                string storedAdminIvString = this._rowCache.Find(EncryptedStrings.GetString(844953266));

                string decAdminKeyString = crypt.DecryptString(storedAdminKeyString, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());

                // sp keeps the admin key for the whole handler and only its IV changes, because
                // each contact's public key was encrypted with that contact's own IV.
                sp = new AesKeyAndIV();
                sp.SetKey(ParseHexBytes(decAdminKeyString));

                // Select and notify all sending contacts
                string tempKeyString = string.Empty;
                string publicKeyString = string.Empty;
                // Drains the shared WorkQueue completely. Contacts collected on earlier clicks
                // stay in _contacts and are sent to again below.
                while (LazyInstance<WorkQueue>.GetInstance().GetCount() > 0)
                {
                    SigningKeyInfo c = LazyInstance<WorkQueue>.GetInstance().Dequeue();
                    // A container name already in _contacts is skipped without any message. The
                    // else branch runs only when another thread adds the same name between this
                    // check and TryAdd.
                    if (!this._contacts.ContainsKey(c.GetContainerName()))
                    {
                        if (this._contacts.TryAdd(c.GetContainerName(), c))
                        {
                            // The contact's provider name carries, as hex, the IV its public key
                            // was encrypted with.
                            sp.SetIV(ParseHexBytes(c.GetProviderName()));
                            tempKeyString = crypt.DecryptString(c.PublicKey, sp);
                            // Splits the hex into byte pairs for display: a space is inserted
                            // before every even index except 0, so "a1b2c3" becomes "a1 b2 c3".
                            publicKeyString = new string(tempKeyString.Select((x, i) => (i <= 0 || i % 2 != 0) ? new[] { x } : new[] { ' ', x }).SelectMany(x => x).ToArray());
                            string displayStr = string.Format(EncryptedStrings.GetString(844951493), c.GetContainerName(), publicKeyString);
                            this._displayQ.Enqueue(displayStr);
                        }
                        else
                        {
                            this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844950585), c.GetContainerName()));
                        }
                    }
                }

                // Check for enough contacts have been added
                if (this._contacts.Count < 1)
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844950639));
                    Mouse.OverrideCursor = null;
                    return;
                }

                // Check that PK has been generated
                if (string.IsNullOrEmpty(this._adminPublicKey))
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844950602));
                    Mouse.OverrideCursor = null;
                    return;
                }

                // Get all the key I/V values
                string dataIvString = crypt.DecryptString(rowCache.Find(EncryptedStrings.GetString(844953442)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                string adminIvString = crypt.DecryptString(rowCache.Find(EncryptedStrings.GetString(844953528)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                string adminKeyString = crypt.DecryptString(rowCache.Find(EncryptedStrings.GetString(844953423)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                string dataKeyString = crypt.DecryptString(rowCache.Find(EncryptedStrings.GetString(844953436)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                string distroMessage = string.Format(EncryptedStrings.GetString(844950675), adminIvString, adminKeyString);
                this._displayQ.Enqueue(distroMessage);

                // The admin IV is decrypted only now and set on sp, so the local public key is
                // encrypted under the admin key and IV together.
                string decAdminIvString = crypt.DecryptString(storedAdminIvString, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                sp.SetIV(ParseHexBytes(decAdminIvString));

                // Encrypt the local public key
                string publicKeyText = GetPlainHexString(this._publicKeyBytes);
                string encryptedPublicKey = crypt.EncryptString(publicKeyText, sp);

                SettingsStore settings = new SettingsStore();
                settings.ReadLockFlagDefaultOn();

                this._displayQ.Enqueue(EncryptedStrings.GetString(844950758));

                rowCache.GetMode();

                // Encrypt key/IV strings with a key derived from B's public key
                foreach (KeyValuePair<string, SigningKeyInfo> c in this._contacts)
                {
                    // Generate network IV
                    AesKeyAndIV networkSP = new AesKeyAndIV();
                    // A new random IV is generated for each contact. The random bytes are written
                    // into the array returned by GetIV, and sentIv2 renders GetIV as spaced hex
                    // for the message.
                    RNGCryptoServiceProvider cspRNG = new RNGCryptoServiceProvider();
                    cspRNG.GetBytes(networkSP.GetIV());
                    string sentIv2 = GetHexString(networkSP.GetIV());

                    // Get contacts public key and decrypt it
                    sp.SetIV(ParseHexBytes(c.Value.GetProviderName()));
                    string decRemotePublicKeyString = crypt.DecryptString(c.Value.PublicKey, sp);
                    byte[] decRemotePublicKeyBytes = ParseHexBytes(decRemotePublicKeyString);

                    // Derive the shared key
                    byte[] sharedKeyBytes = LazyHolder<EcdhKeyExchange>.GetInstance().DeriveSharedKey(decRemotePublicKeyBytes);

                    // Display data
                    string dataToEncrypt = string.Format(EncryptedStrings.GetString(844950725), GetHexString(decRemotePublicKeyBytes), GetHexString(sharedKeyBytes));
                    this._displayQ.Enqueue(dataToEncrypt);

                    networkSP.SetKey(sharedKeyBytes);

                    // Encode local key/IV
                    crypt.EncryptString(dataIvString, networkSP);
                    crypt.EncryptString(dataKeyString, networkSP);
                    // Only the admin key and admin IV results are kept and placed in the message.
                    string encAdminKeyString = crypt.EncryptString(adminKeyString, networkSP);
                    string encAdminIvString = crypt.EncryptString(adminIvString, networkSP);

                    // The message carries the admin-encrypted local public key, the admin IV as
                    // decrypted from storage, the network IV, and the admin key and IV encrypted
                    // under the shared key.
                    var xel = new XElement(EncryptedStrings.GetString(844950817),
                                new XElement(EncryptedStrings.GetString(844950807), encryptedPublicKey),
                                new XElement(EncryptedStrings.GetString(844950798), decAdminIvString),
                                new XElement(EncryptedStrings.GetString(844950883), sentIv2),
                                new XElement(EncryptedStrings.GetString(844952937), encAdminKeyString),
                                new XElement(EncryptedStrings.GetString(844952926), encAdminIvString));

                    // The element is serialized, parsed back and its root attributes removed; the
                    // result gives the text placed in the payload.
                    XElement testXel = XElement.Parse(xel.ToString());
                    testXel.RemoveAttributes();

                    string distMessage = testXel.ToString();

                    // Build sending package
                    CallRecord distMSGPackage = new CallRecord();
                    distMSGPackage.SetChannelId(encryptedPublicKey);
                    distMSGPackage.SetSessionId(EncryptedStrings.GetString(844951371));
                    distMSGPackage.BPartyNickName = c.Value.GetContainerName();
                    distMSGPackage.APartyNickName = EncryptedStrings.GetString(844950871);
                    distMSGPackage.SetPayload(distMessage);
                    distMSGPackage.SetRequestContents(EncryptedStrings.GetString(844942367));
                    distMSGPackage.SetStatusCode(EncryptedStrings.GetString(844942359));
                    // Records the contact's IV that is currently on sp, rendered as spaced hex.
                    distMSGPackage.SetInitVector(GetHexString(sp.GetIV()));

                    // Each contact gets its own send thread and the handler does not wait for it,
                    // so sends to several contacts can overlap and finish in any order.
                    Thread sendThread = new System.Threading.Thread(new ParameterizedThreadStart(SendDistributionMsg));
                    sendThread.Start(distMSGPackage);

                    // Zeroes the array returned by sp.GetIV(), after its value has already been
                    // copied into the package as hex.
                    Array.Clear(sp.GetIV(), 0, sp.GetIV().Length);
                }

                // All four values are re-encrypted with the SeedGenerator key material and written
                // back, followed by one more entry with a fixed value.
                string encryptedDataIV = crypt.EncryptString(dataIvString, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                string encryptedDataKey = crypt.EncryptString(dataKeyString, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                string encryptedAdminKey = crypt.EncryptString(adminKeyString, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                string encryptedAdminIV = crypt.EncryptString(adminIvString, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());

                rowCache.Upsert(EncryptedStrings.GetString(844953164), encryptedDataIV);
                rowCache.Upsert(EncryptedStrings.GetString(844953266), encryptedDataKey);
                rowCache.Upsert(EncryptedStrings.GetString(844953249), encryptedAdminKey);
                rowCache.Upsert(EncryptedStrings.GetString(844953238), encryptedAdminIV);
                rowCache.Upsert(EncryptedStrings.GetString(844953308), EncryptedStrings.GetString(844924661));

                // Update display
                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844950875)));
                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844950953)));
                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844950994)));
                return;
                #endregion
            };

            this._generatePublicKeyButtonHandler += new EventHandler(GeneratePublicKeyButtonClicked);

            // Non-key-master handler. It requires a generated local key, a selected contact and a
            // matching subscriber record. It then sends this side's nickname, its public key
            // encrypted under the admin key and IV, and that IV to the selected contact.
            this._exchangePKButtonHandler += (s, e) =>
            {
                #region ExchangePKButton Method Body

                if (String.IsNullOrWhiteSpace(this._adminPublicKey))
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844951210));

                    return;
                }

                if (String.IsNullOrWhiteSpace(this.SelectedContactName))
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844951266));

                    return;
                }

                SubscriberDatabase cData = new SubscriberDatabase();
                UserProfile c = cData.FindSubscriber(this.SelectedContactName);

                if (c == null)
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844951355));

                    return;
                }

                // The local nickname from the cache becomes both the A-party name and an element
                // of the message.
                CacheReader cacheReader = new CacheReader();
                cacheReader.Load();
                string schemaName = cacheReader.GetNickName();

                RowCache rowCache = new RowCache();
                // The mode string is reused as the message's channel id.
                string mode = rowCache.GetMode();

                new XmlMessageBuilder();

                AesCipher crypt = new AesCipher();
                AesKeyAndIV securePackage = new AesKeyAndIV();

                // Same admin key and IV lookups as the distribute handler, read through the
                // long-lived _rowCache.
                string decAdminKeyString = crypt.DecryptString(this._rowCache.Find(EncryptedStrings.GetString(844953238)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                string decAdminIvString = crypt.DecryptString(this._rowCache.Find(EncryptedStrings.GetString(844953266)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());

                securePackage.SetKey(ParseHexBytes(decAdminKeyString));
                securePackage.SetIV(ParseHexBytes(decAdminIvString));

                string publicKeyText = GetPlainHexString(this._publicKeyBytes);
                string encPublicKey = crypt.EncryptString(publicKeyText, securePackage);
                string ivString = GetHexString(securePackage.GetIV());

                var xel = new XElement(EncryptedStrings.GetString(844951420),
                            new XElement(EncryptedStrings.GetString(844951394), schemaName),
                            new XElement(EncryptedStrings.GetString(844955184), encPublicKey),
                            new XElement(EncryptedStrings.GetString(844951385), ivString));

                XElement testXel = XElement.Parse(xel.ToString());
                testXel.RemoveAttributes();

                string distMessage = testXel.ToString();

                CallRecord distMSGPackage = new CallRecord();
                distMSGPackage.SetChannelId(mode);
                distMSGPackage.SetSessionId(EncryptedStrings.GetString(844951371));
                distMSGPackage.BPartyNickName = this.SelectedContactName;
                distMSGPackage.APartyNickName = schemaName;
                distMSGPackage.SetPayload(distMessage);
                distMSGPackage.SetRequestContents(EncryptedStrings.GetString(844942662));
                distMSGPackage.SetStatusCode(EncryptedStrings.GetString(844942359));
                distMSGPackage.SetInitVector(ivString);

                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844951485), this.SelectedContactName, encPublicKey));
                this._displayQ.Enqueue(EncryptedStrings.GetString(844951451));

                Thread sendMessageThread = new Thread(new ParameterizedThreadStart(SendDistributionMsg));
                sendMessageThread.Start(distMSGPackage);

                // Starts relaying DisplayMessageQueue after 1.4 s and then every 140 ms, so
                // entries added there after the send appear in the output.
                this._errorTimer.Change(1400, 140);
                return;
                #endregion
            };

            this._mainWindow = Application.Current.MainWindow;
            this._displayQ = new ConcurrentQueue<string>();
            // Created without a due time, then started with a 100 ms due time and period.
            // HandleDisplayTimerTick does the draining.
            this._displayTimer = new Timer(HandleDisplayTimerTick);
            this._displayTimer.Change(100, 100);

            _displayText = string.Empty;
            // Built with only a callback, so it stays stopped until a Change call. Each tick
            // copies the field to a local, so Dispose nulling the field mid-tick causes no null
            // reference. The tick stops its own timer while it moves every pending
            // DisplayMessageQueue entry into _displayQ, then restarts at 140 ms.
            this._errorTimer = new Timer((o) =>
            {
                Timer errorTimer = this._errorTimer;
                if (_isDisposed || errorTimer == null)
                    return;

                try
                {
                    errorTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    while (LazyInstance<DisplayMessageQueue>.GetInstance().GetCount() > 0)
                    {
                        this._displayQ.Enqueue(LazyInstance<DisplayMessageQueue>.GetInstance().Dequeue());
                    }
                    errorTimer.Change(140, 140);
                }
                catch (ObjectDisposedException)
                {
                    // Dispose stopped the timer while the queue was being drained
                }
            });

            _selectedContactIndex = 0;
            _isDisposed = false;
            _isInited = false;

            this._securePackage = new AesKeyAndIV();
            this._cryptography = new AesCipher();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks the row cache flags, then on the first successful pass only loads the admin key,
        /// validates the settings and the license, and loads the contact list. A blank setting or a
        /// failed license sets error, and error resets _isInited so that a later call retries. Init
        /// must run after the constructor, because it writes to _displayQ and, through IsKeyMaster,
        /// to _errorTimer.
        /// </summary>
        public void Init()
        {
            this._registered = false;
            // Assigning IsKeyMaster runs its setter. With _registered now false, the setter hides
            // all action controls and stops the error timer.
            IsKeyMaster = false;

            #region Load Configuration
            bool error = false;

            RowCache rowCache = new RowCache();

            // isAdmin only decides whether the key-master check box is enabled. If isVerified is
            // false, Init stops entirely.
            bool isAdmin = rowCache.IsVisible();
            bool isVerified = rowCache.IsReadOnly();

            if (!isVerified)
            {
                // Leaves the listener and key generation disabled; nothing else in Init runs on
                // this path.
                this._displayQ.Enqueue(EncryptedStrings.GetString(844952995));

                _isInited = false;
                IsListenerRegistered = false;
                IsGeneratePublicKeyEnabled = false;
                return;
            }

            if (!isAdmin)
            {
                this._displayQ.Enqueue(EncryptedStrings.GetString(844950059));
                IsKeyMasterCheckBoxEnabled = false;
            }
            else
            {
                IsKeyMasterCheckBoxEnabled = true;
            }

            IsListenerRegistered = true;
            IsGeneratePublicKeyEnabled = true;
            // Everything below runs once per successful initialisation. Later calls only refresh
            // the flags above.
            if (!_isInited)
            {
                _isInited = true;

                AesCipher crypt = new AesCipher();

                // Loads the decrypted admin key for SendDistributionMsg, which rejects it unless
                // it is 32 bytes.
                string adminKeyString = rowCache.Find(EncryptedStrings.GetString(844953249));
                string decAdminKeyString = crypt.DecryptString(adminKeyString, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                _adminKeyBytes = ParseHexBytes(decAdminKeyString);

                SettingsStore settings = new SettingsStore();

                // A false or blank setting sets error but does not stop the remaining reads. If
                // any read failed, the license check below is skipped.
                error = !settings.ReadLockFlag();

                string prefix = settings.ReadFontName().Trim();
                if (string.IsNullOrEmpty(prefix))
                {
                    error = true;
                }

                string uri = settings.ReadColor().Trim();
                if (string.IsNullOrEmpty(uri))
                {
                    error = true;
                }

                string smqp = settings.ReadUnitName().Trim();
                if (string.IsNullOrEmpty(smqp))
                {
                    error = true;
                }

                string companyName = settings.ReadHeader();
                if (string.IsNullOrEmpty(companyName))
                {
                    error = true;
                }

                // The prefix setting is URL-unescaped when present; if it is missing, that also
                // counts as an error.
                string xml = settings.ReadPrefix();
                if (!string.IsNullOrEmpty(xml))
                {
                    xml = Uri.UnescapeDataString(xml);
                }

                else
                {
                    error = true;
                }

                if (!error)
                {
                    string id = MachineIdentity.GetMachineId();

                    xml = xml.Replace(EncryptedStrings.GetString(844945243), string.Empty);
                    xml = xml.Replace(EncryptedStrings.GetString(844945235), string.Empty);

                    settings.ReadLabel();

                    IRecordProvider provider = this.GetService<IRecordProvider>();
                    // The license request carries the unit name. LicenseActivation also receives
                    // the font-name setting, the header as UTF-8 bytes, the machine id and the
                    // colour setting.
                    LicenseRequest request = provider.CreateLicenseRequest();
                    request.SetUnitName(smqp);

                    byte[] data2 = Encoding.UTF8.GetBytes(companyName);
                    LicenseActivation licensing = new LicenseActivation(request, prefix, data2, id, uri);

                    if (!licensing.Validate())
                    {
                        // On a failed validation, the name of the returned status enum value is
                        // formatted into the message.
                        DALTEDOR.Desktop.PrivateMessenger.Licensing.LICENSE_STATUS ls = licensing.GetStatus();
                        string message = string.Format(EncryptedStrings.GetString(844950177), Enum.GetName(typeof(DALTEDOR.Desktop.PrivateMessenger.Licensing.LICENSE_STATUS), ls));
                        this._displayQ.Enqueue(message);
                        error = true;
                    }
                    else
                    {
                        string machineId = MachineIdentity.GetMachineId();
                        HexHashUtil hasher = new HexHashUtil();
                        // Hashes the machine id and the colour setting together and compares the
                        // result with a stored setting. A mismatch returns at once, before the
                        // error block at the end runs.
                        string myCheckString = hasher.HashText(string.Format(EncryptedStrings.GetString(844953986), machineId, uri), false);
                        string licCheckString = settings.GetSettingText(EncryptedStrings.GetString(844940291));
                        if (licCheckString != myCheckString)
                        {
                            error = true;
                            this._displayQ.Enqueue(EncryptedStrings.GetString(844950150));
                            this._displayQ.Enqueue(EncryptedStrings.GetString(844950264));
                            return;
                        }
                        this._displayQ.Enqueue(EncryptedStrings.GetString(844952154));

                        SubscriberDatabase cManager = new SubscriberDatabase();
                        cManager.Refresh();

                        // Builds the nickname list from the distinct non-empty values of one
                        // column. If the result is empty, the Contacts setter keeps the previous
                        // list.
                        if (cManager.GetTableCopy().Rows.Count > 0)
                        {
                            this.Contacts = (from a in cManager.GetTableCopy().AsEnumerable()
                                             where !String.IsNullOrEmpty(a.Field<string>(EncryptedStrings.GetString(844948621)))
                                             select a.Field<string>(EncryptedStrings.GetString(844948621))).Distinct().ToList();

                            // A count of 1 and all other counts use different message templates.
                            if (Contacts.Count == 1)
                            {
                                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844950297), Contacts.Count.ToString()));
                            }
                            else
                            {
                                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844950367), Contacts.Count.ToString()));
                            }

                            foreach (string s in Contacts)
                            {
                                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844950431), s));
                            }
                            IsListenerRegistered = true;
                        }
                        else
                        {
                            this._displayQ.Enqueue(EncryptedStrings.GetString(844950402));
                            IsListenerRegistered = false;
                        }

                    }
                }
                #endregion

                // Resets _isInited so the next Init repeats the load, and restarts the display
                // timer so the error text gets shown.
                if (error)
                {
                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844952197)));
                    _isInited = false;
                    IsListenerRegistered = false;
                    this._displayTimer.Change(100, 100);

                }

            }
        }

        //
        // Properties - Start
        // 

        public bool IsKeyMaster
        {
            // Makes all four key/IV fields editable only for the key master, and picks the visible
            // controls from _registered and the new value. When not registered, all three controls
            // are hidden. A registered key master sees only distribute; a registered non-master
            // sees the key-master combo and exchange. Key-master mode also starts the error timer
            // and lists the contacts' public keys in their stored encrypted form; leaving
            // key-master mode stops that timer.
            set
            {
                _isKeyMaster = value;

                this.IsAdminIVReadOnly = !_isKeyMaster;
                this.IsAdminKeyReadOnly = !_isKeyMaster;
                this.IsDataIVReadOnly = !_isKeyMaster;
                this.IsDataKeyReadOnly = !_isKeyMaster;

                if (!_registered)
                {
                    this.IsSelectKeyMasterComboVisisble = false;
                    IsExchangePKVisible = false;
                    this.IsDistributeVisible = false;
                }
                else
                {
                    if (_isKeyMaster)
                    {
                        this.IsDistributeVisible = true;
                        this.IsSelectKeyMasterComboVisisble = false;
                        IsExchangePKVisible = false;
                    }
                    else
                    {
                        this.IsDistributeVisible = false;
                        this.IsSelectKeyMasterComboVisisble = true;
                        IsExchangePKVisible = true;
                    }
                }

                if (_isKeyMaster)
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844949622));
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844949590));
                    _errorTimer.Change(1400, 140);

                    foreach (KeyValuePair<string, SigningKeyInfo> contact in _contacts)
                    {
                        string displayStr = string.Format(EncryptedStrings.GetString(844949745), contact.Value.PublicKey);
                        this._displayQ.Enqueue(displayStr);
                    }
                }
                else
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844949733));
                    _errorTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }


                OnPropertyChanged("IsKeyMaster");
            }
            get { return this._isKeyMaster; }
        }

        public List<string> Contacts
        {
            get { return this._contactNickNames; }
            // Ignores an empty list and keeps the old one. A non-empty list also resets the
            // selection to index 0. A null value throws, because Count is read first.
            set
            {
                if (value.Count > 0)
                {
                    this._contactNickNames = value;
                    OnPropertyChanged("Contacts");
                    this.SelectedContactIndex = 0;
                }
            }
        }

        public int SelectedContactIndex
        {
            get { return this._selectedContactIndex; }
            set
            {
                this._selectedContactIndex = value;
                OnPropertyChanged("SelectedContactIndex");
            }
        }
        public string SelectedContactName
        {
            get
            {
                return this._selectedContactName;
            }
            // Notifies only on a real change, so setting the same name twice raises no event.
            set
            {
                if (this._selectedContactName == value)
                {
                    return;
                }
                this._selectedContactName = value;
                OnPropertyChanged("SelectedContactName");
            }
        }

        //
        // Properties - End
        //

        public bool IsGeneratePublicKeyEnabled
        {
            set
            {
                this._isGeneratePublicKeyEnabled = value;
                OnPropertyChanged("IsGeneratePublicKeyEnabled");
            }
            get { return this._isGeneratePublicKeyEnabled; }
        }


        public bool IsKeyMasterCheckBoxEnabled
        {
            set
            {
                this._isKeyMasterCheckBoxEnabled = value;
                OnPropertyChanged("IsKeyMasterCheckBoxEnabled");
            }
            get { return this._isKeyMasterCheckBoxEnabled; }
        }

        public bool IsAdminIVReadOnly
        {
            set
            {
                this._isAdminIVReadOnly = value;
                OnPropertyChanged("IsAdminIVReadOnly");
            }
            get { return this._isAdminIVReadOnly; }
        }

        public bool IsDataIVReadOnly
        {
            set
            {
                this._isDataIVReadOnly = value;
                OnPropertyChanged("IsDataIVReadOnly");
            }
            get { return this._isDataIVReadOnly; }
        }

        public bool IsAdminKeyReadOnly
        {
            set
            {
                this._isAdminKeyReadOnly = value;
                OnPropertyChanged("IsAdminKeyReadOnly");
            }
            get { return this._isAdminKeyReadOnly; }
        }

        public bool IsDataKeyReadOnly
        {
            set
            {
                this._isDataKeyReadOnly = value;
                OnPropertyChanged("IsDataKeyReadOnly");
            }
            get { return this._isDataKeyReadOnly; }
        }

        public bool IsSelectKeyMasterComboVisisble
        {
            set
            {
                this._isSelectKeyMasterComboVisisble = value;
                OnPropertyChanged(EncryptedStrings.GetString(844949970));
            }
            get { return this._isSelectKeyMasterComboVisisble; }
        }
        public bool IsDistributeVisible
        {
            set
            {
                this._isDistributeVisible = value;
                OnPropertyChanged("IsDistributeVisible");
            }
            get { return this._isDistributeVisible; }
        }

        public bool IsExchangePKVisible
        {
            set
            {
                this._isExchangePKVisible = value;
                OnPropertyChanged(EncryptedStrings.GetString(844951059));
            }
            get { return this._isExchangePKVisible; }
        }

        public bool IsListenerRegistered
        {
            set
            {
                this._isListenerRegistered = value;
                OnPropertyChanged(EncryptedStrings.GetString(844951157));
            }
            get { return this._isListenerRegistered; }
        }

        //
        // Input Validation - Start
        //

        public string AdminIV
        {
            get
            {
                return this._adminIvString;
            }
            set
            {
                this._adminIvString = value;
                OnPropertyChanged("AdminIV");
            }
        }

        public string DataIV
        {
            get
            {
                return this._dataIvString;
            }
            set
            {
                this._dataIvString = value;
                OnPropertyChanged("DataIV");
            }
        }

        public string AdminKey
        {
            get
            {
                return this._adminKeyString;
            }
            set
            {
                this._adminKeyString = value;
                OnPropertyChanged("AdminKey");
            }
        }

        public string DataKey
        {
            get
            {
                return this._dataKeyString;
            }
            set
            {
                this._dataKeyString = value;
                OnPropertyChanged("DataKey");
            }
        }

        //
        // Input Validation - End
        //

        //Display Output
        public string DisplayText
        {
            // Setting appends rather than replaces. The value and two fixed strings are added to
            // the end, and HandleDisplayTimerTick sets it once per queued message.
            set
            {
                this._displayText += value;
                this._displayText += EncryptedStrings.GetString(844942670);
                this._displayText += EncryptedStrings.GetString(844929298);
                OnPropertyChanged("DisplayText");
            }
            get { return this._displayText; }
        }

        //
        // Display Received Data
        // 

        public string RecvDocument
        {
            set
            {
                // Null or empty values are ignored; any other value is appended with one fixed
                // suffix.
                if (!String.IsNullOrEmpty(value))
                {
                    this._rxDocument += value;
                    this._rxDocument += EncryptedStrings.GetString(844929298);
                    OnPropertyChanged("RecvDocument");
                }

            }
            get { return this._rxDocument; }
        }

        public FlowDocument RxDocument
        {
            get { return this._rxFlowDocument; }
            set
            {
                this._rxFlowDocument = value;
                OnPropertyChanged("RxDocument");
            }
        }

        //
        // Display Output
        // 

        private string GetHexString(byte[] rawData)
        {
            // Writes two lowercase hex digits plus a space per byte, so {0x0a, 0xff} gives "0a ff
            // " with a trailing space. Null or empty input gives an empty string.
            if (rawData == null || rawData.Count() < 1)
            {
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder(rawData.Length * 2);

            foreach (byte b in rawData)
            {
                sb.AppendFormat("{0:x2}", b);
                sb.Append(' ');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same digits without separators, so {0x0a, 0xff} gives "0aff". This is the form
        /// _adminPublicKey holds and the form both send handlers encrypt.
        /// </summary>
        private string GetPlainHexString(byte[] rawData)
        {
            if (rawData == null || rawData.Count() < 1)
            {
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder(rawData.Length * 2);

            foreach (byte b in rawData)
            {
                sb.AppendFormat("{0:x2}", b);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pauses its own timer while draining, so thread-pool ticks cannot overlap and interleave
        /// messages. It then empties _displayQ into DisplayText one entry at a time and restarts at
        /// 100 ms. The local copy and the ObjectDisposedException catch cover Dispose running on
        /// another thread during a tick.
        /// </summary>
        private void HandleDisplayTimerTick(object o)
        {
            Timer displayTimer = this._displayTimer;
            if (_isDisposed || displayTimer == null)
                return;

            try
            {
                displayTimer.Change(Timeout.Infinite, Timeout.Infinite);

                string tempString = string.Empty;
                while (this._displayQ.TryDequeue(out tempString))
                {
                    DisplayText = tempString;
                }
                tempString = null;

                displayTimer.Change(100, 100);
            }
            catch (ObjectDisposedException)
            {
                // Dispose stopped the timer while the queue was being drained
            }
        }

        //
        // Commands 
        // 

        #region RelayCommands

        public ICommand GeneratePublicKeyCommand
        {
            get
            {
                // Each read returns a new RelayCommand that raises
                // _generatePublicKeyButtonHandler.
                return _generatePublicKeyCommand ?? new RelayCommand(x => GeneratePublicKeyWork());
            }
        }

        private void GeneratePublicKeyWork()
        {
            // The event is copied to a local before the null check, so a concurrent unsubscribe
            // cannot empty it between the check and the call.
            EventHandler handler = this._generatePublicKeyButtonHandler;
            if (handler != null)
                handler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the public key from the shared ECDH instance and stores its bytes and plain hex,
        /// which unlocks both send handlers. It shows the key as spaced hex and marks the view
        /// registered. The visibility set-up repeats the registered branch of the IsKeyMaster
        /// setter, since that setter last ran with _registered false.
        /// </summary>
        private void GeneratePublicKeyButtonClicked(object sender, EventArgs e)
        {
            #region PublicKeyButtonHandler Method Body

            this._publicKeyBytes = LazyHolder<EcdhKeyExchange>.GetInstance().PublicKey;

            this._adminPublicKey = GetPlainHexString(this._publicKeyBytes);

            string b64publicKey = string.Format(EncryptedStrings.GetString(844951114), GetHexString(this._publicKeyBytes));
            this._displayQ.Enqueue(b64publicKey);

            // Disabled until Init enables it again.
            this.IsGeneratePublicKeyEnabled = false;
            this._registered = true;

            if (this.IsKeyMaster)
            {
                this.IsDistributeVisible = true;
                this.IsSelectKeyMasterComboVisisble = false;
                this.IsExchangePKVisible = false;
                return;
            }

            this.IsDistributeVisible = false;
            this.IsSelectKeyMasterComboVisisble = true;
            this.IsExchangePKVisible = true;
            #endregion
        }


        //
        // ExchangePKButtonClicked - Start
        //
        // Assign the commands
        //
        public ICommand ExchangePKCommand
        {
            get
            {
                // Each read builds a new RelayCommand that raises _exchangePKButtonHandler through
                // ExchangePKWork.
                return _exchangePKCommand ?? new RelayCommand(x => ExchangePKWork());
            }
        }

        private void ExchangePKWork()
        {
            EventHandler handler = this._exchangePKButtonHandler;
            if (handler != null)
                handler.Invoke(this, EventArgs.Empty);
        }

        //
        //  DistributeKeysButtonClicked - Start
        //
        // Assign the commands
        //
        public ICommand DistributeKeyIvCommand
        {
            get
            {
                // Each read builds a new RelayCommand that raises _distributeKeyIvButtonHandler
                // through DistributeKeyIVWork.
                return _distributeKeyIvCommand ?? new RelayCommand(param => DistributeKeyIVWork());
            }
        }

        private void DistributeKeyIVWork()
        {
            EventHandler handler = _distributeKeyIvButtonHandler;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion

        #endregion

        #region Listener Support

        /// <summary>
        /// Thread entry point for one package. It finds the addressee, decrypts the host and port
        /// with the admin key, connects with retries, sends the converted request XML and reads any
        /// reply until the peer closes. Failures are reported to _displayQ, most of them are also
        /// logged to the file, and the wait cursor is put back at the end.
        /// </summary>
        private void SendDistributionMsg(object MSGPackage)
        {
            string toString;
            Socket s;

            // The cast throws if the thread was started with anything but a CallRecord.
            CallRecord distMSGPackage = (CallRecord)MSGPackage;

            new RowCache();
            CacheRepository cache = new CacheRepository();

            // The local host text is used only to skip connecting when the contact's host equals
            // it.
            string localHostKey = cache.ReadSelectedKey();
            string localHost = cache.GetTextByKey(localHostKey);

            SubscriberDatabase subscribers = new SubscriberDatabase();
            UserProfile contactRow = subscribers.FindSubscriber(distMSGPackage.BPartyNickName);
            // A stored channel id replaces the session id the handler set.
            if (contactRow != null && !string.IsNullOrEmpty(contactRow.GetChannelId()))
            {
                distMSGPackage.SetSessionId(contactRow.GetChannelId());
            }

            SettingsStore settings = new SettingsStore();
            // Number of connect attempts for a known contact.
            int attempts = settings.ReadIntOrOne();
            bool messagingNetwork = true;

            AesKeyAndIV securePackage = new AesKeyAndIV();
            AesCipher crypt = new AesCipher();

            string remoteHost = null;
            string remotePort = null;
            if (contactRow != null)
            {
                securePackage.SetIV(ParseHexBytes(contactRow.GetIV()));
                securePackage.SetKey(this._adminKeyBytes);

                // AES-256 needs a 32-byte key and a 16-byte IV. If Init has not loaded
                // _adminKeyBytes or the stored IV has the wrong length, the method stops before
                // creating a socket or changing the cursor.
                if (securePackage.GetIV() == null || securePackage.GetIV().Count() != 16 || securePackage.GetKey() == null || securePackage.GetKey().Count() != 32)
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844948060));
                    return;
                }

                remoteHost = crypt.DecryptString(contactRow.GetPublicHost(), securePackage);
                remotePort = crypt.DecryptString(contactRow.GetPublicPort(), securePackage);
            }

            s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (s != null)
            {
                byte[] imByte = null;
                toString = string.Empty;

                // Mouse belongs to the UI thread, so the cursor change is marshalled through the
                // main window's dispatcher, and this call waits for it.
                this._mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal,
                                new Action(
                                    delegate { Mouse.OverrideCursor = Cursors.Wait; }
                            ));

                try
                {
                    if (contactRow != null)
                    {
                        bool connected = false;
                        // A connection is attempted only for a non-empty host that differs from
                        // the local host and whose lowercase form does not contain a fixed marker
                        // string. Otherwise connected stays false and a message reports it.
                        if (messagingNetwork && !string.IsNullOrEmpty(remoteHost) && !remoteHost.ToLower().Contains(EncryptedStrings.GetString(844948126)) && localHost != remoteHost)
                        {
                            bool updated = false;
                            // Stops at the first successful Connect. If a retry was needed, the
                            // success message gives the 1-based attempt number, for example 2
                            // after one failure.
                            for (int i = 0; i < attempts; i++)
                            {
                                try
                                {
                                    // A non-numeric port makes Convert.ToInt32 throw
                                    // FormatException, which the general catch below handles like
                                    // any other failed attempt.
                                    s.Connect(remoteHost, Convert.ToInt32(remotePort));
                                    if (updated && s != null && s.Connected)
                                    {
                                        this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948097), (i + 1).ToString()));
                                    }
                                    break;
                                }
                                catch (SocketException sex)
                                {
                                    // After a failure the socket is closed without lingering and
                                    // replaced by a new one before the next attempt.
                                    updated = true;
                                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948181), (i + 1).ToString(), sex.NativeErrorCode.ToString()));
                                    toString = string.Format(EncryptedStrings.GetString(844948248), sex.Message);
                                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948291), remoteHost, remotePort));
                                    try
                                    {
                                        if (s != null)
                                        {
                                            s.Close(0);
                                        }
                                        s = null;
                                        s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                    }
                                    catch (Exception ex)
                                    {
                                        toString = string.Format(EncryptedStrings.GetString(844948383), ex.Message);
                                        this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    updated = true;
                                    toString = string.Format(EncryptedStrings.GetString(844948434), ex.Message);
                                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                                    toString = string.Format(EncryptedStrings.GetString(844947491), remoteHost, remotePort);
                                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                                    try
                                    {
                                        if (s != null)
                                        {
                                            s.Close(0);
                                        }
                                        s = null;
                                        s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                    }
                                    catch (Exception exc)
                                    {
                                        toString = string.Format(EncryptedStrings.GetString(844947545), exc.Message);
                                        this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                                    }
                                }
                            }
                            connected = true;
                        }
                        if (!connected)
                        {
                            toString = string.Format(EncryptedStrings.GetString(844947612), connected.ToString());
                            this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                        }
                    }
                    else
                    {
                        // Without a contact record, the host comes from the cache and the port
                        // from settings, with no retry. A failure here lands in the catches below.
                        string hostKey = cache.ReadSelectedKey();
                        string toHost = cache.GetStringValue(hostKey);
                        int port = settings.ReadSizeOrMinusOne();
                        toString = string.Format(EncryptedStrings.GetString(844947664), toHost, port);
                        this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                        s.Connect(toHost, port);
                    }
                }
                catch (SocketException sex)
                {
                    toString = string.Format(EncryptedStrings.GetString(844947831), sex.Message);
                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                    LogToFile(toString, EncryptedStrings.GetString(844947892));
                }
                catch (ObjectDisposedException ode)
                {
                    toString = string.Format(EncryptedStrings.GetString(844947896), ode.Message);
                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                    LogToFile(toString, EncryptedStrings.GetString(844947892));
                }
                catch (Exception ex)
                {
                    toString = string.Format(EncryptedStrings.GetString(844947936), ex.Message);
                    this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                    LogToFile(toString, EncryptedStrings.GetString(844947892));
                }
                // Sending happens only on a connected socket; otherwise one message reports the
                // failure.
                if (s != null && s.Connected == true)
                {
                    bool errorSend = false;
                    XmlMessageBuilder builder = new XmlMessageBuilder();
                    XmlRecordConverter converter = new XmlRecordConverter();
                    CallDetails details = null;
                    // The package payload is converted to CallDetails, rebuilt as request XML with
                    // a fixed session id, and sent as UTF-8.
                    converter.ConvertXmlPayload(distMSGPackage, out details);
                    builder.SetSessionId(EncryptedStrings.GetString(844951371));
                    string byteString = builder.BuildRequestXml(details);
                    byte[] sendBytes = Encoding.UTF8.GetBytes(byteString);

                    int sendSize = 0;
                    int sendTotal = sendBytes.Count();
                    int i2 = 0;
                    try
                    {

                        // Send may write fewer bytes than asked, so the loop sends the rest from
                        // offset i2. With 5000 bytes and 3000 written first, the next call sends
                        // 2000 bytes from offset 3000.
                        i2 = s.Send(sendBytes);

                        while (i2 < sendTotal)
                        {
                            sendSize = s.Send(sendBytes, i2, sendTotal - i2, SocketFlags.None);
                            i2 += sendSize;
                        }
                        if (i2 < 1)
                        {
                            errorSend = true;
                        }
                    }
                    catch (SocketException sex)
                    {
                        toString = string.Format(EncryptedStrings.GetString(844949051), sex.Message);
                        this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                        LogToFile(toString, EncryptedStrings.GetString(844947892));
                        errorSend = true;
                    }
                    catch (ObjectDisposedException ode)
                    {
                        toString = string.Format(EncryptedStrings.GetString(844949116), ode.Message);
                        this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                        LogToFile(toString, EncryptedStrings.GetString(844947892));
                        errorSend = true;
                    }
                    catch (Exception ex)
                    {
                        toString = string.Format(EncryptedStrings.GetString(844949176), ex.Message);
                        this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                        LogToFile(toString, EncryptedStrings.GetString(844947892));
                        errorSend = true;
                    }

                    if (!errorSend)
                    {
                        int numBytes = 0;
                        byte[] b = new byte[10000];
                        byte[] received = null;
                        try
                        {
                            // Peek waits for the first reply bytes, up to 10000, without consuming
                            // them. The count sizes the read buffer below; zero or an error skips
                            // reading.
                            numBytes = s.Receive(b, SocketFlags.Peek);
                        }
                        catch (SocketException sex)
                        {
                            toString = string.Format(EncryptedStrings.GetString(844949239), sex.Message);
                            this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                            LogToFile(toString, EncryptedStrings.GetString(844947892));
                            numBytes = 0;
                        }
                        catch (ObjectDisposedException ode)
                        {
                            toString = string.Format(EncryptedStrings.GetString(844949192), ode.Message);
                            this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                            LogToFile(toString, EncryptedStrings.GetString(844947892));
                            numBytes = 0;
                        }
                        catch (Exception ex)
                        {
                            toString = string.Format(EncryptedStrings.GetString(844949364), ex.Message);
                            this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                            LogToFile(toString, EncryptedStrings.GetString(844947892));
                            numBytes = 0;
                        }
                        if (numBytes > 0)
                        {
                            // Reads in chunks of three times the peeked size until Receive returns
                            // 0 when the peer closes, doubling received as needed. With 100
                            // peeked, the chunk is 300. A second read of 50 needs 350, so received
                            // grows to max(600, 350) = 600 and is finally trimmed to 350.
                            imByte = new byte[numBytes * 3];
                            received = new byte[numBytes * 3];
                            try
                            {
                                int readBytes = 0;
                                int total = 0;
                                int bIndex = 0;
                                while ((readBytes = s.Receive(imByte)) > 0)
                                {
                                    total += readBytes;
                                    if (bIndex + readBytes > received.Length)
                                    {
                                        Array.Resize(ref received, Math.Max(received.Length * 2, bIndex + readBytes));
                                    }
                                    Array.Copy(imByte, 0, received, bIndex, readBytes);
                                    bIndex += readBytes;
                                }
                                Array.Resize(ref received, total);
                            }
                            catch (SocketException sex)
                            {
                                toString = string.Format(EncryptedStrings.GetString(844949315), sex.Message);
                                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                                LogToFile(toString, EncryptedStrings.GetString(844947892));
                            }
                            catch (ObjectDisposedException ode)
                            {
                                toString = string.Format(EncryptedStrings.GetString(844949377), ode.Message);
                                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                                LogToFile(toString, EncryptedStrings.GetString(844947892));
                            }
                            catch (Exception ex)
                            {
                                toString = string.Format(EncryptedStrings.GetString(844949454), ex.Message);
                                this._displayQ.Enqueue(string.Format(EncryptedStrings.GetString(844948313), toString));
                                LogToFile(toString, EncryptedStrings.GetString(844947892));
                            }
                        }
                    }

                }
                else
                {
                    this._displayQ.Enqueue(EncryptedStrings.GetString(844948486));
                }

                // Shutdown is called only on a connected socket. Close(0) then closes at once
                // without waiting for unsent data.
                if (s != null)
                {
                    if (s.Connected)
                        s.Shutdown(SocketShutdown.Both);
                    s.Close(0);
                }
            }
            else
                this._displayQ.Enqueue(EncryptedStrings.GetString(844948550));

            // Resets the cursor to the arrow only if it is still the wait cursor, leaving any
            // other cursor in place.
            this._mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(
                                delegate
                                {
                                    if (Mouse.OverrideCursor == Cursors.Wait)
                                    {
                                        Mouse.OverrideCursor = Cursors.Arrow;
                                    }
                                }
                        ));

        }

        private bool LogToFile(string s, string @as)
        {
            StringBuilder sb;
            string strRootPath;

            DateTime now = DateTime.Now;

            strRootPath = Directory.GetCurrentDirectory();
            sb = new StringBuilder();
            sb.AppendFormat(EncryptedStrings.GetString(844929976), @as);
            sb.AppendFormat(EncryptedStrings.GetString(844929939), now);
            sb.AppendFormat(EncryptedStrings.GetString(844930007), s);

            string strLogFile = string.Format(EncryptedStrings.GetString(844930011), strRootPath, EncryptedStrings.GetString(844948636));

            try
            {
                if (!Directory.Exists(strRootPath))
                {
                    Directory.CreateDirectory(strRootPath);
                }
                File.AppendAllText(strLogFile, sb.ToString());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Marks the instance disposed first so in-flight timer callbacks bail out, clears the
        /// shared ECDH keys, then stops, disposes and nulls both timers. The callbacks read the
        /// fields into locals and catch ObjectDisposedException for a Dispose that lands mid-tick.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this._isDisposed = true;
            LazyHolder<EcdhKeyExchange>.GetInstance().ClearKeys();

            if (this._displayTimer != null)
            {
                this._displayTimer.Change(Timeout.Infinite, Timeout.Infinite);
                this._displayTimer.Dispose();
                this._displayTimer = null;
            }

            if (this._errorTimer != null)
            {
                this._errorTimer.Change(Timeout.Infinite, Timeout.Infinite);
                this._errorTimer.Dispose();
                this._errorTimer = null;
            }
        }
    }
}
