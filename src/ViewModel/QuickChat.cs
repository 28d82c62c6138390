/*
 * Drives a peer-to-peer encrypted text chat window. Typed text is checked, AES-encrypted with the
 * shared key and a per-message IV, wrapped in an XML request and sent over TCP on a short-lived
 * thread. A BackgroundWorker binds a port, accepts connections and hands each one to its own
 * thread, which checks and decrypts the incoming XML. Every thread reports through one concurrent
 * queue, and a 100 ms timer drains it into the RecvDocument log. Callers construct the object and
 * then call Init, which lists network interfaces, reads the cached public address, checks the
 * stored license and picks a listening port. Sending or decrypting needs a key and IV, which come
 * from the generate or provide commands.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

using App.Controls;

using DALTEDOR.Desktop.PrivateMessenger.Licensing;

namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    /// <summary>
    /// View model for one conversation. Network threads never touch the UI directly: they enqueue
    /// text in _qRecvMsgQueue, and they use _hostingMainWindow's Dispatcher for cursor and window
    /// changes.
    /// </summary>
    public class QuickChat : ViewModelBase
    {
        #region Fields

        private PropertyChangeWatcher<QuickChat> _propertyWatcher;

        private String _aPartyNickName, _bPartyNickName;
        /// <summary>
        /// _recvString backs both RecvString and RecvDocument, so replacing one changes what the
        /// other returns.
        /// </summary>
        private String _selectedConnectionName, _recvString, _sendDocument, _sentXamlText;
        private String _sentText, _destinationIpPort;
        private String _listenerBasePortNumber, _iP, _vpnIpAddress;
        private Boolean _updateNow, _updateRecvNow;
        private Boolean _selectedContact;
        /// <summary>
        /// _useVpn backs IsUsingNearbyAddress. _keysProvided becomes true once a key and IV have
        /// been generated or entered, and Init reads it to decide whether to enable the start
        /// button.
        /// </summary>
        private Boolean _useVpn, _useInternet, _useIntranet, _enableStartButton, _keysProvided;
        /// <summary>
        /// _isValidateEnabled is the license gate read by both key handlers. The IsValidateEnabled
        /// property does not read it; that property shares _isGenerateEnabled instead.
        /// </summary>
        private Boolean _enableSend, _isGenerateEnabled, _isValidateEnabled, _isIpPortEnabled, _listenOnIpv6, _showTranslucentGrippies;
        private ICommand _generateKeyIvCommand, _provideKeyIvCommand, _sendCommand, _startCommand, _listenerCommand;

        /// <summary>
        /// Fires every 100 ms and moves queued status lines into RecvDocument; its callback pauses
        /// the timer while it drains.
        /// </summary>
        private Timer _displayTimer;

        /// <summary>
        /// Holds the AES key (32 bytes) and IV (16 bytes) shared by the key handlers, the SentText
        /// setter and the listener threads. A new random IV is written after every send, and each
        /// received message replaces the IV with the one it carries.
        /// </summary>
        private AesKeyAndIV _cryptoData;

        /// <summary>
        /// _maxConnectionRetryCount is set to 3 in the constructor and caps both the connect
        /// attempts in SentText and the ping attempts in IsConnected.
        /// </summary>
        private int _listeningPortNumber, _maxPreStartupValidateRetryCount, _maxConnectionRetryCount;

        /// <summary>
        /// Lines can be enqueued from any thread. Only the display timer callback dequeues them,
        /// appending each one to RecvDocument in arrival order.
        /// </summary>
        private ConcurrentQueue<String> _qRecvMsgQueue;
        /// <summary>
        /// Port numbers seen in use or already handed out by GetNextPortNumber. Entries are only
        /// ever added, so a port handed out once is never offered again by this instance.
        /// </summary>
        private ConcurrentDictionary<int, String> _activePorts;

        /// <summary>
        /// "continueListening" keeps the accept loop in DoTheListening running; Dispose sets it to
        /// false. "retrieved_Ip_Address_list" is created false in the constructor and set true when
        /// listening starts.
        /// </summary>
        private ConcurrentDictionary<String, Boolean> _flags;

        /// <summary>
        /// Maps an interface name to a TextRecord. The first text is the name, the second is the
        /// interface's IPv4 address, and the third is the public address that UpdateIP stores.
        /// </summary>
        private Dictionary<String, TextRecord> _connectionNameIpNameDictionary;

        private ListCollectionView _connectionNames;

        /// <summary>
        /// Runs DoListening. RunWorkerAsync is only called when IsBusy is false, because starting a
        /// busy worker throws.
        /// </summary>
        private BackgroundWorker _listener;

        /// <summary>
        /// Captured from Application.Current.MainWindow in the constructor; its Dispatcher is how
        /// background threads reach UI state.
        /// </summary>
        private Window _hostingMainWindow;

        /// <summary>
        /// Mode read from RowCache at construction and copied into _recordKind, which becomes the
        /// channel id of every outgoing CallRecord.
        /// </summary>
        private String _cachedMode;

        private String _recordKind;

        private Boolean _isBusy;

        private String _busyText;
        private Guid _registrationId;
        private string _title;

        #endregion

        public event EventHandler _generateKeyIvButtonHandler;

        public event EventHandler _provideKeyIvButtonHandler;

        public event EventHandler _startListenerButtonHandler;

        /// <summary>
        /// Neither RegistrationID nor Title raises PropertyChanged, so bindings do not see values
        /// assigned after the view has read them.
        /// </summary>
        public Guid RegistrationID
        {
            get { return _registrationId; }
            set
            {
                _registrationId = value;
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
            }
        }

        #region Properties

        #region Sent Text Node Properties

        /// <summary>
        /// Local party's name, sent as the A party of each outgoing record; "Unknown" is sent when
        /// it is empty. The setter notifies only on an actual change.
        /// </summary>
        public String APartyNickName
        {
            get
            {
                return _aPartyNickName;
            }

            set
            {
                if (_aPartyNickName != value)
                {
                    _aPartyNickName = value;
                    OnPropertyChanged("APartyNickName");
                }
            }
        }

        /// <summary>
        /// Remote party's name. A listener thread overwrites it with the A party name of each valid
        /// received record, so it follows whoever sent the latest message.
        /// </summary>
        public String BPartyNickName
        {
            get
            {
                return _bPartyNickName;
            }

            set
            {
                if (_bPartyNickName != value)
                {
                    _bPartyNickName = value;
                    OnPropertyChanged("BPartyNickName");
                }
            }
        }

        /// <summary>
        /// Assigning this replaces the whole log text, unlike RecvDocument, which appends.
        /// </summary>
        public String RecvString
        {
            get
            {
                return _recvString;
            }

            set
            {
                _recvString = value;
                OnPropertyChanged("RecvString");
            }
        }

        /// <summary>
        /// The setter appends rather than replaces. Each value is followed by Environment.NewLine
        /// and an extra carriage return, so "a" then "b" on Windows gives "a\r\n\rb\r\n\r". It is
        /// called from the timer thread, so PropertyChanged is raised off the UI thread.
        /// </summary>
        public String RecvDocument
        {
            get
            {
                return _recvString;
            }
            set
            {
                _recvString += value;
                _recvString += Environment.NewLine;
                _recvString += "\x0D";
                OnPropertyChanged("RecvDocument");
            }
        }

        public String SendDocument
        {
            get
            {
                return _sendDocument;
            }

            set
            {
                _sendDocument = value;
                OnPropertyChanged("SendDocument");
            }
        }

        /// <summary>
        /// Assigning text performs the whole send. It validates the destination, builds and
        /// encrypts a CallRecord, starts a thread to deliver it, and rotates the IV. Every failure
        /// is reported as a queued log line or as text placed in DestinationIpPort, never as an
        /// exception.
        /// </summary>
        public String SentText
        {
            get
            {
                return _sentText;
            }

            set
            {
                if (String.IsNullOrEmpty(DestinationIpPort))
                {
                    _qRecvMsgQueue.Enqueue("Cannot send message. The destination address is not valid.");
                    return;
                }

                // The 512 limit applies to the raw value before trailing characters are stripped,
                // and Length counts UTF-16 code units.
                if (value.Length > 512)
                {
                    _qRecvMsgQueue.Enqueue("This message is too long for this implementation to handle");
                    return;
                }

                // The class is negated and also contains '[', so this strips a trailing run of
                // characters that are not letters, digits or '['. "hi there!!" becomes "hi there";
                // inner spaces and punctuation stay.
                _sentText = Regex.Replace(value, @"[^[a-zA-Z0-9]+$", String.Empty);

                String[] _ipAndPort;
                int _pos;

                if ((_pos = DestinationIpPort.IndexOf(":")) <= 0)
                {
                    // The error text replaces the user's entry, so the user must type the address
                    // again; the error text itself never passes the later address check.
                    DestinationIpPort = "Invalid IP:Port Pair";
                    OnPropertyChanged("SentText");
                    return;
                }

                char[] splitChar = { Convert.ToChar(":") };

                // Only the first two pieces are examined, so anything after a second colon is
                // ignored.
                _ipAndPort = DestinationIpPort.Trim().Split(splitChar);

                IPAddress _dummy;

                var _isValidIpAddress = IPAddress.TryParse(_ipAndPort[0], out _dummy);

                if (!_isValidIpAddress)
                {
                    DestinationIpPort = "Invalid IP Address";
                    OnPropertyChanged("SentText");
                    return;
                }

                // The digits-only regex rejects forms that int.TryParse would accept, such as
                // "+50001" or " 50001". TryParse then rejects digit strings too large for int,
                // such as "99999999999".
                if (!Regex.IsMatch(_ipAndPort[1], @"^(\d)+$"))
                {
                    DestinationIpPort = "Invalid Port Number";
                    OnPropertyChanged("SentText");
                    return;
                }

                int _recvdPort = 0;

                if (!int.TryParse(_ipAndPort[1], out _recvdPort))
                {
                    DestinationIpPort = "Invalid Port Number";
                    OnPropertyChanged("SentText");
                    return;
                }

                // Accepted ports run from 50001 to 64999. 50000 and 65000 are both rejected, which
                // matches the listener's lower bound of 50001.
                if(_recvdPort <= 50000 || _recvdPort >= 65000) 
                {
                    DestinationIpPort = "Invalid Port Range";
                    OnPropertyChanged("SentText");
                    return;
                }

                var _destinationIpAddress = _ipAndPort[0];
                DestinationIpPort = String.Format("{0}:{1}", _destinationIpAddress, _recvdPort.ToString());
                _destinationAddress = _destinationIpAddress;
                _destinationPort = _recvdPort;

                var _sendTextNode = new CallRecord();

                // The channel id comes from the mode cached at construction; empty nicknames go
                // out as "Unknown".
                _sendTextNode.SetChannelId(GetRecordKind());
                _sendTextNode.BPartyNickName = String.IsNullOrEmpty(BPartyNickName) ? "Unknown" : BPartyNickName;
                _sendTextNode.APartyNickName = String.IsNullOrEmpty(APartyNickName) ? "Unknown" : APartyNickName;

                // Encrypts with the current key and IV in _cryptoData. An empty result stops the
                // send before any socket is created, and the IV is then not rotated.
                var _cryptoAlgorithms = new AesCipher();

                var _encryptedSentText = _cryptoAlgorithms.EncryptString(_sentText, _cryptoData);

                if (String.IsNullOrEmpty(_encryptedSentText))
                {
                    _qRecvMsgQueue.Enqueue("An internal error has occured while trying to encrypt the Sent Text");
                    return;
                }

                // The request contents and status code are fixed EncryptedStrings entries. A
                // listener compares the RequestContents and IncomingIPAddress elements of incoming
                // XML against these same two entries, so both ends must use matching values.
                _sendTextNode.SetPayload(_encryptedSentText);
                _sendTextNode.SetRequestContents(EncryptedStrings.GetString(844902085));
                _sendTextNode.SetStatusCode(EncryptedStrings.GetString(844905695));
                // Only the IV travels with the message, as spaced hex from ByteArrayToString; the
                // key must already be shared with the receiver through the generate or provide
                // commands.
                _sendTextNode.SetInitVector(ByteArrayToString(_cryptoData.GetIV()));

                // The plaintext is echoed to the local log only; the network gets the encrypted
                // payload.
                _qRecvMsgQueue.Enqueue(String.Format("Sending Text : {0}", _sentText));

                // Each send gets its own thread, which receives the CallRecord as its start
                // argument and runs the socket work off the UI thread.
                var _sendOutThread = new Thread(delegate(object obj)
                                                    {
                                                        var _sentTextNode = (CallRecord)obj;

                                                        var _socket = new Socket(AddressFamily.InterNetwork,
                                                                                 SocketType.Stream,
                                                                                 ProtocolType.Tcp);

                                                        if (_socket != null)
                                                        {
                                                            String _sendErrorMessage = String.Empty;

                                                            var socketError = false;

                                                            // Mouse.OverrideCursor must be set on the UI thread.
                                                            // Invoke is synchronous, so the wait cursor is
                                                            // showing before any connect attempt begins.
                                                            _hostingMainWindow.Dispatcher.Invoke(DispatcherPriority.Normal,

                                                                    (Action) (() =>

                                                        {

                                                            Mouse.OverrideCursor = Cursors.Wait;

                                                        }));

                                                            try
                                                            {
                                                                // Despite its name, this flag just means "a
                                                                // connection was made", whether by the internet path
                                                                // or the nearby-address path.
                                                                var _bothAddressesAreInternet = false;

                                                                // The internet path runs only in internet mode and
                                                                // only when the destination differs from our own
                                                                // cached public address. When _publicIpAddress has
                                                                // not been read yet it is null, so every destination
                                                                // counts as different.
                                                                if (IsUsingInternet && _publicIpAddress != _destinationAddress)
                                                                {
                                                                    // Up to _maxConnectionRetryCount attempts (3 by
                                                                    // default). The first successful Connect breaks out
                                                                    // of the loop.
                                                                    for (var _idx = 0;
                                                                         _idx < _maxConnectionRetryCount;
                                                                         _idx++)
                                                                    {
                                                                        try
                                                                        {
                                                                            _socket.Connect(_destinationAddress, _destinationPort);

                                                                            // socketError is set only by an earlier failed
                                                                            // attempt, so the success line is logged only when a
                                                                            // retry was needed; a first-attempt success stays
                                                                            // silent.
                                                                            if (socketError && _socket != null && _socket.Connected)
                                                                            {
                                                                                _qRecvMsgQueue.Enqueue(String.Format("Retry Connection to Destination succeeded. Attempt : {0}", (_idx + 1).ToString()));
                                                                            }
                                                                            
                                                                            break;
                                                                        }
                                                                        catch (SocketException e)
                                                                        {
                                                                            socketError = true;

                                                                            _qRecvMsgQueue.Enqueue(String.Format("Retry Connection to Destination {0} failed.The error code is {1}",
                                                                                                                    (_idx + 1).ToString(),
                                                                                                                    e.NativeErrorCode.ToString()));

                                                                            _qRecvMsgQueue.Enqueue(String.Format("Next attempt will try to connect to Destination Address : {0} with Port Number {1}",
                                                                                                                    _destinationAddress,
                                                                                                                    _destinationPort));

                                                                            // After a failed Connect the socket is closed with
                                                                            // no linger and replaced, so the next attempt starts
                                                                            // on a new socket.
                                                                            try
                                                                            {
                                                                                if (_socket != null) _socket.Close(0);
                                                                                _socket = null;
                                                                                _socket = new Socket(AddressFamily.InterNetwork,
                                                                                                     SocketType.Stream,
                                                                                                     ProtocolType.Tcp);
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                _sendErrorMessage = String.Format("Error on close and reset of Pending Socket {0}.",
                                                                                                                  ex.Message);
                                                                            }
                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                            socketError = true;

                                                                            _sendErrorMessage = String.Format(
                                                                                    "Retry Connection to Destination failed with error {0}.",
                                                                                    e.Message);

                                                                            _qRecvMsgQueue.Enqueue(String.Format("{0}",
                                                                                                                 _sendErrorMessage));

                                                                            _sendErrorMessage = String.Format(
                                                                                "Next attempt will try to connect to Destination Address : {0} with Port Number {1}",
                                                                                _destinationAddress,
                                                                                _destinationPort.ToString());

                                                                            _qRecvMsgQueue.Enqueue(String.Format("{0}",
                                                                                                                 _sendErrorMessage));

                                                                            try
                                                                            {
                                                                                if (_socket != null) _socket.Close(0);
                                                                                _socket = null;
                                                                                _socket = new Socket(AddressFamily.InterNetwork,
                                                                                                    SocketType.Stream,
                                                                                                    ProtocolType.Tcp);
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                _sendErrorMessage = String.Format("Error on close and reset of Pending Socket {0}.",
                                                                                                                  ex.Message);
                                                                            }
                                                                        }
                                                                    }

                                                                    // Taken from the socket's state after the loop, so
                                                                    // it is false when all attempts failed.
                                                                    _bothAddressesAreInternet = _socket != null && _socket.Connected;
                                                                }

                                                                var _intranetIpString = String.Empty;

                                                                if (IsUsingNearbyAddress && !_bothAddressesAreInternet)
                                                                {
                                                                    if (_connectionNameIpNameDictionary.ContainsKey(SelectedConnectionName))
                                                                        _intranetIpString = _connectionNameIpNameDictionary[SelectedConnectionName].GetSecondText();

                                                                    var firstDot = _destinationAddress.LastIndexOf('.');
                                                                    var mySubString = _destinationAddress.Substring(0, firstDot);
                                                                    firstDot = _intranetIpString.LastIndexOf('.');
                                                                    var myOtherSubString = _intranetIpString.Substring(0, firstDot);

                                                                    if (myOtherSubString == mySubString)
                                                                    {
                                                                        _socket.Connect(_destinationAddress, _destinationPort);
                                                                        _bothAddressesAreInternet = true;
                                                                    }
                                                                }

                                                                // Reached when neither path connected, for example
                                                                // in internet mode with nearby off when all retries
                                                                // failed.
                                                                if (!_bothAddressesAreInternet)
                                                                {
                                                                    _sendErrorMessage = String.Format("The connect value for this session is {0} since the source and destination rules are not adhered to.",
                                                                                                      _bothAddressesAreInternet.ToString());

                                                                    _qRecvMsgQueue.Enqueue(String.Format("{0}",
                                                                                                         _sendErrorMessage));
                                                                }
                                                            }
                                                            catch (SocketException socketException)
                                                            {
                                                                _sendErrorMessage = String.Format(
                                                                    "An Internal Socket Error has been encountered trying to connect to the destination. {0}",
                                                                        socketException.Message);

                                                                _qRecvMsgQueue.Enqueue(String.Format("{0}",
                                                                                                     _sendErrorMessage));
                                                                SendErrorReportXml(_sendErrorMessage,
                                                                                   EncryptedStrings.GetString(844947892));
                                                            }
                                                            catch (ObjectDisposedException objectDisposedException)
                                                            {
                                                                _sendErrorMessage = String.Format(
                                                                    "An Internal Socket Error has been encountered trying to connect to the destination. {0}",
                                                                    objectDisposedException.Message);

                                                                _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                SendErrorReportXml(_sendErrorMessage,
                                                                                   EncryptedStrings.GetString(844947892));
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                _sendErrorMessage = String.Format("An Internal Socket Error has been encountered trying to connect to the destination. {0}",
                                                                                                   ex.Message);

                                                                _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                SendErrorReportXml(_sendErrorMessage,
                                                                                   EncryptedStrings.GetString(844947892));
                                                            }

                                                            // Nothing is sent unless a connection exists. The
                                                            // CallRecord is converted to CallDetails and then to
                                                            // request XML, which is sent as UTF-8.
                                                            if (_socket != null && _socket.Connected)
                                                            {
                                                                var _sendFailed = false;

                                                                var _converter = new XmlRecordConverter();

                                                                CallDetails _callDetails = null;

                                                                _converter.ConvertXmlBody(_sentTextNode, out _callDetails);

                                                                var _requestBuilder = new XmlMessageBuilder();

                                                                var _sendRequest = _requestBuilder.BuildRequestXml(_callDetails);

                                                                var _encodedSendRequest = Encoding.UTF8.GetBytes(_sendRequest);

                                                                int _sendLength = 0;

                                                                var _count = _encodedSendRequest.Count();

                                                                var _sentBytes = 0;

                                                                try
                                                                {
                                                                    // Send may accept fewer bytes than requested, so the
                                                                    // loop continues from the offset already sent. With
                                                                    // 1200 bytes and a first Send of 1000, the loop
                                                                    // sends the remaining 200 starting at offset 1000.
                                                                    _sentBytes = _socket.Send(_encodedSendRequest);
                                                                    while (_sentBytes < _count)
                                                                    {
                                                                        _sendLength = _socket.Send(_encodedSendRequest, _sentBytes, _count - _sentBytes,
                                                                                                   SocketFlags.None);
                                                                        _sentBytes += _sendLength;
                                                                    }

                                                                    // A send counts as failed only when not a single
                                                                    // byte went out.
                                                                    if (_sentBytes < 1) _sendFailed = true;
                                                                }
                                                                catch (SocketException e)
                                                                {
                                                                    _sendErrorMessage = String.Format("A SocketException encountered while sending the transmission : {0}", e.Message);
                                                                    _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                    SendErrorReportXml(_sendErrorMessage,
                                                                                       "A Socket Exception has been encountered while trying to send Encrypted Text. Check the query for more details.");
                                                                    _sendFailed = true;
                                                                }
                                                                catch (ObjectDisposedException e)
                                                                {
                                                                    _sendErrorMessage = String.Format("An ObjectDisposedException has encountered when trying to send transmission : {0}", e.Message);
                                                                    _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                    SendErrorReportXml(_sendErrorMessage,
                                                                                       "An ObjectDisposedException has been encountered while trying to send Encrypted Text. Check the query for more details.");
                                                                    _sendFailed = true;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    _sendErrorMessage = String.Format("A general error has occured when trying to send transmission : {0}",ex.Message);
                                                                    _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                    SendErrorReportXml(_sendErrorMessage,
                                                                                       "An Internal Socket Error has been encountered while trying to send Encrypted Text. Check the query for more details.");
                                                                    _sendFailed = true;
                                                                }

                                                                // After a successful send the thread waits for a
                                                                // reply. The Peek receive blocks until data arrives
                                                                // or the peer closes, and it returns 0 on a close
                                                                // without a reply, which is what happens after a
                                                                // valid message because the listener sends nothing
                                                                // back and shuts down.
                                                                if (!_sendFailed)
                                                                {
                                                                    var _peekBytes = 0;

                                                                    var _buffer = new Byte[10000];

                                                                    byte[] buffer = null;

                                                                    try
                                                                    {
                                                                        _peekBytes = _socket.Receive(_buffer, SocketFlags.Peek);
                                                                    }
                                                                    catch (SocketException e)
                                                                    {
                                                                        _sendErrorMessage = String.Format("A SocketException encountered while sending the transmission : {0}", e.Message);
                                                                        _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                        SendErrorReportXml(_sendErrorMessage,
                                                                                           "A Socket Exception has been encountered while trying to check Encrypted Text Receipt. Check the query for more details.");
                                                                        _peekBytes = 0;
                                                                    }
                                                                    catch (ObjectDisposedException e)
                                                                    {
                                                                        _sendErrorMessage = String.Format("An ObjectDisposedException has encountered when trying to send transmission : {0}", e.Message);
                                                                        _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                        SendErrorReportXml(_sendErrorMessage,
                                                                                           "An ObjectDisposedException has been encountered while trying to check Encrypted Text Receipt. Check the query for more details.");
                                                                        _peekBytes = 0;
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        _sendErrorMessage = String.Format("A general error has occured when trying to send transmission : {0}",ex.Message);
                                                                        _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                        SendErrorReportXml(_sendErrorMessage,
                                                                                           "An Internal Socket Error has been encountered while trying to check Encrypted Text Receipt. Check the query for more details.");
                                                                        _peekBytes = 0;
                                                                    }

                                                                    if (_peekBytes > 0)
                                                                    {
                                                                        // The chunk buffer is three times the peeked size.
                                                                        // The loop reads until Receive returns 0, meaning
                                                                        // the peer closed its side, and grows the
                                                                        // accumulated buffer with each chunk. A 100-byte
                                                                        // peek gives a 300-byte chunk buffer; one 100-byte
                                                                        // read followed by 0 leaves a 100-byte result.
                                                                        _buffer = new Byte[_peekBytes*3];
                                                                        /* 3 Times the Peeked size */

                                                                        buffer = new byte[_peekBytes*3];

                                                                        try
                                                                        {
                                                                            int _myBufferSize = 0, _totalBytes = 0, _summedBytes = 0;

                                                                            while ((_myBufferSize = _socket.Receive(_buffer)) > 0)
                                                                            {
                                                                                _totalBytes += _myBufferSize;
                                                                                Array.Resize(ref buffer, Math.Max(buffer.Length, _summedBytes + _myBufferSize));
                                                                                Array.Copy(_buffer, 0, buffer, _summedBytes, _myBufferSize);
                                                                                _summedBytes += _myBufferSize;
                                                                            }

                                                                            // Trims the accumulated buffer to exactly the bytes
                                                                            // received, dropping the unused part of the initial
                                                                            // three-times allocation.
                                                                            Array.Resize(ref buffer, _totalBytes);
                                                                        }
                                                                        catch (SocketException e)
                                                                        {
                                                                            _sendErrorMessage = String.Format("A SocketException encountered while sending the transmission : {0}", e.Message);
                                                                            _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                            SendErrorReportXml(_sendErrorMessage,
                                                                                               "A Socket Exception has been encountered while trying to check Encrypted Text Receipt Buffer. Check the query for more details.");
                                                                        }
                                                                        catch (ObjectDisposedException e)
                                                                        {
                                                                            _sendErrorMessage = String.Format("An ObjectDisposedException has encountered when trying to send transmission : {0}", e.Message);
                                                                            _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                            SendErrorReportXml(_sendErrorMessage,
                                                                                               "An ObjectDisposedException has been encountered while trying to check Encrypted Text Receipt Buffer. Check the query for more details.");
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            _sendErrorMessage = String.Format("A general error has occured when trying to send transmission : {0}",ex.Message);
                                                                            _qRecvMsgQueue.Enqueue(String.Format("{0}",_sendErrorMessage));
                                                                            SendErrorReportXml(_sendErrorMessage,
                                                                                               "An Internal Socket Error has been encountered while trying to check Encrypted Text Receipt Buffer. Check the query for more details.");
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                                _qRecvMsgQueue.Enqueue("Socket could not be connected or was reset. Nothing to send...");

                                                            // An orderly shutdown is done only when still
                                                            // connected; the close uses no linger.
                                                            if (_socket != null && _socket.Connected)
                                                            {
                                                                _socket.Shutdown(SocketShutdown.Both);
                                                                _socket.Close(0);
                                                            }
                                                        }
                                                        else _qRecvMsgQueue.Enqueue("The socket was not able to be instantiated.");

                                                        
                                                        // Restores the arrow only if the cursor is still the
                                                        // wait cursor this thread set, so a cursor set
                                                        // elsewhere in the meantime is left alone.
                                                        _hostingMainWindow.Dispatcher.Invoke(DispatcherPriority.Normal,

                                                            (Action)(() =>

                                                                {

                                                                    if (Mouse.OverrideCursor == Cursors.Wait) Mouse.OverrideCursor = Cursors.Arrow;

                                                                }));

                                                        return;
                                                    });

                // The thread takes the record, which already holds the IV as hex text, so rotating
                // the IV below does not change what this message carries.
                _sendOutThread.Start(_sendTextNode);

                // Zeroes the array returned by GetIV and fills it with fresh random bytes, so the
                // next message uses a different IV even with the same key.
                Array.Clear(_cryptoData.GetIV(), 0, 16);
                var _keyIVRandomizer = new RNGCryptoServiceProvider();
                _keyIVRandomizer.GetBytes(_cryptoData.GetIV());

                OnPropertyChanged("SentText");
            }
        }

        public String SentXamlText
        {
            get
            {
                return _sentXamlText;
            }

            set
            {
                _sentXamlText = value;
                OnPropertyChanged("SentXamlText");
            }
        }
        #endregion

        /// <summary>
        /// Plain notifying flags; the key handlers and Init switch EnableSend, EnableStartButton
        /// and IsIpPortEnabled together.
        /// </summary>
        public Boolean SelectedContact
        {
            get
            {
                return _selectedContact;
            }
            set
            {
                _selectedContact = value;
                OnPropertyChanged("SelectedContact");
            }
        }

        public Boolean EnableSend
        {
            get
            {
                return _enableSend;
            }
            set
            {
                _enableSend = value;
                OnPropertyChanged("EnableSend");
            }
        }


        public Boolean EnableStartButton
        {
            get { return _enableStartButton;  }

            set
            {
                _enableStartButton = value;
                OnPropertyChanged("EnableStartButton");
            }
        }

        public Boolean UpdateNow 
        {
            get
            {
                return _updateNow;
            }
            set
            {
                _updateNow = value;
                OnPropertyChanged("UpdateNow");
            }
        }

        public Boolean UpdateRecvNow
        {
            get
            {
                return _updateRecvNow;
            }
            set
            {
                _updateRecvNow = value;
                OnPropertyChanged("UpdateRecvNow");
            }
        }

        /// <summary>
        /// Read by the send thread to decide whether to try the internet path with retries.
        /// </summary>
        public Boolean IsUsingInternet
        {
            get { return _useInternet;  }
            set
            {
                _useInternet = value;

                OnPropertyChanged("IsUsingInternet");

            }
        }

        public Boolean IsUsingIntranet
        {
            get { return _useIntranet; }
            set
            {
                _useIntranet = value;
                OnPropertyChanged("IsUsingIntranet");
            }
        }

        /// <summary>
        /// Backed by _useVpn. Setting it to true starts the listener if it is not already running
        /// and sets the continue flag. Setting it to false does not stop a running listener. The
        /// constructor assigns false, so construction alone does not start listening.
        /// </summary>
        public Boolean IsUsingNearbyAddress
        {
            get
            {
                return _useVpn;
            }
            set
            {
                _useVpn = value;

                if (_useVpn)
                {
                    if (!_listener.IsBusy) _listener.RunWorkerAsync();
                    _flags["continueListening"] = true;
                }

                OnPropertyChanged("IsUsingNearbyAddress");
            }
        }

        /// <summary>
        /// The setter installs ConnectionNameComparer as the view's custom sort, so the assigned
        /// value must not be null.
        /// </summary>
        public ListCollectionView ConnectionNames
        {
            get
            {
                return _connectionNames;
            }

            set
            {
                _connectionNames = value;
                _connectionNames.CustomSort =
                    new ConnectionNameComparer();
                OnPropertyChanged("ConnectionNames");
            }
        }

        /// <summary>
        /// Used as the key into _connectionNameIpNameDictionary by the listener (bind address), by
        /// UpdateIP and by the nearby-address send path. Changing it does not call UpdateIP.
        /// </summary>
        public String SelectedConnectionName 
        {
            get
            {
                return _selectedConnectionName;
            }
            set
            {
                _selectedConnectionName = value;
                OnPropertyChanged("SelectedConnectionName");
            } 
        }

        /// <summary>
        /// Holds both the user's "ip:port" entry and the error text that SentText writes back after
        /// a failed check.
        /// </summary>
        public String DestinationIpPort 
        {
            get
            {
                return _destinationIpPort;
            }
            set
            {
                _destinationIpPort = value;
                OnPropertyChanged("DestinationIpPort");
            } 
        }

        /// <summary>
        /// Only a non-empty digit string that fits in an int is stored; anything else keeps the
        /// previous value. PropertyChanged is raised either way, so a binding re-reads and shows
        /// the kept value. Range is not checked here: DoTheListening rejects values below 50001.
        /// </summary>
        public String ListenerBasePortNumber
        {
            get
            {
                return _listenerBasePortNumber;
            }
            set
            {
                if (!String.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^(\d)+$"))
                {
                    int _itmp = 0;

                    if (int.TryParse(value, out _itmp))
                    {
                        _listenerBasePortNumber = value;
                    }
                }
                OnPropertyChanged("ListenerBasePortNumber");
            }
        }

        /// <summary>
        /// Set by UpdateIP to the selected interface's IPv4 address; it raises no notification.
        /// </summary>
        public String IP
        {
            get
            {
                return _iP;
            }

            private set
            {
                _iP = value;
            }
        }
        public string BusyText
        {
            get
            {
                return _busyText;
            }
            set
            {
                _busyText = value;

                OnPropertyChanged("BusyText");
            }
        }
        /// <summary>
        /// Set to false when the listener fails to bind; nothing shown here sets it to true.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                _isBusy = value;

                OnPropertyChanged("IsBusy");
            }
        }
        #region Dependent Fields

        public Boolean IsGenerateEnabled
        {
            get
            {
                return _isGenerateEnabled;
            }
            set
            {
                _isGenerateEnabled = value;
                OnPropertyChanged("IsGenerateEnabled");
            }
        }

        
        /// <summary>
        /// Reads and writes _isGenerateEnabled, the same field as IsGenerateEnabled, so the two
        /// properties always report the same value. The license gate used by the key handlers is
        /// the separate _isValidateEnabled field.
        /// </summary>
        public Boolean IsValidateEnabled
        {
            get { return _isGenerateEnabled;  }
            set
            {
                _isGenerateEnabled = value;
                OnPropertyChanged("IsValidateEnabled");
            }
        }

        public Boolean IsIpPortEnabled
        {
            get
            {
                return _isIpPortEnabled;
            }
            set
            {
                _isIpPortEnabled = value;
                OnPropertyChanged("IsIpPortEnabled");
            }
        }
        #endregion
