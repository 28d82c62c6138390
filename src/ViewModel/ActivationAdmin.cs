/*
 * Validates a product key, public key, user name and version entered through bound properties,
 * then activates or deactivates the product against a server and keeps the license values in a
 * SettingsStore. Each command raises an event, and the constructor wires those events to the
 * activation, deactivation and trial handlers. Activation and deactivation run on their own STA
 * threads, trial fetch runs on the calling thread, and Init rechecks stored license data against
 * the current machine id. Worker code reaches the UI only through WriteToConsole and
 * EnableMouseBusyStatus, which marshal onto the main window's dispatcher.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    //! this class contains various method which are responsible for activation product. 
    public class ActivationAdmin : ViewModelBase
    {
        #region events and handlers


        /// <summary>
        /// Raised by ActivateCommand; the constructor subscribes ActivateGeneratePermission, so
        /// executing that command starts activation through this event.
        /// </summary>
        public event EventHandler _activatePMdHandler;
        /// <summary>
        /// Raised via DeactivateCommand and DeactivateGeneratePermission; the handler attached in
        /// the constructor starts the deactivation thread.
        /// </summary>
        public event EventHandler _deactivatePMdHandler;
        /// <summary>
        /// Raised by GetTrialCommand; the handler attached in the constructor calls GetTrial.
        /// </summary>
        public event EventHandler _geTrialHandler;


        #endregion events and handlers

        #region commands

        /// <summary>
        /// !get trial command
        /// </summary>
        public ICommand GetTrialCommand
        {
            // While _getTrial is null, each read of this property builds a new RelayCommand that
            // raises _geTrialHandler.
            get { return _getTrial ?? new RelayCommand(obj => this.RaiseGetTrialRequest()); }
        }
        
       

        private void RaiseGetTrialRequest()
        {
            EventHandler eventHandler = this._geTrialHandler;
            // Copying the handler to a local before the null test stops a concurrent unsubscribe
            // from making it null between the test and the call.
            if(eventHandler != null) eventHandler((object) this, EventArgs.Empty);
        }

        

        public ICommand DeactivateCommand
        {
            // Executing this command goes through DeactivateGeneratePermission, which ignores the
            // parameter and only raises _deactivatePMdHandler.
            get { return _deactivateAdminCmd ?? new RelayCommand(new Action<object>(obj => this.DeactivateGeneratePermission(obj))); }
        }

        
        private void RaiseDeactivateRequest()
        {
            EventHandler eventHandler = this._deactivatePMdHandler;
            if(eventHandler != null) eventHandler((object) this, EventArgs.Empty);
        }


        //! this is implementation of ActivateCommand
        /// </summary>
        public ICommand ActivateCommand
        {
            // As with the other command getters, a new RelayCommand is built on each read while
            // _activateAdminCmd is null.
            get { return _activateAdminCmd ?? new RelayCommand(obj => this.RaiseActivateRequest()); }
        }


        private void RaiseActivateRequest()
        {
            EventHandler eventHandler = this._activatePMdHandler;
            if(eventHandler != null) eventHandler((object) this, EventArgs.Empty);
        }


        //! implementation of /ref ActivateCommand delegate
        /// </summary>
        private void ActivateGeneratePermission(object sender, EventArgs e)
        {
            // Every early exit below logs two messages and writes one fixed value under one
            // settings key. The same pair is written again before the server step, and only a
            // successful GenerateAdminPermissionFile replaces it with a different value.
            SettingsStore reg = new SettingsStore();
            if (string.IsNullOrWhiteSpace(ProductKey))
            {
                this.WriteToConsole(EncryptedStrings.GetString(844954307));
                this.WriteToConsole(EncryptedStrings.GetString(844954406));
                reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                return;
            }
            else
            {
                // The key is checked trimmed: 35 characters with surrounding spaces passes, while
                // 34 or 36 characters after trimming fails.
                if (ProductKey.Trim().Length != 35)
                {
                    this.WriteToConsole(EncryptedStrings.GetString(844954398));
                    this.WriteToConsole(EncryptedStrings.GetString(844954406));
                    reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                    return;
                }
                

                
                string crv = EncryptedStrings.GetString(844954493);
                // The decoded pattern must occur exactly five times in the trimmed key; four or
                // six matches reject it with the same messages as a wrong length.
                if (Regex.Matches(ProductKey.Trim(), crv).Count != 5)
                {
                    this.WriteToConsole(EncryptedStrings.GetString(844954398));
                    this.WriteToConsole(EncryptedStrings.GetString(844954406));
                    reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                    return;
                }
                

                
                // One decoded substring is stripped from the trimmed key, and what remains must
                // match a second decoded pattern.
                string crw = ProductKey.Trim().Replace(EncryptedStrings.GetString(844944652), string.Empty);
                Regex crx = new Regex(EncryptedStrings.GetString(844954465));
                if (!crx.IsMatch(crw))
                {
                    this.WriteToConsole(EncryptedStrings.GetString(844954398));
                    this.WriteToConsole(EncryptedStrings.GetString(844954406));
                    reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                    return;
                }
                

            }


            // PublicKey, UserName and VersionID are only tested for being null, empty or
            // whitespace; their content is not checked here.
            if (string.IsNullOrWhiteSpace(PublicKey))
            {
                this.WriteToConsole(EncryptedStrings.GetString(844954463));
                this.WriteToConsole(EncryptedStrings.GetString(844954406));
                reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                return;
            }

            if (string.IsNullOrWhiteSpace(UserName))
            {
                this.WriteToConsole(EncryptedStrings.GetString(844953911));
                this.WriteToConsole(EncryptedStrings.GetString(844954406));
                reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                return;
            }

            // Resetting before the checks means a non-numeric VersionID leaves m_versionId at 0
            // rather than at a value from an earlier run.
            m_versionId = 0;

            if (string.IsNullOrWhiteSpace(VersionID))
            {
                this.WriteToConsole(EncryptedStrings.GetString(844953901));
                this.WriteToConsole(EncryptedStrings.GetString(844954406));
                reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                return;
            }

            int val;
            // VersionID "12" gives 12; "v2" fails to parse, and activation continues with version
            // 0 without any message.
            if (int.TryParse(VersionID, out val))
            {
                m_versionId = val;
            }

            // Before contacting the server, the state key gets its failure value and every value a
            // successful activation saves is removed, plus two more keys. A failed run therefore
            // leaves no license data from an earlier one.
            reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
            reg.RemoveSetting(EncryptedStrings.GetString(844941272));
            reg.RemoveSetting(EncryptedStrings.GetString(844941263));
            reg.RemoveSetting(EncryptedStrings.GetString(844940339));
            reg.RemoveSetting(EncryptedStrings.GetString(844940308));
            reg.RemoveSetting(EncryptedStrings.GetString(844940324));
            reg.RemoveSetting(EncryptedStrings.GetString(844943236));
            reg.RemoveSetting(EncryptedStrings.GetString(844945312));
            reg.RemoveSetting(EncryptedStrings.GetString(844940291));

            // The request runs off the calling thread. The worker reads ProductKey, PublicKey and
            // UserName again when it starts, trimming each.
            Thread t = new Thread(new ThreadStart(GenerateAdminPermissionFile));
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

        }

        //! sends the activation request and stores the received license data
        private void GenerateAdminPermissionFile()
        {
            WriteToConsole(EncryptedStrings.GetString(844953857));
            SettingsStore reg = new SettingsStore();
            EnableMouseBusyStatus(true);

            string serviceAddress = EncryptedStrings.GetString(844953978);
            string pubkey = PublicKey.Trim();
            string productKey = ProductKey.Trim();
            string userName = UserName.Trim();

            // A license request from the IRecordProvider service carries the trimmed public key as
            // its unit name.
            var rl = this.GetService<IRecordProvider>();
            var rsa = rl.CreateLicenseRequest();
            rsa.SetUnitName(pubkey);

            HexHashUtil hashUtil = new HexHashUtil();
            // The user name is hashed. The hash is both a packed field and, as UTF-8 bytes, the
            // key handed to LicenseActivation.
            string userHash = hashUtil.HashText(userName, false);
            FieldPacker packer = new FieldPacker(rsa, productKey);
            packer.WriteString(EncryptedStrings.GetString(844943236), userHash);
            // If FieldPacker rejects the product key with the packed user hash, no network request
            // is made and the same two messages as a malformed key are logged.
            if (packer.Validate())
            {
                byte[] key = Encoding.UTF8.GetBytes(userHash);
                WriteToConsole(EncryptedStrings.GetString(844953929));
                LicenseActivation activation = new LicenseActivation(serviceAddress, rsa, productKey, key, m_versionId);
                var machineInfo = MachineIdentity.GetMachineId();
                // Only WebException is caught here: it logs, restores the cursor and returns
                // without saving anything.
                try
                {
                    activation.TryActivate(machineInfo);
                }
                catch (WebException ex)
                {
                    WriteToConsole(string.Format(EncryptedStrings.GetString(844954024), ex.Message));
                    WriteToConsole(EncryptedStrings.GetString(844954406));
                    EnableMouseBusyStatus(false);
                    return;
                }

                if (activation.Validate())
                {
                    // The checksum hashes a decoded format string that combines the machine id and
                    // the activation key, so it depends on both values.
                    string checksum = hashUtil.HashText(string.Format(EncryptedStrings.GetString(844953986), machineInfo, activation.GetActivationKey()), false);
                    reg.SaveSetting(EncryptedStrings.GetString(844940291), checksum);
                    reg.SaveSetting(EncryptedStrings.GetString(844940339), activation.GetActivationKey());
                    // ProductKey and PublicKey are saved as the properties hold them, not as the
                    // trimmed copies the request used.
                    reg.SaveSetting(EncryptedStrings.GetString(844941263), ProductKey);
                    reg.SaveSetting(EncryptedStrings.GetString(844941272), PublicKey);
                    reg.SaveSetting(EncryptedStrings.GetString(844940324), VersionID);
                    reg.SaveSetting(EncryptedStrings.GetString(844940308), userHash);
                    // The state key gets its success value only after all license values are
                    // stored.
                    reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844924661));
                    WriteToConsole(EncryptedStrings.GetString(844954097));
                }
                else
                {
                    // Activation that completes without a WebException but fails Validate saves
                    // nothing; the settings stay as the reset before the thread left them.
                    WriteToConsole(EncryptedStrings.GetString(844954406));
                }
            }
            else
            {
                WriteToConsole(EncryptedStrings.GetString(844954398));
                WriteToConsole(EncryptedStrings.GetString(844954406));
            }

            // The failed-validation branches reach this restore as well; only the WebException
            // path restores the cursor earlier and returns.
            EnableMouseBusyStatus(false);
        }


        #endregion commands



        
        //! reference to current window
        private Window m_window = null;

        /// <summary>
        /// Holds the whole log, because the DisplayText setter appends each value rather than
        /// replacing the text.
        /// </summary>
        private string m_displayText;
        private string m_licSD;
        private string m_key;
        private string m_versionId_;
        private string m_userName;
        private RelayCommand _activateAdminCmd;
        private RelayCommand _deactivateAdminCmd;
        private RelayCommand _getTrial;
        /// <summary>
        /// Created in the constructor around this instance.
        /// </summary>
        private PropertyChangeWatcher<ActivationAdmin> m_actPropertyChanged;
        /// <summary>
        /// The cursor that EnableMouseBusyStatus(true) replaced, put back by
        /// EnableMouseBusyStatus(false).
        /// </summary>
        private Cursor m_oldCursor;
        private bool m_useLocalAddress;
        /// <summary>
        /// Set by the deactivation worker from the server's reply or error.
        /// </summary>
        private ActivationStatus m_ActivationStatus;
        /// <summary>
        /// Numeric form of VersionID, filled by ActivateGeneratePermission and passed to
        /// LicenseActivation.
        /// </summary>
        private int m_versionId;
        /// <summary>
        /// Number of deactivation attempts, loaded by Init. It stays 0 if Init is never called, and
        /// the deactivation loop then sends no request.
        /// </summary>
        private int m_totalReqCount;


        public ActivationAdmin()
        {
            base.DisplayName = EncryptedStrings.GetString(844941289);

            m_actPropertyChanged = new PropertyChangeWatcher<ActivationAdmin>(this);
            this._activatePMdHandler += new EventHandler(this.ActivateGeneratePermission);
            this._deactivatePMdHandler += new EventHandler((object s, EventArgs e) =>
                {

                    // Each raise of the event starts its own STA thread for deactivation.
                    Thread t = new Thread(new ThreadStart(() =>
                    {
                        WriteToConsole(EncryptedStrings.GetString(844954348));



                        // Unlike activation, these checks use ProductKey untrimmed, use
                        // IsNullOrEmpty and write nothing to settings on failure. A key with
                        // surrounding spaces fails the length test, and a whitespace-only key
                        // reaches it.
                        if (string.IsNullOrEmpty(ProductKey))
                        {
                            WriteToConsole(EncryptedStrings.GetString(844954307));
                            WriteToConsole(EncryptedStrings.GetString(844954406));
                            return;
                        }
                        else
                        {
                            if (ProductKey.Length != 35)
                            {
                                WriteToConsole(EncryptedStrings.GetString(844954398));
                                WriteToConsole(EncryptedStrings.GetString(844954406));
                                return;
                            }


                            string toBeSearched = EncryptedStrings.GetString(844954493);
                            if (Regex.Matches(ProductKey, toBeSearched).Count != 5)
                            {
                                WriteToConsole(EncryptedStrings.GetString(844954398));
                                WriteToConsole(EncryptedStrings.GetString(844954406));
                                return;
                            }



                            string pattern = ProductKey.Replace(EncryptedStrings.GetString(844944652), string.Empty);
                            Regex regEx = new Regex(EncryptedStrings.GetString(844954465));
                            if (!regEx.IsMatch(pattern))
                            {
                                WriteToConsole(EncryptedStrings.GetString(844954398));
                                WriteToConsole(EncryptedStrings.GetString(844954406));
                                return;
                            }

                        }


                        if (string.IsNullOrEmpty(PublicKey))
                        {
                            WriteToConsole(EncryptedStrings.GetString(844954463));
                            WriteToConsole(EncryptedStrings.GetString(844954406));
                            return;
                        }


                        SettingsStore reg = new SettingsStore();
                        EnableMouseBusyStatus(true);

                        // Deactivation needs the stored lock flag plus non-empty values from
                        // ReadFontName and ReadColor. Those stored values, not the typed public
                        // key, go into the request URL.
                        bool correctData = reg.ReadLockFlag();

                        var subkey = reg.ReadFontName().Trim();
                        if (string.IsNullOrEmpty(subkey))
                        {
                            correctData = false;
                        }
                        var pubkey = reg.ReadColor().Trim();
                        if (string.IsNullOrEmpty(pubkey))
                        {
                            correctData = false;
                        }

                        if (correctData)
                        {
                            var machineInfo = MachineIdentity.GetMachineId();

                            // The URL is formatted from four values: a decoded string, the stored
                            // subkey, the machine id and the stored public key. Three decoded
                            // replacements then rewrite parts of it.
                            var fullurl = string.Format(EncryptedStrings.GetString(844954559),
                                                           new object[]
                                                           {
                                                               EncryptedStrings.GetString(844954609), subkey,
                                                               machineInfo, pubkey
                                                           });

                            var uri = new StringBuilder(fullurl);
                            uri.Replace(EncryptedStrings.GetString(844945297), EncryptedStrings.GetString(844945280));
                            uri.Replace(EncryptedStrings.GetString(844945396), EncryptedStrings.GetString(844945383));
                            uri.Replace(EncryptedStrings.GetString(844954566), EncryptedStrings.GetString(844945346));

                            // Up to m_totalReqCount attempts are made; the loop ends early only on
                            // a reply body containing the decoded success marker.
                            for (int i = 0; i < m_totalReqCount; i++)
                            {
                                // A new request object is created for each attempt, because an
                                // HttpWebRequest can be sent only once.
                                var req = (HttpWebRequest)WebRequest.Create(uri.ToString());
                                req.Method = EncryptedStrings.GetString(844944404);
                                req.ContentLength = 0;
                                // NoCacheNoStore sends each attempt to the server instead of
                                // answering it from a cache.
                                req.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                                bool exceptionOccured = false;
                                try
                                {
                                    System.Net.HttpWebResponse response = ((HttpWebResponse)req.GetResponse());
                                    System.Net.HttpStatusCode st = response.StatusCode;
                                }
                                catch (WebException ex)
                                {
                                    // For HTTP error statuses, the lowercased status description
                                    // is tested against four decoded substrings, and later matches
                                    // overwrite earlier ones. A description matching both the
                                    // first and the last test gives WrongPublicKey, and one
                                    // matching none ends as InvalidData.
                                    if (ex.Status == WebExceptionStatus.ProtocolError)
                                    {
                                        ActivationStatus = ActivationStatus.InternalError;
                                        string statusDescr = ((System.Net.HttpWebResponse)ex.Response).StatusDescription;
                                        if (statusDescr.ToLower().Contains(EncryptedStrings.GetString(844944414)))
                                            ActivationStatus = ActivationStatus.ServerError;
                                        if (statusDescr.ToLower().Contains(EncryptedStrings.GetString(844944398)))
                                            ActivationStatus = ActivationStatus.InvalidData;
                                        if (statusDescr.ToLower().Contains(EncryptedStrings.GetString(844944504)))
                                            ActivationStatus = ActivationStatus.NoConnection;
                                        if (statusDescr.ToLower().Contains(EncryptedStrings.GetString(844944476)))
                                            ActivationStatus = ActivationStatus.WrongPublicKey;
                                        if (ActivationStatus == ActivationStatus.InternalError)
                                            ActivationStatus = ActivationStatus.InvalidData;
                                    }
                                    else
                                    {
                                        // Failures without an HTTP status, such as name resolution
                                        // errors or timeouts, set NotInited.
                                        WebResponse resp = ex.Response;
                                        ActivationStatus = ActivationStatus.NotInited;
                                    }

                                    WriteToConsole(string.Format(EncryptedStrings.GetString(844953650), ex.Message));
                                    WriteToConsole(EncryptedStrings.GetString(844953627));
                                    // Every failed attempt logs two lines and the loop continues
                                    // with the next attempt.
                                    exceptionOccured = true;
                                }

                                if (!exceptionOccured)
                                {
                                string resultValue = string.Empty;
                                // The body is read through a second GetResponse call on the same
                                // request.
                                using (var reader = new StreamReader(req.GetResponse().GetResponseStream()))
                                {
                                    resultValue = reader.ReadToEnd();
                                }

                                WriteToConsole(string.Format(EncryptedStrings.GetString(844953725), resultValue));

                                // A body containing the decoded marker counts as success: the same
                                // eight keys are removed, the state key gets its failure value and
                                // the loop stops. Any other body logs a line and the next attempt
                                // runs.
                                if (resultValue.Contains(EncryptedStrings.GetString(844953693)))
                                {
                                    ActivationStatus = ActivationStatus.Success;
                                    reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                                    reg.RemoveSetting(EncryptedStrings.GetString(844941272));
                                    reg.RemoveSetting(EncryptedStrings.GetString(844941263));
                                    reg.RemoveSetting(EncryptedStrings.GetString(844940339));
                                    reg.RemoveSetting(EncryptedStrings.GetString(844940324));
                                    reg.RemoveSetting(EncryptedStrings.GetString(844943236));
                                    reg.RemoveSetting(EncryptedStrings.GetString(844940308));
                                    reg.RemoveSetting(EncryptedStrings.GetString(844945312));
                                    reg.RemoveSetting(EncryptedStrings.GetString(844940291));
                                    WriteToConsole(EncryptedStrings.GetString(844953679));
                                    break;
                                }
                                WriteToConsole(EncryptedStrings.GetString(844953627));
                            }
                            }
                        }
                        else
                        {
                            // Incomplete stored data skips the server entirely and clears the
                            // local license values, so the machine is still reset locally.
                            reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                            reg.RemoveSetting(EncryptedStrings.GetString(844941272));
                            reg.RemoveSetting(EncryptedStrings.GetString(844941263));
                            reg.RemoveSetting(EncryptedStrings.GetString(844940339));
                            reg.RemoveSetting(EncryptedStrings.GetString(844940324));
                            reg.RemoveSetting(EncryptedStrings.GetString(844943236));
                            reg.RemoveSetting(EncryptedStrings.GetString(844940308));
                            reg.RemoveSetting(EncryptedStrings.GetString(844945312));
                            reg.RemoveSetting(EncryptedStrings.GetString(844940291));
                            WriteToConsole(EncryptedStrings.GetString(844953747));
                        }

                        // Reached after success, after all attempts are used up, or after the
                        // local-only reset. The early validation returns above exit before the
                        // busy cursor is set.
                        EnableMouseBusyStatus(false);
                    }));


                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                    
                });
            // GetTrial runs directly on the thread that raised the event, with no worker thread,
            // so its web request blocks that thread.
            this._geTrialHandler += new EventHandler((object s, EventArgs e) =>
            {
                this.GetTrial();
                return;
            });
            // The main window must exist when this constructor runs: WriteToConsole and
            // EnableMouseBusyStatus dispatch through it and throw NullReferenceException if it is
            // null.
            m_window = System.Windows.Application.Current.MainWindow;
        }

        //! initializes parameters
        public void Init()
        {
            SettingsStore reg = new SettingsStore();
            // The deactivation attempt count is loaded first, whatever the outcome of the checks
            // below.
            m_totalReqCount = reg.ReadIntOrOne();
            
            // ret starts as the stored lock flag and turns false if any of four stored strings is
            // empty.
            bool ret = reg.ReadLockFlag(); 

            string subkey = reg.ReadFontName().Trim();
            if (string.IsNullOrEmpty(subkey))
            {
                ret = false;

            }
            string pubkey = reg.ReadColor().Trim();
            if (string.IsNullOrEmpty(pubkey))
            {
                ret = false;
            }

            string machineInfo = reg.ReadUnitName().Trim();
            if (string.IsNullOrEmpty(machineInfo))
            {
                ret = false;
            }
            string correctConfig = reg.ReadHeader();
            if (string.IsNullOrEmpty(correctConfig))
            {
                ret = false;
            }

            // The current machine id is read fresh each time, not taken from settings, and is
            // passed to LicenseActivation next to the stored unit name.
            var curMachineInfo = MachineIdentity.GetMachineId().Trim();

            if (ret)
            {
                var rl = this.GetService<IRecordProvider>();
                var rsa = rl.CreateLicenseRequest();
                rsa.SetUnitName(machineInfo);

                var key = Encoding.UTF8.GetBytes(correctConfig);
                // This check uses the stored subkey, the stored header as UTF-8 key bytes, the
                // current machine id and the stored public key; no server address is passed.
                LicenseActivation clcSD = new LicenseActivation(rsa, subkey, key, curMachineInfo, pubkey);
                //! first check on subkey
                if (!clcSD.Validate())
                {
                    ret = false;
                    // A failed check clears the same eight keys as the other reset paths. The
                    // block below then also logs and writes the failure value.
                    reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
                    reg.RemoveSetting(EncryptedStrings.GetString(844941272));
                    reg.RemoveSetting(EncryptedStrings.GetString(844941263));
                    reg.RemoveSetting(EncryptedStrings.GetString(844940339));
                    reg.RemoveSetting(EncryptedStrings.GetString(844940324));
                    reg.RemoveSetting(EncryptedStrings.GetString(844943236));
                    reg.RemoveSetting(EncryptedStrings.GetString(844940308));
                    reg.RemoveSetting(EncryptedStrings.GetString(844945312));
                    reg.RemoveSetting(EncryptedStrings.GetString(844940291));
                }
                else
                {
                    WriteToConsole(EncryptedStrings.GetString(844940401));
                    

                }

            }

            if (!ret)
            {
                // Any missing value or failed check ends here with a log line and the state key
                // set to its failure value; a valid license leaves the state key untouched.
                WriteToConsole(string.Format(EncryptedStrings.GetString(844940521)));
                reg.SaveSetting(EncryptedStrings.GetString(844936971), EncryptedStrings.GetString(844923266));
            }

            



        }
        #region Не существ

        private void GetTrial()
        {
            this.WriteToConsole(EncryptedStrings.GetString(844940741));



            SettingsStore reg = new SettingsStore();
            EnableMouseBusyStatus(true);

            // The trial URL is two decoded strings followed by the raw machine id.
            var machineInfo = MachineIdentity.GetMachineId();

            var fullurl = string.Empty;
            fullurl = EncryptedStrings.GetString(844954144);
            fullurl += EncryptedStrings.GetString(844954224);
            fullurl += machineInfo;

            var req = (HttpWebRequest)WebRequest.Create(fullurl);
            req.Method = EncryptedStrings.GetString(844944404);

            req.ContentLength = 0;
            req.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
            bool exceptionOccured = false;
            try
            {
                System.Net.HttpWebResponse response = ((HttpWebResponse)req.GetResponse());
                System.Net.HttpStatusCode st = response.StatusCode;
            }
            catch (WebException ex)
            {
                // A failed request logs its message and leaves all four properties unchanged.
                this.WriteToConsole(string.Format(EncryptedStrings.GetString(844954214), ex.Message));
                exceptionOccured = true;
            }

            if (!exceptionOccured)
            {
                string resultValue = string.Empty;
                using (var reader = new StreamReader(req.GetResponse().GetResponseStream()))
                {
                    resultValue = reader.ReadToEnd();
                }

                //0        34 35           68
                //+----------+--+------------+
                //|TrialPKey |  |ServerPubKey|
                //+----------+--+------------+

                ProductKey = resultValue.Substring(0, 35);
                // A 69-character reply yields a 35-character ProductKey (0 to 34) and a
                // 33-character PublicKey (36 to 68), skipping index 35. A reply shorter than 36
                // characters makes Substring throw.
                VersionID = EncryptedStrings.GetString(844954199);
                PublicKey = resultValue.Substring(36);
                // VersionID and UserName get fixed decoded values; like the two keys, each setter
                // raises OnPropertyChanged so bound fields refresh.
                UserName = EncryptedStrings.GetString(844954206);

                this.WriteToConsole(EncryptedStrings.GetString(844954184));
                

            }

            EnableMouseBusyStatus(false);

        }

        private void WriteToConsole(string param)
        {
            // The closure captures param, and Dispatcher.Invoke waits until the UI thread has
            // applied it, so messages from one thread appear in call order.
            Action lm_writeToConsole = delegate()
            {
                DisplayText = param;
            };
            m_window.Dispatcher.Invoke(DispatcherPriority.Normal, lm_writeToConsole);
        }

        //! do some custom actions
        private void EnableMouseBusyStatus(bool enable)
        {
            // Calls must pair. True saves the current override cursor and shows the wait cursor;
            // false puts the saved cursor back. A second true before false would save the wait
            // cursor itself.
            if (enable)
            {
                m_window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    m_oldCursor = Mouse.OverrideCursor;
                    Mouse.OverrideCursor = Cursors.Wait;
                }));
            }
            else
            {
                m_window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Mouse.OverrideCursor = m_oldCursor;
                }));
            }
        }

        #endregion Не существ

        //! carry out deactivation code generation
        private void DeactivateGeneratePermission(object param)
        {
            // Only raises the deactivate event; the command parameter is not used.
            this.RaiseDeactivateRequest();
        }

        #region properties

        /// <summary>
        /// !name of admin
        /// </summary>
        public string UserName
        {
            get
            {
                return m_userName;
            }
            set
            {
                m_userName = value;
                // The name passed comes from the same decoded id that this class uses as a
                // settings key and as the FieldPacker field for the user hash.
                OnPropertyChanged(EncryptedStrings.GetString(844943236));
            }
        }
        
        //! activation status
        public ActivationStatus ActivationStatus
        {
            get
            {
                return m_ActivationStatus;
            }
            // The setter is private and raises no change notification; only the deactivation
            // worker assigns it.
            private set
            {
                m_ActivationStatus = value;
                
            }
        }

        //! key in bool
        public bool UseLocalAddress
        {
            get
            {
                return m_useLocalAddress;
            }
            set
            {
                m_useLocalAddress = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954090));
            }
        }
        
        /// <summary>
        /// version of product
        /// </summary>
        public string VersionID
        {
            get
            {
                return m_versionId_;
            }
            set
            {
                m_versionId_ = value;
                OnPropertyChanged(EncryptedStrings.GetString(844954048));
            }
        }

        /// <summary>
        /// !public key
        /// </summary>
        public string PublicKey
        {
            get
            {
                return m_key;
            }
            set
            {
                m_key = value;
                OnPropertyChanged(EncryptedStrings.GetString(844955184));
            }
        }

        //! perm key 
        public string ProductKey
        {
            get
            {
                return m_licSD;
            }
            set
            {
                m_licSD = value;
                OnPropertyChanged(EncryptedStrings.GetString(844955168));
            }
        }

        /// <summary>
        /// !display text
        /// </summary>
        public string DisplayText
        {
            get
            {
                return m_displayText;
            }
            set
            {
                // Each assignment appends the value and two decoded strings instead of replacing
                // the text. After writing "a" then "b", the field holds "a", the two strings, "b",
                // the two strings.
                m_displayText += value;
                m_displayText += EncryptedStrings.GetString(844942670);
                m_displayText += EncryptedStrings.GetString(844929298);
                OnPropertyChanged(EncryptedStrings.GetString(844955155));
            }
        }

        #endregion properties
    }
}
