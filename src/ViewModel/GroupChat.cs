/*
 * Drives a chat window. It loads the user's nickname and contacts, checks stored licence and key
 * state before enabling sending, encrypts outgoing text with AES and sends each message as XML
 * over a TCP socket on its own worker thread, and decrypts incoming messages taken from a shared
 * display queue. Worker threads only enqueue status text into a ConcurrentQueue, and a
 * System.Threading.Timer drains that queue every 100 ms into RecvDocument. The constructor calls
 * Init, which wires the command events and reads the nickname; the Loaded command then calls
 * Init2, which runs the checks, fills Contacts and starts the timer. After each send the IV is
 * replaced with random bytes and stored, encrypted, under "Rfc2898Salt", where Init2 reads it back
 * on the next start.
 */
using DALTEDOR.Desktop.PrivateMessenger.Licensing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    /// <summary>
    /// The view model class for Group Chat
    /// </summary>
    public class GroupChat : ViewModelBase
    {
        /// <summary>
        /// Prefix put in front of the socket status lines that SendMessage adds to the dispatch
        /// queue, so those lines can be told apart in the chat output.
        /// </summary>
        private const string cLogFinest = "[PrivateMessenger] ";

        /// <summary>
        /// Created in Init around this instance and held in a field for the life of the view model.
        /// </summary>
        private PropertyChangeWatcher<GroupChat> mPropertyWatcher;
        // group message
        private ObservableCollection<FlowDocument> mSentDocuments;
        /// <summary>
        /// Key/value cache shared by the send path, Init2 and Dispose. It holds the encrypted salt
        /// written after each send, the encrypted key text read in Init2, and a flag whose value
        /// Init2 and Dispose set differently.
        /// </summary>
        private RowCache mRowCache;
        private FlowDocument mRxDocument;
        private Window mainWindow;
        /// <summary>
        /// AES key and IV shared by every outgoing message and by the decryption of incoming ones.
        /// Init2 loads the key and the starting IV, and the SentText setter refills the IV with
        /// random bytes after each message.
        /// </summary>
        private AesKeyAndIV mCryptoData;
        /// <summary>
        /// 32-byte key decoded in Init2. SendMessage pairs it with each contact's own IV to decrypt
        /// that contact's stored host and port.
        /// </summary>
        private byte[] mPublicKeyBytes;
        private byte[] mReceiveBuffer;
        /// <summary>
        /// Record that opened this window. Only the CallRecord constructor sets it, and Init2
        /// decrypts and shows its payload when mOpenedFromMessage is true.
        /// </summary>
        private CallRecord mMsg;
        private Guid mRegistrationID;
        /// <summary>
        /// Channel id stamped on every outgoing record through GetRegistrationID. Init2 fills it
        /// from the row cache mode string.
        /// </summary>
        private string mRegistrationKey;
        private string mPublicDomainName;
        private string mStatusText;
        private string mCacheMode;
        private int mMessageLimit;
        /// <summary>
        /// Connection retry count read from settings in Init2. SendMessage reads its own count from
        /// a new SettingsStore rather than from this field.
        /// </summary>
        private int mConnectAttempts;
        /// <summary>
        /// Chooses the branch at the end of Init2: a plain greeting, or decrypting and showing
        /// mMsg.
        /// </summary>
        private bool mOpenedFromMessage;
        /// <summary>
        /// Guards Init2 against running twice. Several failure paths reset it to false, so a later
        /// Loaded event runs all the checks again.
        /// </summary>
        private bool mInitialized;
        /// <summary>
        /// Set first thing in Dispose so that a timer callback already under way returns without
        /// touching the queues.
        /// </summary>
        private bool bShuttingDown;
        /// <summary>
        /// Thread-safe list of text lines waiting for display. Any thread may enqueue, but only
        /// DispatchLoggingOutput dequeues, which keeps every write to RecvDocument on the timer
        /// callback.
        /// </summary>
        private ConcurrentQueue<string> mDispatchQueue;
        /// <summary>
        /// Timer created in Init with no due time, so it does not fire until Init2 calls
        /// Change(100, 100). DispatchLoggingOutput stops and re-arms it around each run.
        /// </summary>
        private Timer oThread;
        private RelayCommand mConnectButtonCommand;
        private RelayCommand mRefreshButtonCommand;
        private RelayCommand mLoadedCommand;

        /// <summary>
        /// The registration identifier of this chat
        /// </summary>
        public System.Guid RegistrationID
        {
            get { return mRegistrationID; }
            set
            {
                mRegistrationID = value;
            }
        }

        private string mTitle;

        public string Title
        {
            get { return mTitle; }
            set
            {
                mTitle = value;
            }
        }
        private List<string> mContacts;
        /// <summary>
        /// Binding for the Contacts list we have a want to be informed when the value changes
        /// </summary>
        public List<string> Contacts
        {
            get { return mContacts; }
            // Resetting the index after every new list makes the view select the first contact,
            // including after a refresh.
            set
            {
                mContacts = value;
                OnPropertyChanged("Contacts");
                SelectedContactIndex = 0;
            }
        }

        private string mSelectedContactName;
        public string SelectedContactName
        {
            get 
            {
                return mSelectedContactName; 
            }
            set
            {
                // Marks a contact as chosen before the equality check, so even re-selecting the
                // same name raises the SelectedContact notification.
                SelectedContact = true;
                if (mSelectedContactName == value)
                    return;
                mSelectedContactName = value;
                // The window title follows the current contact. The incoming-message path also
                // sets this property, so the title switches to whoever sent last.
                DisplayName = string.Format("Private Chat with [{0}]", mSelectedContactName );
                OnPropertyChanged("SelectedContactName");
            }
        }
        int mSelectedContactIndex;
        public int SelectedContactIndex 
        {
            get 
            {
                return mSelectedContactIndex;
            }
            set
            {
                mSelectedContactIndex = value;
                OnPropertyChanged("SelectedContactIndex");

            }

        }
        string mRecvString;
        public string RecvString
        {
            get
            {
                return mRecvString;
            }
            set
            {
                mRecvString = value;
                OnPropertyChanged("RecvString");
            }
        }
        /// <summary>
        /// Shares its backing field with RecvString but behaves as an append-only log. The setter
        /// ignores null and empty values and adds a line break after each line, so setting "a" and
        /// then "b" leaves "a", newline, "b", newline. Only the RecvDocument notification is
        /// raised, not RecvString.
        /// </summary>
        public string RecvDocument
        {
            get 
            {
                return mRecvString;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    mRecvString += value;
                    mRecvString += Environment.NewLine;
                    OnPropertyChanged("RecvDocument");
                }
            }
        }

        public FlowDocument RxDocument
        {
            get
            {
                return mRxDocument;
            }
            set
            {
                mRxDocument = value;
                OnPropertyChanged(EncryptedStrings.GetString(844951131));
            }
        }

        /// <summary>
        /// Returns the channel id that Init2 copied from the row cache mode. It is empty until
        /// Init2 gets that far.
        /// </summary>
        private string GetRegistrationID()
        {
            return mRegistrationKey;
        }

        private void SetRegistrationID(string value)
        {
            mRegistrationKey = value;
        }

        string mSendDocument;
        public string SendDocument
        {
            get 
            {
                return mSendDocument;
            }
            set
            {
                mSendDocument = value;
                OnPropertyChanged("SendDocument");
            }
        }
        string mSentText;
        /// <summary>
        /// Setting this property sends a message. It either sends to the selected contact or, when
        /// IsSendingToAll is true, sends one separately encrypted copy to each name in Contacts.
        /// Each copy goes to SendMessage on a new thread.
        /// </summary>
        public string SentText
        {
            get
            {
                return mSentText;
            }
            set
            {
                // A single send needs a selected contact that is not the user's own nickname.
                // Otherwise a notice is queued and nothing is stored or sent.
                if (!IsSendingToAll)
                {
                    if (String.IsNullOrEmpty(SelectedContactName) || mPublicDomainName == SelectedContactName)
                    {
                        mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844894379), EncryptedStrings.GetString(844894361)));
                        return;
                    }
                }
                // The 512-character limit is checked on the raw value, before non-ASCII characters
                // are removed, so a 600-character message is rejected even if filtering would
                // shorten it.
                if (value.Length > 512)
                {
                    mDispatchQueue.Enqueue("Please send no more than 512 in 1 message");
                    return;
                }
                // The selected contact must exist in the subscriber database, even in broadcast
                // mode. If it does not, the whole send stops with a notice.
                SubscriberDatabase db = new SubscriberDatabase();
                UserProfile contact = db.FindSubscriber(SelectedContactName);
                if(contact == null)
                {
                    mDispatchQueue.Enqueue("Invalid Account object is null");
                    return;
                }
                // Keeps only characters from U+0020 to U+007F, which also removes line breaks and
                // tabs. For example, "héllo" followed by a newline becomes "hllo".
                mSentText = Regex.Replace(value, @"[^\u0020-\u007F]", string.Empty);
                AesCipher msgCrypto = new AesCipher();
                if (!IsSendingToAll)
                {
                    // Encrypts with the shared key and the IV that is current at this moment. A
                    // null or empty result stops the send before any record is built.
                    string cipherMsg = msgCrypto.EncryptString(mSentText, mCryptoData);
                    if (String.IsNullOrEmpty(cipherMsg))
                    {
                        mDispatchQueue.Enqueue("Error pipher message is null");
                        return;
                    }
                    // Builds the outgoing record. The channel id comes from the cache mode, the B
                    // party is the chosen contact and the A party is the local nickname.
                    CallRecord msg = new CallRecord();
                    msg.SetChannelId(GetRegistrationID());
                    msg.BPartyNickName = SelectedContactName;
                    msg.APartyNickName = mPublicDomainName;
                    msg.SetPayload(cipherMsg);
                    msg.SetRequestContents(EncryptedStrings.GetString(844942390));
                    msg.SetStatusCode(EncryptedStrings.GetString(844942359));
                    // The IV goes into the record as text produced now. The in-flight record
                    // therefore keeps the IV used for encryption, even though the shared IV is
                    // overwritten a few lines later.
                    msg.SetInitVector(ByteArrayToString(mCryptoData.GetIV()));
                    mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844894379), mSentText));
                    // Each message gets its own worker thread, so a slow connect or a blocking
                    // receive in SendMessage does not hold up the UI thread that set this
                    // property.
                    Thread sendingThread = new Thread(SendMessage);
                    sendingThread.Start(msg);
                    // Zeroes the 16 bytes of the array returned by GetIV and then fills that array
                    // with random bytes, giving the next message a fresh IV.
                    Array.Clear(mCryptoData.GetIV(), 0, 16);
                    RNGCryptoServiceProvider rngSalt = new RNGCryptoServiceProvider();
                    rngSalt.GetBytes(mCryptoData.GetIV());
                    // The new IV, in ByteArrayToString text form, is encrypted with SeedGenerator
                    // key material and saved as "Rfc2898Salt". Init2 decrypts this entry to
                    // restore the IV on the next start.
                    string stringSalt = ByteArrayToString(mCryptoData.GetIV());
                    string bas64_encryptedSalt = msgCrypto.EncryptString(stringSalt, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                    mRowCache.Upsert("Rfc2898Salt", bas64_encryptedSalt);
                }
                else
                {
                    // Broadcast loop. The IV is renewed at the end of each pass, so every contact
                    // gets ciphertext under a different IV. If encryption fails partway, the
                    // method returns with earlier contacts already sent and IsSendingToAll still
                    // true.
                    foreach (string c in Contacts)
                    {
                        string cipherMsg = msgCrypto.EncryptString(mSentText, mCryptoData);
                        if (String.IsNullOrEmpty(cipherMsg))
                        {
                            mDispatchQueue.Enqueue("Error pipher message is null");
                            return;
                        }
                        CallRecord msg = new CallRecord();
                        msg.SetChannelId(GetRegistrationID());
                        msg.BPartyNickName = c;
                        msg.APartyNickName = mPublicDomainName;
                        msg.SetPayload(cipherMsg);
                        msg.SetRequestContents(EncryptedStrings.GetString(844942390));
                        msg.SetStatusCode(EncryptedStrings.GetString(844942359));
                        msg.SetInitVector(ByteArrayToString(mCryptoData.GetIV()));
                        mDispatchQueue.Enqueue(String.Format("Sending to[{0}] [{1}]", c, mSentText));
                        Thread sendingThread = new Thread(SendMessage);
                        sendingThread.Start(msg);
                        Array.Clear(mCryptoData.GetIV(), 0, 16);
                        RNGCryptoServiceProvider rngSalt = new RNGCryptoServiceProvider();
                        rngSalt.GetBytes(mCryptoData.GetIV());
                        string stringSalt = ByteArrayToString(mCryptoData.GetIV());
                        string bas64_encryptedSalt = msgCrypto.EncryptString(stringSalt, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                        mRowCache.Upsert("Rfc2898Salt", bas64_encryptedSalt);
                    }
                    // Broadcast mode lasts for one message. The next SentText goes to the selected
                    // contact only.
                    IsSendingToAll = false;
                }
                OnPropertyChanged("SentText");
            }
        }

        string mSentXamlText;
        public string SentXamlText
        {
            get
            {
                return mSentXamlText;
            }
            set
            {
                mSentXamlText = value;
                OnPropertyChanged("SentXamlText");
            }
        }

        bool mSelectedContact;

        public bool SelectedContact
        {
            get { return mSelectedContact; }
            set
            {
                mSelectedContact = value;
                OnPropertyChanged("SelectedContact");
            }
        }
        bool mEnableSend;

        public bool EnableSend
        {
            get { return mEnableSend; }
            set
            {
                mEnableSend = value;
                OnPropertyChanged("EnableSend");
            }
        }
        /// <summary>
        /// In the designer, Init is skipped because it reads Application.Current.MainWindow and
        /// local caches. The design surface gets an object with no queue or timer.
        /// </summary>
        public GroupChat()
        {
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                mOpenedFromMessage = false;
                Init();
            }
        }

        /// <summary>
        /// Opens the window for a received record. The title set after Init replaces the "Group
        /// Chat" title that Init sets.
        /// </summary>
        public GroupChat(CallRecord msg )
        {
            mMsg = msg;
            mOpenedFromMessage = true;
            Init();
            DisplayName = string.Format("Private Chat with [{0}]", mMsg.APartyNickName);
        }

        #region Event
        /// <summary>
        /// Our event handler for the ConnectButtonClicked event
        /// </summary>
        public event EventHandler _connectButtonHandler;

        /// <summary>
        /// Our event handler for the RefreshButtonClicked event
        /// </summary>
        public event EventHandler _refreshButtonHandler;

        /// <summary>
        /// Our event handler for the Loaded event
        /// </summary>
        public event EventHandler _onLoadedHandler;

        #endregion
        /// <summary>
        /// Order matters here. The queue is created before the handlers that enqueue into it, and
        /// the timer is created but not started; Init2 starts it.
        /// </summary>
        void Init()
        {
            DisplayName = "Group Chat";
            mainWindow = Application.Current.MainWindow;
            mPropertyWatcher = new PropertyChangeWatcher<GroupChat>(this);
            mDispatchQueue = new ConcurrentQueue<string>();
            oThread = new Timer(new TimerCallback(DispatchLoggingOutput));
            bShuttingDown = false;
            mInitialized = false;

            SelectedContact = false;
            IsSendingToAll = false;
            /// OnLoad event handler.
            _onLoadedHandler += (s, e) =>
            {
                Init2();
            };
            // Connect button Handler
            _connectButtonHandler += (s, e) =>
            {
                DisplayName = string.Format("Private Chat with [{0}]", SelectedContactName);
                CallRecord msg = new CallRecord();
                msg.SetChannelId(GetRegistrationID());
                msg.BPartyNickName = SelectedContactName;
                msg.APartyNickName = mPublicDomainName;
                msg.SetStatusCode(EncryptedStrings.GetString(844942359));
                msg.SetRequestContents(EncryptedStrings.GetString(844942390));
                msg.SetPayload(String.Format("{0} has Requested a connect to you", mPublicDomainName));
                mDispatchQueue.Enqueue(String.Format("Greetings to [{0}]", SelectedContactName));
                Thread sendingThread = new Thread(SendMessage);
                sendingThread.Start(msg);
            };
            // Refresh Button Handler
            _refreshButtonHandler += RefreshContacts;
            // The nickname read here becomes the A party name on every outgoing record and the
            // name the SentText setter refuses to send to.
            mRowCache = new RowCache();
            mCryptoData = new AesKeyAndIV();
            mReceiveBuffer = new byte[10240];
            CacheReader reader = new CacheReader();
            reader.Load();
            mPublicDomainName = reader.GetNickName();
        }

        /// <summary>
        /// Runs a chain of checks in order: licence settings, licence validation, machine hash,
        /// stored keys and IV, two status flags, a cache write, and contacts. Most failures queue a
        /// reason, set EnableSend to false and start the timer so the reason reaches the display.
        /// </summary>
        public void Init2()
        {
            if (!mInitialized)
            {
                mInitialized = true;
                SettingsStore lic = new SettingsStore();
                // Each of the five settings read below must be non-empty. A missing one only
                // clears licensed, and reading continues so the later combined check decides the
                // outcome.
                bool licensed = lic.ReadLockFlag();
                if (licensed)
                {
                    string _hashUsername = lic.ReadFontName().Trim();
                    if (string.IsNullOrEmpty(_hashUsername))
                        licensed = false;

                    string _hashClientID = lic.ReadColor().Trim();
                    if (string.IsNullOrEmpty(_hashClientID))
                        licensed = false;

                    string _hashAccountID = lic.ReadUnitName().Trim();
                    if (string.IsNullOrEmpty(_hashAccountID))
                        licensed = false;

                    string _hashEmail = lic.ReadHeader();
                    if (string.IsNullOrEmpty(_hashEmail))
                        licensed = false;

                    string _licenseKey = lic.ReadPrefix();
                    if (!String.IsNullOrEmpty(_licenseKey))
                    {
                        // The stored licence key is URL-escaped, so it is unescaped before use.
                        _licenseKey = Uri.UnescapeDataString(_licenseKey);
                    }
                    else
                        licensed = false;


                    if (licensed)
                    {
                        // The machine id is one of the inputs to LicenseActivation, together with
                        // the account, user, email bytes and client id read above.
                        string servicesHost = MachineIdentity.GetMachineId();
                        _licenseKey = _licenseKey.Replace(EncryptedStrings.GetString(844945243), String.Empty);
                        _licenseKey = _licenseKey.Replace(EncryptedStrings.GetString(844945235), String.Empty);
                        lic.ReadLabel();
                        IRecordProvider provider = GetService<IRecordProvider>();
                        LicenseRequest request = provider.CreateLicenseRequest();
                        request.SetUnitName(_hashAccountID);
                        LicenseActivation license = new LicenseActivation(request, _hashUsername, Encoding.UTF8.GetBytes(_hashEmail), servicesHost, _hashClientID);
                        // When validation fails, its status name is logged. An Expired status also
                        // calls AquireLicenseRenewWrapper, which contacts the renewal endpoint and
                        // clears stored licence settings.
                        if (!license.Validate())
                        {
                            LICENSE_STATUS s=license.GetStatus();
                            mDispatchQueue.Enqueue(String.Format("[Init:LicenseNotValid] = {0}", Enum.GetName(typeof(LICENSE_STATUS), s)));
                            licensed = false;
                            if (s == LICENSE_STATUS.Expired)
                            {
                                AquireLicenseRenewWrapper();
                            }
                        }
                        else
                        {
                            string servicesHost1 = MachineIdentity.GetMachineId();
                            HexHashUtil prot = new HexHashUtil();
                            // Recomputes a hash from this machine's id and the client id and
                            // compares it with the stored setting. A mismatch queues two notices
                            // and leaves Init2 at once.
                            string hash = prot.HashText(String.Format(EncryptedStrings.GetString(844953986), servicesHost1, _hashClientID), false);
                            string _hashLicensingKey = lic.GetSettingText(EncryptedStrings.GetString(844940291));
                            if (hash != _hashLicensingKey)
                            {
                                licensed = false;
                                mDispatchQueue.Enqueue("[Init:LicenseKeyInvalid] Invalid Licensing Key");
                                mDispatchQueue.Enqueue(EncryptedStrings.GetString(844950264));
                                return;
                            }
                            mDispatchQueue.Enqueue(EncryptedStrings.GetString(844952154));
                        }
                    }
                }

                // Reached when any licence input was missing or validation failed. Resetting
                // mInitialized lets a later Loaded event retry.
                if (!licensed)
                {
                    mDispatchQueue.Enqueue("[Init:ProcessLicense] License not found");
                    EnableSend = false;
                    mInitialized = false;
                    oThread.Change(100, 100);
                    return;
                }

                mConnectAttempts = lic.ReadIntOrOne();
                RowCache cache = new RowCache();
                mCacheMode = cache.GetMode();
                // The cache mode string becomes the channel id used by GetRegistrationID for every
                // outgoing record.
                SetRegistrationID(mCacheMode);
                // The cache must report locked before keys are read. An unlocked cache stops Init2
                // with sending disabled.
                bool locked = cache.IsLocked();
                if (locked)
                {
                    mDispatchQueue.Enqueue(EncryptedStrings.GetString(844897404));
                    AesCipher msgCrypto = new AesCipher();
                    // The stored key is decrypted with SeedGenerator key material and parsed back
                    // into bytes. It must be exactly 32 bytes, the AES-256 key size, or sending
                    // stays off.
                    string storedKey = mRowCache.Find(EncryptedStrings.GetString(844953249));
                    string decryptedKey = msgCrypto.DecryptString(storedKey, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                    mPublicKeyBytes = ParseHexBytes(decryptedKey);
                    if (mPublicKeyBytes == null || mPublicKeyBytes.Count() != 32)
                    {
                        mDispatchQueue.Enqueue(EncryptedStrings.GetString(844897387));
                        EnableSend = false;
                        oThread.Change(100, 100);
                        return;
                    }
                    // Reads the message key and the saved IV, which SentText rewrites under
                    // "Rfc2898Salt" after every send. Either one decrypting to null or empty stops
                    // Init2.
                    string keyText = msgCrypto.DecryptString(cache.Find(EncryptedStrings.GetString(844953238)), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                    string saltText = msgCrypto.DecryptString(cache.Find("Rfc2898Salt"), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                    if (string.IsNullOrEmpty(keyText) || string.IsNullOrEmpty(saltText))
                    {
                        mDispatchQueue.Enqueue(EncryptedStrings.GetString(844897425));
                        EnableSend = false;
                        oThread.Change(100, 100);
                        return;
                    }
                    mCryptoData.SetKey(ParseHexBytes(keyText));
                    mCryptoData.SetIV(ParseHexBytes(saltText));
                }
                else
                {
                    mDispatchQueue.Enqueue(EncryptedStrings.GetString(844897490));
                    EnableSend = false;
                    mInitialized = false;
                    oThread.Change(100, 100);
                    return;
                }

                // The two flags must agree. Both true or both false queue a status line and
                // continue. True and false in either order stop Init2 with sending disabled.
                bool markerFlag = lic.ReadMarkerFlag();
                bool lockFlag = lic.ReadLockFlagDefaultOn();
                mMessageLimit = lic.ReadLimitOrMinusOne();
                mStatusText = lic.ReadLowerText();
                if (markerFlag && lockFlag)
                {
                    mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844897655), mStatusText));
                }
                if (!markerFlag && !lockFlag)
                {
                    mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844897606), mStatusText));
                }
                if (!markerFlag && lockFlag)
                {
                    mDispatchQueue.Enqueue(EncryptedStrings.GetString(844897711));
                    oThread.Change(100, 100);
                    EnableSend = false;
                    return;
                }
                if (markerFlag && !lockFlag)
                {
                    mDispatchQueue.Enqueue(EncryptedStrings.GetString(844897790));
                    oThread.Change(100, 100);
                    EnableSend = false;
                    return;
                }

                // Writes a flag into the row cache and then requires the cache to report
                // read-only. Dispose writes the same key with another value.
                mRowCache.Upsert(EncryptedStrings.GetString(844894768), EncryptedStrings.GetString(844924661));
                if (!mRowCache.IsReadOnly())
                {
                    mDispatchQueue.Enqueue(EncryptedStrings.GetString(844894763));
                    EnableSend = false;
                    oThread.Change(100, 100);
                    return;
                }

                // Contacts are the distinct, non-empty BPartyNickName values. The count message
                // uses the raw row count, so 5 rows holding 3 names report "5 Contacts Found" but
                // list 3 contacts.
                SubscriberDatabase db = new SubscriberDatabase();
                db.Refresh();
                if (db.GetTableCopy().Rows.Count > 0)
                {
                    this.Contacts = db.GetTableCopy().AsEnumerable().Where(r => !String.IsNullOrEmpty(r.Field<String>("BPartyNickName")))
                        .Select(r => r.Field<String>("BPartyNickName")).Distinct().ToList();
                    mDispatchQueue.Enqueue(String.Format("{0} Contacts Found", db.GetTableCopy().Rows.Count.ToString()));
                    foreach (string c in Contacts)
                    {
                        mDispatchQueue.Enqueue(String.Format("Contact [{0}]", c));
                    }
                    EnableSend = true;
                }
                else
                {
                    mDispatchQueue.Enqueue("No-one online in Database");
                    EnableSend = false;
                    oThread.Change(100, 100);
                    return;
                }

                // A window opened by hand only queues a greeting. A window opened from a record
                // also shows that record's decrypted text and selects its sender.
                if (!mOpenedFromMessage)
                {
                    mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844894986), mPublicDomainName));
                }
                else
                {
                    mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844895081), mPublicDomainName));
                    // Serialises the record, removes the attributes of the root element only, and
                    // parses the text again. The first descendant of each of three names then
                    // gives the cipher text, the sender and the IV text.
                    XElement record = XElement.Parse(mMsg.ToXml());
                    record.RemoveAttributes();
                    string recordXml = record.ToString();
                    XElement message = XElement.Parse(recordXml);
                    string cipherText = (string)message.Descendants(EncryptedStrings.GetString(844943133)).First();
                    string senderName = (string)message.Descendants(EncryptedStrings.GetString(844943107)).First();
                    SelectedContactName = senderName;
                    string saltHex = (string)message.Descendants(EncryptedStrings.GetString(844943176)).First();
                    // A message is decrypted with the IV it carries and the shared key. The IV
                    // must be 16 bytes and the key 32, otherwise a notice is shown instead of
                    // text.
                    AesKeyAndIV cipher = new AesKeyAndIV();
                    cipher.SetIV(ParseHexBytes(saltHex));
                    cipher.SetKey(mCryptoData.GetKey());
                    if (cipher.GetIV() == null || cipher.GetIV().Count() != 16 || cipher.GetKey() == null || cipher.GetKey().Count() != 32)
                    {
                        mDispatchQueue.Enqueue(EncryptedStrings.GetString(844895042));
                    }
                    else
                    {
                        AesCipher msgDecrypt = new AesCipher();
                        string plainText = msgDecrypt.DecryptString(cipherText, cipher);
                        mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844895223), senderName, plainText));
                    }
                }
                // Starts the 100 ms drain of the dispatch queue once every check has passed.
                oThread.Change(100, 100);
            }
        }

        /// <summary>
        /// Binding for the LoadedCommand
        /// </summary>
        public ICommand LoadedCommand
        {
            // mLoadedCommand is not assigned in this class, so each read of the property builds a
            // new RelayCommand around OnLoadedCommand. The same pattern applies to the refresh and
            // connect commands.
            get
            {
                return mLoadedCommand ?? new RelayCommand(OnLoadedCommand);
            }
        }

        /// <summary>
        /// Copies the event to a local before the null check, so an unsubscribe between the check
        /// and the call cannot leave a null delegate being invoked.
        /// </summary>
        void RaiseLoadedEvent()
        {
            var handler = _onLoadedHandler;
            if (null != handler)
                handler(this, EventArgs.Empty);
        }

        void OnLoadedCommand(object p_arg)
        {
            RaiseLoadedEvent();
        }

        /// <summary>
        /// Binding for the RefreshButtonCommand
        /// </summary>
        public ICommand RefreshButtonCommand
        {
            get
            {
                return mRefreshButtonCommand ?? new RelayCommand(OnRefreshButtonCommand);
            }
        }

        void RaiseRefreshEvent()
        {
            var handler = _refreshButtonHandler;
            if (null != handler)
                handler(this, EventArgs.Empty);
        }

        void OnRefreshButtonCommand(object p_arg)
        {
           RaiseRefreshEvent();
        }

        /// <summary>
        /// Reloads contacts the same way as Init2. On success it sets the new list, lists each
        /// name, enables sending and returns. No rows disables sending. It does not start the
        /// timer, so its messages appear only once the timer is running.
        /// </summary>
        void RefreshContacts(object s, EventArgs e)
        {
            SubscriberDatabase db = new SubscriberDatabase();
            db.Refresh();
            if (db.GetTableCopy().Rows.Count > 0)
            {
                this.Contacts = db.GetTableCopy().AsEnumerable().Where(r => !String.IsNullOrEmpty(r.Field<String>("BPartyNickName")))
                    .Select(r => r.Field<String>("BPartyNickName")).Distinct().ToList();
                mDispatchQueue.Enqueue(String.Format("{0} Contacts Found", db.GetTableCopy().Rows.Count.ToString()));
                foreach (string c in Contacts)
                {
                    mDispatchQueue.Enqueue(String.Format("Contact [{0}]", c));
                }
                EnableSend = true;
                return;
            }
            mDispatchQueue.Enqueue("[Refresh] No-one online in Database");
            this.EnableSend = false;
        }

        /// <summary>
        /// Binding for the ConnectButtonCommand
        /// </summary>
        public ICommand ConnectButtonCommand
        {
            get
            {
                return mConnectButtonCommand ?? new RelayCommand(OnConnectButtonCommand);
            }
        }

        void RaiseConnectEvent()
        {
            var handler = _connectButtonHandler;
            if (null != handler)
                handler(this, EventArgs.Empty);
        }

        void OnConnectButtonCommand(object p_arg)
        {
            RaiseConnectEvent();
        }


        bool mUpdateNow;

        public bool UpdateNow
        {
            get { return mUpdateNow; }
            set
            {
                mUpdateNow = value;
                OnPropertyChanged("UpdateNow");
            }
        }
        bool mUpdateRecvNow;

        public bool UpdateRecvNow
        {
            get { return mUpdateRecvNow; }
            set
            {
                mUpdateRecvNow = value;
                OnPropertyChanged("UpdateRecvNow");
            }
        }

        bool mIsSendingToAll;

        /// <summary>
        /// Read by the SentText setter to choose broadcast over single send, and reset there after
        /// a broadcast finishes.
        /// </summary>
        public bool IsSendingToAll
        {
            get { return mIsSendingToAll; }
            set
            {
                mIsSendingToAll = value;
                OnPropertyChanged("IsSendingToAll");
            }
        }



        /// <summary>
        /// To be run asynchronously
        /// </summary>
        /// <param name="msg"></param>
        private void SendMessage(object msg)
        {
            string status;
            Socket sock;
            byte[] buf;
            UserProfile contact;
            int result;
            CallRecord msg_orig = (CallRecord)msg;
            CacheRepository repository = new CacheRepository();
            // The local host text is read so the direct connect below can skip a contact whose
            // stored host matches this machine's own entry.
            string localKey = repository.ReadSelectedKey();
            string local_host = repository.GetTextByKey(localKey);
            SubscriberDatabase db = new SubscriberDatabase();
            contact = db.FindSubscriber(msg_orig.BPartyNickName);
            // The contact's channel id, when present, becomes the session id of the outgoing
            // record.
            if (contact != null && !String.IsNullOrEmpty(contact.GetChannelId()))
            {
                msg_orig.SetSessionId(contact.GetChannelId());
            }
            SettingsStore settings = new SettingsStore();
            int ncon_attempts = settings.ReadIntOrOne();
            bool processObj_conditions = true;
            AesKeyAndIV cipher = new AesKeyAndIV();
            AesCipher msgCrypto = new AesCipher();
            string _lhost = null;
            string _lport = null;
            if (contact != null)
            {
                // Each contact's host and port are stored encrypted under that contact's own IV
                // and mPublicKeyBytes. Wrong sizes, an IV other than 16 bytes or a key other than
                // 32, end the send before any socket work.
                cipher.SetIV(ParseHexBytes(contact.GetIV()));
                cipher.SetKey(mPublicKeyBytes);
                if (cipher.GetIV() == null || cipher.GetIV().Count() != 16 || cipher.GetKey() == null || cipher.GetKey().Count() != 32)
                {
                    mDispatchQueue.Enqueue(EncryptedStrings.GetString(844894697));
                    return;
                }
                _lhost = msgCrypto.DecryptString(contact.GetPublicHost(), cipher);
                _lport = msgCrypto.DecryptString(contact.GetPublicPort(), cipher);
            }
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (sock != null)
            {
                buf = null;
                status = String.Empty;
                // Mouse.OverrideCursor must be set on the UI thread, so the change is marshalled
                // through the main window's dispatcher and waits until applied.
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }));
                try
                {
                    if (contact != null )
                    {
                        bool direct_connect_conditions = false;
                        /** checks to make sure the contact host is set, is not a tunnel host
                         * and differs from the local host
                         **/
                        if (processObj_conditions 
                                && !String.IsNullOrEmpty(_lhost)
                                && !_lhost.ToLower().Contains("ngrok.io")       
                                && local_host != _lhost)
                        {
                            bool tryConnect = false;
                            // Tries up to ncon_attempts times. After a failure the socket is
                            // closed and replaced, so each try starts on a new socket. tryConnect
                            // is only set after a failure, so a first-try success logs nothing.
                            // With 3 attempts, where the first fails and the second succeeds,
                            // attempt 1's error is logged and then "attempt # [2]".
                            for (int i = 0; i < ncon_attempts; i++)
                            {
                                try
                                {
                                    // Convert.ToInt32 turns a null port into 0, and a non-numeric
                                    // port throws FormatException, which falls into the general
                                    // catch below.
                                    sock.Connect(_lhost, Convert.ToInt32(_lport));
                                    if (tryConnect && sock != null && sock.Connected)
                                    {
                                        mDispatchQueue.Enqueue(String.Format("[SendMessage:Connect:TryAttempt] - Successful connection on attempt # [{0}]", (i + 1).ToString()));
                                    }
                                    break;
                                }
                                catch (SocketException ex)
                                {
                                    tryConnect = true;
                                    mDispatchQueue.Enqueue(String.Format("[SendMessage:Connect:TryAttempt] - Connect Attempt[{0}] Error Code [{1}]", (i + 1).ToString(), ex.NativeErrorCode.ToString()));
                                    status = String.Format("[SendMessage:Connect:EndPointSocketException]= {0}", ex.Message);
                                    mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                                    mDispatchQueue.Enqueue(String.Format("destination - [{0}:[{1}]]", _lhost, _lport));
                                    try
                                    {
                                        if (sock != null)
                                            sock.Close(0);
                                        sock = null;
                                        sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                    }
                                    catch (Exception exc)
                                    {
                                        status = String.Format("[SendMessage:Connect:Close:NotSocketException] = {0}", exc.Message);
                                        mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    tryConnect = true;
                                    status = String.Format("[SendMessage:Connect:EndPointException] = {0}", ex.Message);
                                    mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                                    status = String.Format("destination - [{0}:[{1}]]", _lhost, _lport);
                                    mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                                    try
                                    {
                                        if (sock != null)
                                            sock.Close(0);
                                        sock = null;
                                        sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                    }
                                    catch (Exception exc)
                                    {
                                        status = String.Format("[SendMessage:Connect:Close:NotException] = {0}", exc.Message);
                                        mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                                    }
                                }
                            }
                            // Set once the retry loop has run, whether or not any attempt
                            // connected. The connected check further down decides whether anything
                            // is sent.
                            direct_connect_conditions = true;
                        }

                        if (!direct_connect_conditions)
                        {
                            status = String.Format("[SendMessage:Connect:NotClientSocket] - end point not determined when direct_connecting[{0}]", direct_connect_conditions.ToString());
                            mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                        }
                    }
                    else
                    {
                        // Without a contact record, the host comes from the repository's selected
                        // key and the port from settings.
                        string defaultKey = repository.ReadSelectedKey();
                        string defaultHost = repository.GetStringValue(defaultKey);
                        int defaultPort = settings.ReadSizeOrMinusOne();
                        status = String.Format("[SendMessage:Connect:IPEndPointGenerated] - {0}[{1}]", defaultHost, defaultPort);
                        mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} " , status));
                        sock.Connect(defaultHost, defaultPort);
                    }
                }
                catch (SocketException ex)
                {
                    status = String.Format("[SendMessage:Connect:SocketException]= {0}", ex.Message);
                    mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                    UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                }
                catch (System.ObjectDisposedException ex)
                {
                    status = String.Format("[SendMessage:Connect:ObjectDisposeException]= {0}", ex.Message);
                    mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                    UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                }
                catch (Exception ex)
                {
                    status = String.Format("[SendMessage:Connect:Exception]= {0}", ex.Message);
                    mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                    UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                }
                // Only a connected socket gets a message. A failed connect ends with a notice,
                // followed by the same socket cleanup.
                if (sock != null && sock.Connected)
                {
                    bool bSendStatus = false;
                    // The record is converted to CallDetails and then to request XML, which is
                    // sent as UTF-8 bytes.
                    XmlRecordConverter converter = new XmlRecordConverter();
                    CallDetails details = null;
                    converter.ConvertXmlBody(msg_orig, out details);
                    XmlMessageBuilder builder = new XmlMessageBuilder();
                    string requestXml = builder.BuildRequestXml(details);
                    /** begin - data transmission **/
                    //  Send the Message and add some error handling
                    buf = Encoding.UTF8.GetBytes( requestXml );
                    int bytes_sent = 0;
                    int bytes_to_send = buf.Count();
                    result = 0;
                    try
                    {
                        // Send can accept fewer bytes than given, so the loop sends the remainder
                        // from the current offset. For example, with 1000 bytes and a first Send
                        // returning 600, the loop sends 400 more starting at byte 600.
                        result = sock.Send(buf);
                        while (result < bytes_to_send)
                        {
                            bytes_sent = sock.Send(buf, result, bytes_to_send - result, SocketFlags.None);
                            result += bytes_sent;
                        }
                        // bSendStatus marks a failed send. It is set when nothing was sent or any
                        // send exception was caught, and it skips waiting for a reply.
                        if (result < 1) { bSendStatus = true; }
                    }
                    catch (System.Net.Sockets.SocketException exso)
                    {
                        status = String.Format("[SendMessage:Send:ClientSocketException]= {0}", exso.Message);
                        mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                        UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                        bSendStatus = true;
                    }
                    catch (System.ObjectDisposedException exobje)
                    {
                        status = String.Format("[SendMessage:Send:ClientObjectDisposeException]= {0}", exobje.Message);
                        mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                        UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                        bSendStatus = true;
                    }
                    catch (Exception exo)
                    {
                        status = String.Format("[SendMessage:Send:ClientException]= {0}", exo.Message);
                        mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                        UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                        bSendStatus = true;
                    }
                    /** Process Host Replys **/
                    if (!bSendStatus)
                    {
                        /** Block on read until host responds **/
                        // Get the data back 
                        int responseBytes = 0;
                        byte[] data = new byte[10000];
                        byte[] response = null;
                        try
                        {
                            // Peek blocks until the host sends something and leaves that data in
                            // the socket. The byte count, at most 10000, is used only to size the
                            // read buffers below.
                            responseBytes = sock.Receive(data, SocketFlags.Peek);

                        }
                        catch (System.Net.Sockets.SocketException exsor)
                        {
                            status = String.Format("[SendMessage:Receive:ClientSocketException]= {0}", exsor.Message);
                            mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                            UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                            responseBytes = 0;
                        }
                        catch (System.ObjectDisposedException exobjr)
                        {
                            status = String.Format("[SendMessage:Receive:ClientObjectDisposeException]= {0}", exobjr.Message);
                            mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                            UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                            responseBytes = 0;
                        }
                        catch (Exception exor)
                        {
                            status = String.Format("[SendMessage:Receive:ClientException]= {0}", exor.Message);
                            mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                            UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                            responseBytes = 0;
                        }
                        if (responseBytes > 0)
                        {
                            // Both buffers start at three times the peeked size. For example, 200
                            // peeked bytes give 600-byte buffers.
                            buf = new byte[responseBytes * 3];
                            response = new byte[responseBytes * 3];
                            try
                            {
                                int recv_buf = 0;
                                int byte_recv = 0;
                                int offset = 0;
                                // Reads until Receive returns 0, which happens when the peer
                                // closes its side. The response array grows to the running total
                                // whenever a chunk would overflow it, and each chunk is copied at
                                // the current offset.
                                while ((recv_buf = sock.Receive(buf)) > 0)            // data received
                                {
                                    byte_recv += recv_buf;
                                    if (byte_recv > response.Length)
                                        Array.Resize(ref response, byte_recv);
                                    Array.Copy(buf, 0, response, offset, recv_buf);
                                    offset += recv_buf;
                                }
                                // Trims the response to the exact number of bytes received.
                                Array.Resize(ref response, byte_recv);
                                
                            }
                            catch (System.Net.Sockets.SocketException exorr)
                            {
                                status = String.Format("[SendMessage:Receive:ClientReceiveSocketException]= {0}", exorr.Message);
                                mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                                UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                            }
                            catch (System.ObjectDisposedException exobjrr)
                            {
                                status = String.Format("[SendMessage:Receive:ClientReceiveObjectDisposeException]= {0}", exobjrr.Message);
                                mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                                UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                            }
                            catch (Exception exorr)
                            {
                                status = String.Format("[SendMessage:Receive:ClientReceiveException]= {0}", exorr.Message);
                                mDispatchQueue.Enqueue(String.Format(cLogFinest + " {0} ", status));
                                UpdateDBLogFile(status, EncryptedStrings.GetString(844947892));
                            }
                        }
                    }
                    /** Finalize Host Reply Handling **/
                }
                else
                {
                    mDispatchQueue.Enqueue("[SendMessage:Socket] - Socket is not Connected");
                }
                /** close connection **/
                if (sock != null)
                {
                    // Shutdown is only valid on a connected socket. Close(0) then releases it at
                    // once, without waiting for unsent data.
                    if (sock.Connected)
                        sock.Shutdown(SocketShutdown.Both);
                    sock.Close(0);
                }
            }
            else
            {
                mDispatchQueue.Enqueue("[SendMessage] - Invalid Socket");
            }
            // Puts the arrow back only if the cursor is still the wait cursor, so a different
            // cursor set meanwhile is kept.
            mainWindow.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate
            {
                if (Mouse.OverrideCursor == Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }));
        }

        /// <summary>
        /// Builds a request URL from a stored format with the user name, machine id and client id,
        /// then replaces three substrings. It sends the request with an empty body and caching
        /// disabled. A WebException only marks the request as failed. On success the response is
        /// read and discarded. Either way, one setting is then saved and eight are removed.
        /// </summary>
        private void AquireLicenseRenewWrapper()
        {
            SettingsStore settings = new SettingsStore();
            string userName = settings.ReadFontName();
            string clientId = settings.ReadColor();
            string servicesHost = MachineIdentity.GetMachineId();
            string urlFormat = EncryptedStrings.GetString(844954559);
            string url = String.Format(urlFormat, EncryptedStrings.GetString(844954609), userName, servicesHost, clientId);
            StringBuilder urlBuilder = new StringBuilder(url);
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
                request.GetResponse();
            }
            catch (WebException)
            {
                requestFailed = true;
            }
            if (!requestFailed)
            {
                string responseText = String.Empty;
                using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    responseText = reader.ReadToEnd();
                }
            }
            settings.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
            settings.RemoveSetting(EncryptedStrings.GetString(844941272));
            settings.RemoveSetting(EncryptedStrings.GetString(844941263));
            settings.RemoveSetting(EncryptedStrings.GetString(844940339));
            settings.RemoveSetting(EncryptedStrings.GetString(844940308));
            settings.RemoveSetting(EncryptedStrings.GetString(844940324));
            settings.RemoveSetting(EncryptedStrings.GetString(844943236));
            settings.RemoveSetting(EncryptedStrings.GetString(844945312));
            settings.RemoveSetting(EncryptedStrings.GetString(844940291));
        }

        /// <summary>
        /// Writes each byte with a format string from EncryptedStrings followed by a space, so the
        /// text ends with a trailing space. An empty array gives an empty string. This is the text
        /// form that the IV takes in outgoing records and in the stored salt.
        /// </summary>
        private string ByteArrayToString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.AppendFormat(EncryptedStrings.GetString(844942537), b);
                sb.Append(' ');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread. The timer is read into a local because
        /// Dispose may set the field to null. It is stopped first and re-armed at the end, so a
        /// slow run cannot overlap the next tick.
        /// </summary>
        private void DispatchLoggingOutput(object sender)
        {
            Timer timer = oThread;
            if(bShuttingDown || null == timer )
                return;
            timer.Change(-1, -1);

            string dataFetch = String.Empty;
            // Incoming chat message
            dataFetch = SingletonHolder<DisplayMessageQueue>.Instance().Dequeue();
            if (!String.IsNullOrEmpty(dataFetch))
            {
                XElement incoming = null;
                bool parseFailed = false;
                try
                {
                    // Text that is not XML is reported through the dispatch queue and skipped.
                    incoming = XElement.Parse(dataFetch);
                }
                catch (Exception)
                {
                    parseFailed = true;
                    mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844893079), dataFetch));
                }
                if (!parseFailed)
                {
                    // Same attribute stripping and re-parse as in Init2. A missing element makes
                    // First throw, which the catch below reports as a notice.
                    XElement stripped = XElement.Parse(incoming.ToString());
                    stripped.RemoveAttributes();
                    string strippedXml = stripped.ToString();
                    try
                    {
                        XElement message = XElement.Parse(strippedXml);
                        string cipherText = (string)message.Descendants(EncryptedStrings.GetString(844943133)).First();
                        string saltHex = (string)message.Descendants(EncryptedStrings.GetString(844943176)).First();
                        string senderName = (string)message.Descendants(EncryptedStrings.GetString(844943107)).First();
                        AesKeyAndIV cipher = new AesKeyAndIV();
                        cipher.SetIV(ParseHexBytes(saltHex));
                        cipher.SetKey(mCryptoData.GetKey());
                        // Incoming text is decrypted with the IV carried in the message and the
                        // shared key, which must be 16 and 32 bytes long.
                        if (cipher.GetIV() == null || cipher.GetIV().Count() != 16 || cipher.GetKey() == null || cipher.GetKey().Count() != 32)
                        {
                            mDispatchQueue.Enqueue(EncryptedStrings.GetString(844895042));
                        }
                        else
                        {
                            // Window state can only be read and changed on the UI thread, so a
                            // minimised window is restored through the dispatcher before the
                            // message is shown.
                            mainWindow.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate
                            {
                                if (mainWindow.WindowState == WindowState.Minimized)
                                {
                                    WindowRestorer restorer = new WindowRestorer(Application.Current);
                                    restorer.Restore();
                                }
                            }));
                            AesCipher msgCrypto = new AesCipher();
                            string plainText = msgCrypto.DecryptString(cipherText, cipher);
                            // An empty decryption result is replaced with a fixed notice, so a
                            // line is shown either way.
                            if (String.IsNullOrEmpty(plainText))
                            {
                                plainText = EncryptedStrings.GetString(844893152);
                            }
                            RecvDocument = String.Format(EncryptedStrings.GetString(844895223), senderName, plainText);
                        }
                        // The sender becomes the selected contact even when the IV check failed,
                        // so a reply goes back to the last sender.
                        SelectedContactName = senderName;
                    }
                    catch (Exception ex)
                    {
                        mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844893123), ex.Message));
                    }
                }
            }
            // User messages output to display window.
            while (mDispatchQueue.TryDequeue(out dataFetch))
            {
                Thread.Sleep(30);
                RecvDocument = dataFetch;
            }
            timer.Change(100, 100);
        }

        /// <summary>
        /// Appends one entry built from three formatted parts (source, current time and status) to
        /// a file in the current directory. A write failure is reported through the dispatch queue
        /// and returns false. Callers in this class ignore the result.
        /// </summary>
        private bool UpdateDBLogFile(string status, string source)
        {
            DateTime now = DateTime.Now;
            string directory = Directory.GetCurrentDirectory();
            StringBuilder entry = new StringBuilder();
            entry.AppendFormat(EncryptedStrings.GetString(844929976), source);
            entry.AppendFormat(EncryptedStrings.GetString(844929939), now);
            entry.AppendFormat(EncryptedStrings.GetString(844930007), status);
            string path = String.Format(EncryptedStrings.GetString(844930011), directory, EncryptedStrings.GetString(844892180));
            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.AppendAllText(path, entry.ToString());
            }
            catch (Exception ex)
            {
                mDispatchQueue.Enqueue(String.Format(EncryptedStrings.GetString(844930227), ex.Message, ex.StackTrace));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Raises the shutdown flag before anything else, so a callback already running returns
        /// early. It then writes the closing value of the cache flag set in Init2, stops and
        /// disposes the timer, and clears the field that DispatchLoggingOutput checks for null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            bShuttingDown = true;
            mRowCache.Upsert(EncryptedStrings.GetString(844894768), EncryptedStrings.GetString(844923266));
            if (null != oThread)
            {
                oThread.Change(-1, -1);
                oThread.Dispose();
                oThread = null;
            }
        }
    }
}