#endregion

        #region Methods

        /// <summary>
        /// Outside the designer, builds the shared collections first, because the handlers, the
        /// timer and the IsUsingNearbyAddress setter all use them. It then wires the key and start
        /// handlers, the listener and the display timer. Init must be called afterwards to load
        /// interfaces and the license.
        /// </summary>
        public QuickChat()
        {
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                _editIpOverride = false;

                DisplayName = "Conversation To ...";
                _qRecvMsgQueue = new ConcurrentQueue<string>();
                _connectionNameIpNameDictionary = new Dictionary<string, TextRecord>();
                _activePorts = new ConcurrentDictionary<int, string>();
                _flags = new ConcurrentDictionary<string, Boolean>();

                SelectedContact = false;
                _listenOnIpv6 = false;
                _isValidateEnabled = false;
                // Both flag keys are created here, so later indexer reads in the listener and the
                // setters do not throw KeyNotFoundException.
                _flags["continueListening"] = false;
                _flags["retrieved_Ip_Address_list"] = false;
                _maxConnectionRetryCount = 3;

                _propertyWatcher = new PropertyChangeWatcher<QuickChat>(this);

                _cryptoData = new AesKeyAndIV();

                // The mode read here becomes the channel id stamped on every outgoing record.
                var _rowCache = new RowCache();
                _cachedMode = _rowCache.GetMode();
                SetRecordKind(_cachedMode);

                // Runs only after Init has validated the license. It clears the 16-byte IV and the
                // 32-byte key, fills the IV from the RNG, and derives the key as SHA-256 of 512
                // random bytes, which gives exactly 32 bytes for AES-256. Both values are logged
                // as spaced hex so they can be handed to recipients, and sending is then enabled.
                _generateKeyIvButtonHandler += delegate
                                                     {
                                                         if (_isValidateEnabled)
                                                         {
                                                             Array.Clear(_cryptoData.GetIV(), 0, 16);
                                                             Array.Clear(_cryptoData.GetKey(), 0, 32);

                                                             var _keyIVRandomizer = new RNGCryptoServiceProvider();

                                                             _keyIVRandomizer.GetBytes(_cryptoData.GetIV());

                                                             var _random512 = new Byte[512];

                                                             _keyIVRandomizer.GetBytes(_random512);

                                                             SHA256 sha256Managed = new SHA256Managed();

                                                             _cryptoData.SetKey(sha256Managed.ComputeHash(_random512));

                                                             var _formatBuff = ByteArrayToString(_cryptoData.GetIV());

                                                             _qRecvMsgQueue.Enqueue(String.Format("Key : {0}", _formatBuff));

                                                             _formatBuff = ByteArrayToString(_cryptoData.GetKey());

                                                             _qRecvMsgQueue.Enqueue(String.Format("IV : {0}", _formatBuff));
                                                             _qRecvMsgQueue.Enqueue("");
                                                             _qRecvMsgQueue.Enqueue("Sender AES Key and IV created ok. Terminate ERD session and restart to generate new Session Key and IV.");
                                                             _qRecvMsgQueue.Enqueue("Now provide the Sender AES Key and IV to the recipients...");

                                                             EnableSend = true;
                                                             _keysProvided = true;
                                                             IsIpPortEnabled = true;
                                                             EnableStartButton = true;
                                                         }
                                                         else
                                                         {
                                                             _qRecvMsgQueue.Enqueue(String.Format("License is invalid. Please provide valid License and License ID to Generate Sender Key and IV."));
                                                             _isValidateEnabled = false;
                                                             EnableSend = false;
                                                             _keysProvided = false;
                                                             IsIpPortEnabled = false;
                                                             EnableStartButton = false;
                                                         }
                                                     };

                // Also gated by the license flag. It shows KeyEntryWindow modally, owned by the
                // main window, and only a true dialog result replaces the key and IV with the
                // entered bytes; cancelling or closing disables sending.
                _provideKeyIvButtonHandler += delegate
                                              {
                                                  if (_isValidateEnabled)
                                                  {
                                                      var _enterKeyIv = new KeyEntryWindow {Owner = Application.Current.MainWindow};

                                                      bool? _result = _enterKeyIv.ShowDialog();

                                                      if (_result == true)
                                                      {
                                                          Array.Clear(_cryptoData.GetIV(), 0, 16);
                                                          Array.Clear(_cryptoData.GetKey(), 0, 32);

                                                          _cryptoData.SetIV(_enterKeyIv.GetIvBytes());
                                                          _cryptoData.SetKey(_enterKeyIv.GetKeyBytes());

                                                          _qRecvMsgQueue.Enqueue("Valid Sender Key and IV provided.");
                                                          _qRecvMsgQueue.Enqueue(
                                                              "Terminate session to retrieve a new key and IV.");
                                                          _qRecvMsgQueue.Enqueue(
                                                              "Sender AES Key and IV created ok. Terminate ERD session and restart to generate new Session Key and IV.");
                                                          _qRecvMsgQueue.Enqueue(
                                                              "Now provide the Sender AES Key and IV to the recipients...");


                                                          EnableSend = true;
                                                          _keysProvided = true;
                                                          EnableStartButton = true;
                                                          IsIpPortEnabled = true;
                                                      }
                                                      else
                                                      {
                                                          _qRecvMsgQueue.Enqueue(string.Format(
                                                              "Did Not receive both a valid Key and IV - please try again."));
                                                          _qRecvMsgQueue.Enqueue(
                                                              "Empty or non-conforming values provided.");

                                                          _keysProvided = false;
                                                          EnableSend = false;
                                                          EnableStartButton = false;
                                                          IsIpPortEnabled = false;

                                                      }
                                                  }
                                                  else
                                                  {
                                                      _qRecvMsgQueue.Enqueue(
                                                          "License is no longer valid. Please provide new values for License and License ID.");
                                                      _isValidateEnabled = false;
                                                      EnableSend = false;
                                                      EnableStartButton = false;
                                                      IsIpPortEnabled = false;
                                                  }
                                              };

                // The start command's handler disables the start button and starts the listener
                // worker.
                _startListenerButtonHandler += StartButtonClicked;

                

                // DoListening runs on a thread-pool thread when RunWorkerAsync is called.
                _listener = new BackgroundWorker();
                _listener.DoWork += DoListening;

                KeyApplication.GetSharedContext().Register(this);

                // Change(-1, -1) stops the timer, so a slow drain cannot overlap the next tick.
                // Every queued line is appended through RecvDocument, and the 100 ms period is
                // then restored.
                _displayTimer = new Timer(delegate
                                              {
                                                  _displayTimer.Change(-1, -1);
                                                  String _localDocument = String.Empty;

                                                  while (_qRecvMsgQueue.TryDequeue(out _localDocument))
                                                  {
                                                      RecvDocument = _localDocument;
                                                  }

                                                  _displayTimer.Change(100, 100);
                                              }
                                         );

                _displayTimer.Change(100, 100);

                // Captured once here, so a main window must already exist when this view model is
                // created.
                _hostingMainWindow = Application.Current.MainWindow;

                // Defaults to internet mode with nearby-address mode off. The start button stays
                // disabled until a key exists and the license passes.
                IsUsingInternet = true;
                IsUsingIntranet = false;
                IsUsingNearbyAddress = false;
                EnableStartButton = false;
            }

            _keysProvided = false;
        }

        /// <summary>
        /// Must run after the constructor. InitConnections has to come before UpdateIP, because
        /// UpdateIP needs the SelectedConnectionName that InitConnections picks. The method then
        /// checks that all stored license fields are present before any activation check is
        /// attempted.
        /// </summary>
        public void Init()
        {
            _maxPreStartupValidateRetryCount = 0;
            EnableSend = false;

            InitConnections();

            UpdateIP();

            var _stConSettings = new SettingsStore();

            var _validSecSettings = _stConSettings.ReadLockFlag();

            var _accountNumber = _stConSettings.ReadFontName().Trim();

            // Each required stored value that is empty clears _validSecSettings; checking
            // continues so every missing value is evaluated.
            if (String.IsNullOrEmpty(_accountNumber)) _validSecSettings = false;

            var _registeredDomain = _stConSettings.ReadColor().Trim();

            if (String.IsNullOrEmpty(_registeredDomain)) _validSecSettings = false;

            var _productId = _stConSettings.ReadUnitName().Trim();

            if (String.IsNullOrEmpty(_productId)) _validSecSettings = false;


            String _tempKey;
            String _callInUrl;


            var _machineId = MachineIdentity.GetMachineId();

            _tempKey = _stConSettings.ReadHeader();
            if (String.IsNullOrEmpty(_tempKey))
            {
                _validSecSettings = false;
            }

            _callInUrl = _stConSettings.ReadPrefix();

            if (!String.IsNullOrEmpty(_callInUrl))
            {
                // The stored prefix is percent-escaped and is unescaped here before use.
                _callInUrl = Uri.UnescapeDataString(_callInUrl);
            }
            else
            {
                _validSecSettings = false;
            }

            // Runs only when every required setting was present. Inside, a failed activation still
            // goes on to assign a listening port, because the port code follows the inner if/else.
            if (_validSecSettings)
            {
                _showTranslucentGrippies = _stConSettings.ReadEnabledFlag();

                // Strips two fixed URL prefixes from the unescaped value.
                _callInUrl = _callInUrl.Replace("http://www.vendor.example/", String.Empty);
                _callInUrl = _callInUrl.Replace("http://vendor.example/", String.Empty);

                _stConSettings.ReadLabel();

                // Builds a license request carrying the product id, then checks it together with
                // the account number, the UTF-8 bytes of the stored header, this machine's id and
                // the registered domain.
                IRecordProvider _licenseCheck = GetService<IRecordProvider>();

                var c_FixedSlat = _licenseCheck.CreateLicenseRequest();

                c_FixedSlat.SetUnitName(_productId);

                var _utf8Bytes = Encoding.UTF8.GetBytes(_tempKey);

                LicenseActivation _lic = new LicenseActivation(c_FixedSlat, _accountNumber, _utf8Bytes, _machineId,
                                                             _registeredDomain);

                // On failure, logs the LICENSE_STATUS name. An Expired status also calls
                // GetNewInformation, which clears the stored license values, so later Init calls
                // fail at the missing-value checks.
                if (!_lic.Validate())
                {
                    var _licenseCheckResult = _lic.GetStatus();

                    _qRecvMsgQueue.Enqueue(String.Format("License Information is invalid. The error reason is {0}",
                                    Enum.GetName(typeof(LICENSE_STATUS), _licenseCheckResult)));

                    _validSecSettings = false;

                    if (_licenseCheckResult == LICENSE_STATUS.Expired) GetNewInformation();

                }
                else
                {
                    // After activation passes, a second check hashes a formatted string of the
                    // machine id and domain and compares it with the stored "lic" setting. On a
                    // mismatch the method returns at once, so no port is assigned and the closing
                    // disable block is skipped.
                    string _machineIdTmp = MachineIdentity.GetMachineId();

                    HexHashUtil _computation = new HexHashUtil();

                    var _computeLicenseString = _computation.HashText(
                        String.Format(EncryptedStrings.GetString(844953986), _machineIdTmp, _registeredDomain), false);

                    var _configurationLicenseString = _stConSettings.GetSettingText("lic");

                    if (_configurationLicenseString != _computeLicenseString)
                    {
                        _qRecvMsgQueue.Enqueue("Internal Protection less than expected.");
                        _qRecvMsgQueue.Enqueue("Termination recommended.");
                        return;
                    }

                    _qRecvMsgQueue.Enqueue("License information validated ok.");

                    // Opens the license gate for both key handlers and enables the generate and
                    // validate buttons.
                    _isValidateEnabled = true;
                    IsGenerateEnabled = true;
                    IsValidateEnabled = true;


                    // The start button is enabled only when a key and IV already exist; otherwise
                    // the key handlers enable it later.
                    if (_keysProvided)
                    {
                        EnableStartButton = true;
                    }
                }


                // Picks the first free port above the configured base and reserves it in
                // _activePorts. Assigning it through ListenerBasePortNumber runs that property's
                // digit check.
                _listeningPortNumber = GetNextPortNumber(true);

                _qRecvMsgQueue.Enqueue(String.Format("Automatically assigned listening port number : {0}",
                                                        _listeningPortNumber.ToString()));

                _qRecvMsgQueue.Enqueue("");

                ListenerBasePortNumber = _listeningPortNumber.ToString();
            }

            // Any missing setting or failed activation ends here, closing the license gate and
            // disabling sending, generation and start.
            if (!_validSecSettings)
            {
                _qRecvMsgQueue.Enqueue(String.Format(
                    "License is no longer valid. Please provide new values for License and License ID."));
                _isValidateEnabled = false;
                EnableSend = false;
                IsValidateEnabled = false;
                IsGenerateEnabled = false;
                EnableStartButton = false;
            }
        }

        public ICommand GenerateKeyIvCommand
        {
            get
            {
                // Returns the stored command when one is set, otherwise a new RelayCommand. Either
                // way, executing it raises the generate event whose handler the constructor
                // attached.
                return _generateKeyIvCommand ?? new RelayCommand(x =>
                { GenerateKeyIv(); });
            }
        }

        void GenerateKeyIv()
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            var generateKeyButtonHandler = _generateKeyIvButtonHandler;
            if (generateKeyButtonHandler != null) generateKeyButtonHandler(this, EventArgs.Empty);
        }

        public ICommand ProvideKeyIvCommand
        {
            get
            {
                return _provideKeyIvCommand ?? new RelayCommand(x => provideKeyIv());
            }
        }

        void provideKeyIv()
        {
            var handler = _provideKeyIvButtonHandler;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public ICommand ListenerCommand
        {
            get
            {
                return _listenerCommand ??
                       new RelayCommand(x => this.StartListener());
            }
        }

        private void StartListener()
        {
            var handler = _startListenerButtonHandler;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disables the start button so it cannot be clicked again. The IsBusy check avoids the
        /// exception RunWorkerAsync throws on a running worker.
        /// </summary>
        private void StartButtonClicked(object sender, EventArgs e)
        {

            EnableStartButton = false;
            if (!_listener.IsBusy) _listener.RunWorkerAsync();
        }

        /// <summary>
        /// Written by the SentText setter and read by its send thread when connecting.
        /// </summary>
        private string _destinationAddress;

        private string GetRecordKind()
        {
            return _recordKind;
        }

        private void SetRecordKind(string value)
        {
            _recordKind = value;
        }

        private int _destinationPort;

        /// <summary>
        /// Our public address as last read by UpdateIP; the send thread compares it with the
        /// destination to decide whether to take the internet path.
        /// </summary>
        private string _publicIpAddress;

        private Boolean _editIpOverride;

        /// <summary>
        /// Worker entry point; the result stored in e.Result is the listener's return value, which
        /// is always 0.
        /// </summary>
        private void DoListening(object sender, DoWorkEventArgs e)
        {
            var backgroundWorker = sender as BackgroundWorker;

            e.Result = DoTheListening(backgroundWorker);
        }

        /// <summary>
        /// Runs on the worker thread. It checks the port and the bind address, binds and listens,
        /// then accepts connections until "continueListening" is false, starting one thread per
        /// accepted socket. It returns 0 whether it fails early or stops normally.
        /// </summary>
        private int DoTheListening(BackgroundWorker backgroundWorker)
        {
            var _serverIpString = String.Empty;

            // In IPv4 mode the bind address is the selected interface's IPv4 address, so with no
            // interface selected there is nothing to bind.
            if (SelectedConnectionName != null && _connectionNameIpNameDictionary.ContainsKey(SelectedConnectionName))
                _serverIpString = _connectionNameIpNameDictionary[SelectedConnectionName].GetSecondText();

            _qRecvMsgQueue.Enqueue("Listening started...");

            // Set at the start, so clearing the flag before the worker starts does not prevent
            // listening.
            _flags["continueListening"] = true;

            Socket _serverListener = null;

            IPEndPoint _myEndPoint = null;

            var _retVal = true;

            // An empty or unparsable port marks the attempt invalid. If the text is not all
            // digits, _listeningPortNumber keeps its earlier value.
            if (String.IsNullOrEmpty(ListenerBasePortNumber))
            {
                _retVal = false;
                _qRecvMsgQueue.Enqueue("Invalid Listening port. Will automatically generate one and display shortly...");
            }
            else if (Regex.IsMatch(ListenerBasePortNumber, @"^[0-9]+$"))
            {
                _listeningPortNumber = 0;

                if (!int.TryParse(ListenerBasePortNumber, out _listeningPortNumber))
                {
                    _retVal = false;
                    _qRecvMsgQueue.Enqueue("Invalid Listening port. Will automatically generate one and display shortly...");
                }
            }

            if (String.IsNullOrEmpty(_serverIpString) && !_listenOnIpv6)
            {
                _retVal = false;
                _qRecvMsgQueue.Enqueue("No listening address: no connection name is selected.");
            }

            // The lower bound matches the send-side range. A failed parse leaves 0 here, which is
            // rejected too.
            if (_listeningPortNumber < 50001)
            {
                _retVal = false;
                _qRecvMsgQueue.Enqueue(String.Format(
                    "Invalid Listening port  {0}. Will automatically generate one and display shortly...",
                    _listeningPortNumber.ToString()));
            }

            if (_retVal)
            {
                // In IPv6 mode, clearing IPv6Only makes a dual-mode socket, so it also accepts
                // IPv4 clients, and it binds to any address instead of the selected interface.
                if (_listenOnIpv6)
                {
                    _serverListener = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                    _serverListener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);

                    _myEndPoint = new IPEndPoint(IPAddress.IPv6Any, _listeningPortNumber);
                }
                else
                {
                    _serverListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    _myEndPoint = new IPEndPoint(IPAddress.Parse(_serverIpString), _listeningPortNumber);
                }

                // A bind failure shows a message box, logs a line, closes the socket and ends the
                // worker, so listening does not start again until RunWorkerAsync is called again.
                try
                {
                    _serverListener.Bind(_myEndPoint);

                    _qRecvMsgQueue.Enqueue(String.Format("Starting to listen on Base IP Address : {0} on Port Number : {1}. Please wait for receipt of any connecting notification...",
                                                            _serverIpString,
                                                            _listeningPortNumber.ToString()));
                }
                catch (Exception e)
                {
                    var _errorMessageQuery = GetService<IMessageDialog>();

                    _errorMessageQuery.ShowMessage(String.Format("{0}", e.Message),
                                                   EncryptedStrings.GetString(844902219),
                                                   MessageBoxButton.OK,
                                                   MessageBoxImage.Hand);

                    _qRecvMsgQueue.Enqueue("Bind may have failed. Please reboot and restart application. Sorry to be the bearer of bad news...");

                    IsBusy = false;

                    if (_serverListener != null) _serverListener.Close();

                    return 0;
                }

                _qRecvMsgQueue.Enqueue(String.Format("Local Endpoint string is : {0} and IPv6 Support has switched to {1}",
                                                        _serverListener.LocalEndPoint.ToString(),
                                                        _listenOnIpv6.ToString()));

                // Allows up to 100 pending connections in the queue.
                _serverListener.Listen(100);

                var _started = DateTime.UtcNow;

                _qRecvMsgQueue.Enqueue(String.Format("Starting on {0}", _started.ToString()));

                if (!_flags["retrieved_Ip_Address_list"])
                {
                    _flags["retrieved_Ip_Address_list"] = true;
                }

                // Accept blocks, so the flag is re-checked only after a connection arrives or
                // Accept throws; Dispose therefore takes effect at the next accepted or failed
                // connection.
                while (_flags["continueListening"])
                {
                    Socket _serverSocket;

                    try
                    {
                        _serverSocket = _serverListener.Accept();

                        // Each connection is handled on its own thread, so the loop goes straight
                        // back to Accept.
                        var _callback = new Thread((incomingSocket) =>
                        {
                            var _incomingSocket = (Socket)incomingSocket;

                            var _connected = _incomingSocket.Connected;

                            var _peekedLength = 0;

                            var _buffer = new byte[10000];

                            var _recv = String.Empty;

                            if (_connected)
                            {
                                try
                                {
                                    // Peek reports how many bytes are waiting without consuming
                                    // them; 0 means the peer closed or an error occurred, and the
                                    // message is then skipped.
                                    _peekedLength = _incomingSocket.Receive(_buffer, SocketFlags.Peek);
                                }
                                catch (SocketException e)
                                {
                                    _qRecvMsgQueue.Enqueue(String.Format("A Socket Exception encountered when checking incoming buffer : {0}", e.Message));
                                    _peekedLength = 0;
                                }
                                catch (Exception ex)
                                {
                                    _qRecvMsgQueue.Enqueue(String.Format("An Internal Socket Error encountered when checking incoming buffer : {0}", ex.Message));
                                    _peekedLength = 0;
                                }
                            }

                            if ((_peekedLength > 0))
                            {
                                // Reads into a buffer three times the peeked size until at least
                                // the peeked amount has arrived; a 400-byte peek usually ends
                                // after one 400-byte read into a 1200-byte buffer.
                                var _readBuffer =
                                    new Byte[_peekedLength * 3];

                                var _count = 0;


                                var _receivedLength = 0;

                                var sb = new StringBuilder();

                                do
                                {
                                    _count = _incomingSocket.Receive(_readBuffer);

                                    _receivedLength += _count;

                                    sb.Append(Encoding.UTF8.GetString(_readBuffer, 0, _count));

                                    Array.Clear(_readBuffer, 0, _readBuffer.Length);
                                } while ((_receivedLength < _peekedLength));

                                _recv = sb.ToString();

                                // Characters not allowed in XML are removed before the shape check
                                // and the parse.
                                _recv = RemoveInvalidXMLChars(_recv);

                                // The whole text must start with <requesttime> and end with
                                // </requesttime>, or it is cleared and dropped without a log line.
                                // Because . does not match a newline without the Singleline
                                // option, a message spread over several lines is dropped as well.
                                var regex = Regex.Match(_recv, @"^<requesttime>(.*)<\/requesttime>$");

                                if (!regex.Success)
                                {
                                    _recv = string.Empty;
                                }

                                if (_recv.ToLower() == "<empty />")
                                {
                                    _qRecvMsgQueue.Enqueue(String.Format("Received from Connect Query : {0} seems empty or compromised...", _recv.ToLower()));
                                }

                                if (!String.IsNullOrEmpty(_recv) && _recv.ToLower() != "<empty />")
                                {
                                    XElement _xmlMessage = null;

                                    var _xmlException = false;

                                    // Text that does not parse is logged verbatim and then
                                    // ignored.
                                    try
                                    {
                                        _xmlMessage = XElement.Parse(_recv);

                                    }
                                    catch (Exception)
                                    {
                                        _xmlException = true;

                                        _qRecvMsgQueue.Enqueue(String.Format("Could Not Parse Incoming Text : {0}...", _recv));
                                    }

                                    if (!_xmlException)
                                    {
                                        // The string cast of the first matching element gives null
                                        // when the element is missing, and null never equals the
                                        // expected values below.
                                        var _message = (string)_xmlMessage.Descendants("RequestContents")
                                                                         .Select(request => request)
                                                                         .FirstOrDefault();

                                        var _transmissionType = (string)_xmlMessage.Descendants("IncomingIPAddress")
                                                                         .Select(request => request)
                                                                         .FirstOrDefault();

                                        var _converter = new XmlRecordConverter();

                                        CallRecord _receivedRecord = null;

                                        _converter.TryParseXmlRecord(_xmlMessage, out _receivedRecord);

                                        // The transmission type must equal the entry the sender
                                        // uses as its status code, and the request contents must
                                        // equal the sender's request entry. A wrong type makes the
                                        // listener send a text reply, which the sender's read loop
                                        // collects before the socket is closed.
                                        if (_transmissionType == EncryptedStrings.GetString(844905695))
                                        {
                                            if (_message == EncryptedStrings.GetString(844902085))
                                            {
                                                // Serializes the parsed record, strips its
                                                // attributes, round-trips it through UTF-8 and
                                                // parses it again. The final parse result is
                                                // discarded, so this step only throws if the text is
                                                // not well formed.
                                                var _recordElement = XElement.Parse(_receivedRecord.ToXml());

                                                _recordElement.RemoveAttributes();

                                                var _recordText = _recordElement.ToString();

                                                var _recordBytes = Encoding.UTF8.GetBytes(_recordText);

                                                var _recordByteCount = _recordBytes.Count();

                                                var _recordDecoded = Encoding.UTF8.GetString(_recordBytes, 0, _recordByteCount);

                                                XElement.Parse(_recordDecoded);

                                                // Takes the encrypted payload and the IV hex from
                                                // elements named by two EncryptedStrings entries.
                                                var _encryptedText = (string)_xmlMessage.Descendants(EncryptedStrings.GetString(844943133))
                                                                                       .Select(request => request)
                                                                                       .FirstOrDefault();

                                                var _ivString = (string)_xmlMessage.Descendants(EncryptedStrings.GetString(844943176))
                                                                                  .Select(request => request)
                                                                                  .FirstOrDefault();

                                                // The message's IV replaces the local one, while the
                                                // key stays the locally held one, so sender and
                                                // receiver must already share the key. The length
                                                // check requires a 16-byte IV and a 32-byte key
                                                // before decrypting.
                                                Array.Clear(_cryptoData.GetIV(), 0, 16);

                                                _cryptoData.SetIV(ParseHexBytes(_ivString));

                                                if (_cryptoData.GetIV() == null
                                                    || _cryptoData.GetIV().Count() != 16
                                                    || _cryptoData.GetKey() == null
                                                    || _cryptoData.GetKey().Count() != 32)
                                                {
                                                    _qRecvMsgQueue.Enqueue("The Transmitted Validation AES Key And IV Channels Do Not Match. Terminating Connection");
                                                }
                                                else
                                                {
                                                    // Restores a minimized main window on the UI thread;
                                                    // Invoke waits for that to finish before decryption
                                                    // starts.
                                                    _hostingMainWindow.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                                                         (Action)RestoreMinimizedWindow);

                                                    var _decryptor = new AesCipher();

                                                    var _decryptedText = _decryptor.DecryptString(_encryptedText, _cryptoData);

                                                    // An empty decryption result, such as from a key
                                                    // mismatch, is replaced by a fixed error line so the
                                                    // log still records the arrival.
                                                    if (String.IsNullOrEmpty(_decryptedText))
                                                    {
                                                        _decryptedText = "A Serious Error Has Been Encountered.";
                                                    }

                                                    _qRecvMsgQueue.Enqueue(
                                                        String.Format(
                                                            "The Validation AES Key And IV Channel for this session is : {0} and the {1}",
                                                            _receivedRecord.APartyNickName, _decryptedText));
                                                }

                                                // Runs even when the IV or key check failed, so the
                                                // remote name is taken from any accepted message of
                                                // the right type.
                                                BPartyNickName = _receivedRecord.APartyNickName;
                                            }
                                            else
                                                _qRecvMsgQueue.Enqueue(String.Format(EncryptedStrings.GetString(844904470), _message));
                                        }
                                        else
                                            _incomingSocket.Send(
                                                Encoding.UTF8.GetBytes(String.Format(
                                                    "Rogue broadcast with invalid parameters : {0}...",
                                                    _transmissionType)));
                                    }
                                }
                            }
                            // Shutting down and closing makes the sender's Receive return 0, which
                            // ends its read loop.
                            if (_incomingSocket != null)
                            {
                                _incomingSocket.Shutdown(SocketShutdown.Both);
                                _incomingSocket.Close();
                            }
                        });

                        _callback.Start(_serverSocket);
                    }
                    catch (SocketException e)
                    {
                        _qRecvMsgQueue.Enqueue(String.Format("Thread Could Not Receive New Connection : {0}", e.Message));
                    }
                    catch (Exception ex)
                    {
                        _qRecvMsgQueue.Enqueue(String.Format("An Internal Socket Error encountered when connecting socket : {0}", ex.Message));
                    }
                }
            }

            // Closes the listening socket once the loop ends, freeing the port.
            if (_serverListener != null)
            {
                if (_serverListener.Connected) _serverListener.Shutdown(SocketShutdown.Both);
                _serverListener.Close();
            }

            _qRecvMsgQueue.Enqueue("Client Stopped Listening for Connections...");

            return 0;
        }

        /// <summary>
        /// Called by Init when the license has expired. It sends a GET to a license endpoint built
        /// from the stored account number, this machine's id and the domain, and records only
        /// whether the request threw. It then resets stored license settings, including "lic",
        /// whatever the outcome.
        /// </summary>
        private void GetNewInformation()
        {
            var _cms = new SettingsStore();

            string _accountNumber = _cms.ReadFontName();

            string _registeredDomain = _cms.ReadColor();

            var _idSentOrGenerated = MachineIdentity.GetMachineId();

            string _reCastUri = String.Format("{0}/RequestLicenseInfo.aspx?AccNum={1}&ID={2}&RegisteredDomain={3}", EncryptedStrings.GetString(844954609), _accountNumber, _idSentOrGenerated, _registeredDomain);

            var _stringBuilderInstance = new StringBuilder(_reCastUri);

            // These replacements are case-sensitive, so only lowercase percent escapes are turned
            // back into '/', '?' and ':'.
            _stringBuilderInstance.Replace("%2f", "/");
            _stringBuilderInstance.Replace("%3f", "?");
            _stringBuilderInstance.Replace("%3a", ":");

            HttpWebRequest _httpContents = (HttpWebRequest)WebRequest.Create(_stringBuilderInstance.ToString());

            _httpContents.Method = "GET";
            _httpContents.ContentLength = 0;

            // NoCacheNoStore makes the request go to the server instead of being answered from a
            // local cache.
            _httpContents.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);

            var _checkStatus = false;

            try
            {

                HttpWebResponse _myHttpResponse = (HttpWebResponse)_httpContents.GetResponse();

                var _myResponseStatus = _myHttpResponse.StatusCode;
            }
            catch (WebException webEx)
            {
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    var _webStatus = ((HttpWebResponse)webEx.Response).StatusDescription;
                }
                else
                {
                    var _webResponse = webEx.Response;
                }
                // Any WebException, including an HTTP error status, sets _checkStatus, which skips
                // reading the body.
                _checkStatus = true;
            }

            if (!_checkStatus)
            {
                string _result = string.Empty;
                using (StreamReader sr = new StreamReader(_httpContents.GetResponse().GetResponseStream()))
                {
                    _result = sr.ReadToEnd();
                }

                var b = _result.Contains("Go With option 4");
            }

            // Runs on every path, so the next Init finds "lic" missing and fails the second check
            // until new values are stored.
            _cms.SaveSetting(EncryptedStrings.GetString(844936971), "false");

            _cms.RemoveSetting(EncryptedStrings.GetString(844941272));
            _cms.RemoveSetting(EncryptedStrings.GetString(844941263));
            _cms.RemoveSetting(EncryptedStrings.GetString(844940339));
            _cms.RemoveSetting(EncryptedStrings.GetString(844940308));
            _cms.RemoveSetting(EncryptedStrings.GetString(844940324));
            _cms.RemoveSetting(EncryptedStrings.GetString(844943236));
            _cms.RemoveSetting(EncryptedStrings.GetString(844945312));
            _cms.RemoveSetting("lic");

        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits followed by a space, so {0x0A, 0xFF} gives
        /// "0a ff " with a trailing space. This spaced form is what goes out as the IV of each
        /// message.
        /// </summary>
        public string ByteArrayToString(Byte[] ba)
        {
            var hexValues = new StringBuilder(ba.Length*2);

            foreach (var _byte in ba)
            {
                hexValues.AppendFormat("{0:x2}", _byte);
                hexValues.Append(' ');
            }

            return hexValues.ToString();
        }

        /// <summary>
        /// Does nothing until a selected connection exists in the dictionary. It sets IP to the
        /// interface's address, then reads the cached public address. When that address has
        /// changed, it is stored in _publicIpAddress and as the entry's third text and logged, with
        /// _showTranslucentGrippies choosing a marked log format.
        /// </summary>
        void UpdateIP()
        {
            if (String.IsNullOrEmpty(SelectedConnectionName)
                || !_connectionNameIpNameDictionary.ContainsKey(SelectedConnectionName)) return;

            var _connData = _connectionNameIpNameDictionary[SelectedConnectionName];

            IP = _connData.GetSecondText();

            _vpnIpAddress = ReadCachedIpAddress();

            if (!String.IsNullOrEmpty(_vpnIpAddress))
            {
                if (_publicIpAddress != _vpnIpAddress)
                {
                    _publicIpAddress = _vpnIpAddress;

                    _connectionNameIpNameDictionary[SelectedConnectionName].SetThirdText(_publicIpAddress);

                    if (!_showTranslucentGrippies)
                    {
                        _qRecvMsgQueue.Enqueue(String.Format("For connection {0} IP address is : {1}",SelectedConnectionName,_publicIpAddress));
                    }
                    else
                    {
                        _qRecvMsgQueue.Enqueue(String.Format("=========For connection {0} IP address is : {1}",SelectedConnectionName,_publicIpAddress));
                    }
                }
            }

            // An empty cached address leaves _publicIpAddress unchanged and logs a hint instead.
            if (String.IsNullOrEmpty(_vpnIpAddress))
            {
                _qRecvMsgQueue.Enqueue(String.Format("Try separately running WhatIsMyIP.com update for : {0}.Persistent errors may indicate firewall settings",SelectedConnectionName));
            }
        }

        /// <summary>
        /// Null or empty input returns an empty string. Otherwise every character outside the class
        /// in the pattern is removed, including control characters other than tab, line feed and
        /// carriage return.
        /// </summary>
        public String RemoveInvalidXMLChars(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var rex = new Regex("[^\x09\x0A\x0D\x20-\xD7FF\xE000-\xFFFD\x10000-x10FFFF]",RegexOptions.Compiled);

            return rex.Replace(text, "");
        }

        /// <summary>
        /// Appends the summary t, the local time and the detail s to SentTextNodeError.txt in the
        /// current directory, with no separators between fields or entries. A file error is
        /// rethrown wrapped in a new Exception; otherwise it returns true.
        /// </summary>
        private Boolean SendErrorReportXml(String s, String t)
        {
            var sb = new StringBuilder();

            String _baseDirectory;

            var _myDate = DateTime.Now;

            _baseDirectory = Directory.GetCurrentDirectory();

            sb.AppendFormat("Message : {0}", t);

            sb.AppendFormat("Date/Time : {0}", _myDate);

            sb.AppendFormat("Stack Trace : {0}", s);

            String _fqPathToFile = String.Format("{0}\\{1}", _baseDirectory, "SentTextNodeError.txt");

            try
            {
                if (!Directory.Exists(_baseDirectory)) Directory.CreateDirectory(_baseDirectory);

                File.AppendAllText(_fqPathToFile, sb.ToString());
            }

            catch (Exception ex)
            {
                throw new Exception(String.Format("Method Exception (SendErrorReportXml) raised: {0}{1}",
                    ex.Message, ex.StackTrace));
            }

            return true;
        }

        /// <summary>
        /// The search starts at 50000, or at the stored value when the stored flag is set, raised
        /// to at least 50001; a stored -1 therefore starts the search at 50001. Active TCP
        /// listeners above the start are added to _activePorts, and the first candidate above the
        /// start that is not present is reserved and returned. With start 50000 and listeners on
        /// 50001 and 50002 it returns 50003, and a second call returns 50004.
        /// </summary>
        public int GetNextPortNumber(Boolean isForListener)
        {
            int index, _searchStart, _myRealPort;

            IPEndPoint[] _ipListeners;

            int _retPortNumber = 0;

            _searchStart = 50000;

            var _goGetRegistry = new SettingsStore();

            var _rStart = _goGetRegistry.ReadVisibleFlag();

            if (_rStart)
            {
                _searchStart = _goGetRegistry.ReadIntOrMinusOne();

                if (_searchStart < 50001) _searchStart = 50001;
            }

            var _iProps = IPGlobalProperties.GetIPGlobalProperties();

            _ipListeners = _iProps.GetActiveTcpListeners();

            for (index = 0; index < _ipListeners.Count(); index++)
            {
                if (_ipListeners[index].Port > _searchStart)
                {
                    _activePorts.TryAdd(_ipListeners[index].Port,
                                                                _ipListeners[index].Port.ToString());
                }
            }

            _myRealPort = _searchStart + 1;

            var _found = false;

            while (!_found)
            {
                if (!_activePorts.ContainsKey(_myRealPort))
                {
                    _retPortNumber = _myRealPort;

                    _activePorts.TryAdd(_myRealPort,
                                                                _myRealPort.ToString());
                    break;
                }

                _myRealPort++;
            }

            return _retPortNumber;
        }

        /// <summary>
        /// Pings a fixed public address up to _maxConnectionRetryCount times and returns true at
        /// the first success. Failed replies are silent; exceptions are logged.
        /// </summary>
        public Boolean IsConnected()
        {
            Boolean _retVal = false;

            for (var _idx = 0; _idx < _maxConnectionRetryCount; _idx++)
            {
                try
                {
                    String address = "8.8.8.8";

                    Ping myPing = new Ping();

                    PingReply myReply = myPing.Send(address);

                    if (myReply.Status == IPStatus.Success)
                    {
                        _retVal = true;
                        _qRecvMsgQueue.Enqueue(String.Format("Network Connection found on Attempt : {0}",(_idx + 1).ToString()));
                        break;
                    }
                }
                catch (Exception ex)
                {
                    _qRecvMsgQueue.Enqueue(String.Format("Network Connection Attempt : {0} raised an error : {1}", ex.Message,(_idx + 1).ToString()));
                }
            }

            return _retVal;
        }

        /// <summary>
        /// Clearing the flag lets the accept loop end after its next Accept returns. Stopping the
        /// timer before disposing it prevents further drains into RecvDocument.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _flags["continueListening"] = false;

            if (_displayTimer != null)
            {
                _displayTimer.Change(-1, -1);
                _displayTimer.Dispose();
            }
        }

        /// <summary>
        /// Collects up IPv4 unicast addresses from interfaces whose names contain one of three
        /// fixed substrings. The ContainsKey check keeps only the first IPv4 address of each
        /// interface, and names already known are skipped, so repeated calls add only new
        /// interfaces. When any exist, their names become ConnectionNames and the first is
        /// selected.
        /// </summary>
        void InitConnections()
        {
            /* Get all connected peer VPN Sources */

            foreach (NetworkInterface _selectedItem in NetworkInterface.GetAllNetworkInterfaces())
            {
                if(_selectedItem.Name.Contains("NVIDIA")
                    || _selectedItem.Name.Contains("Remote")
                    || _selectedItem.Name.Contains("VPN"))  
                {
                    var _numberOfAddresses = _selectedItem.GetIPProperties().UnicastAddresses.Count;

                    for (var _ipIdx = 0; _ipIdx < _numberOfAddresses; _ipIdx++)
                    {
                        if ((_selectedItem.GetIPProperties().UnicastAddresses[_ipIdx].Address.AddressFamily ==
                             AddressFamily.InterNetwork)
                            && (_selectedItem.OperationalStatus == OperationalStatus.Up)
                            && (!_connectionNameIpNameDictionary.ContainsKey(_selectedItem.Name)))
                        {
                            var _connection = new TextRecord();

                            _connection.SetFirstText(_selectedItem.Name);
                            _connection.SetSecondText(_selectedItem.GetIPProperties().UnicastAddresses[_ipIdx].Address.ToString());
                            _connection.SetThirdText(String.Empty);

                            _connectionNameIpNameDictionary.Add(_selectedItem.Name, _connection);
                        }
                    }
                }
            }

            {
                var _tempList = new List<String>();

                foreach (var KVP in _connectionNameIpNameDictionary)
                {
                    _tempList.Add(KVP.Value.GetFirstText());
                }

                // With no matching interface, ConnectionNames and SelectedConnectionName stay
                // unset, and UpdateIP then returns immediately.
                if (_tempList.Count > 0)
                {
                    ConnectionNames =
                        new ListCollectionView(_tempList);

                    SelectedConnectionName = _tempList[0];
                }
            }
        }

        /// <summary>
        /// Looks up the selected cache key and returns the text stored under it; UpdateIP treats an
        /// empty result as "no public address known".
        /// </summary>
        private string ReadCachedIpAddress()
        {
            var _cache = new CacheRepository();

            var _cacheKey = _cache.ReadSelectedKey();

            return _cache.GetTextByKey(_cacheKey);
        }

        /// <summary>
        /// Must run on the UI thread because it reads WindowState; the listener calls it through
        /// the Dispatcher before decrypting a message.
        /// </summary>
        private void RestoreMinimizedWindow()
        {
            if (_hostingMainWindow.WindowState == WindowState.Minimized)
            {
                var _restorer = new WindowRestorer(Application.Current);

                _restorer.Restore();
            }
        }

        #endregion

    }
}
