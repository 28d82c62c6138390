/*
 * Drives the first-run key setup screen, where one machine acts as KeyMaster and the others as
 * regular users, and Init also runs a license check. Four commands each raise a private event; the
 * lambda attached to that event in the constructor does the work. Those lambdas publish this
 * machine's public key, generate two 32-byte data keys and a KEK IV, encrypt the data keys for a
 * user, or decrypt them on the user side. Both validation paths store the data keys and two random
 * IVs in a RowCache, encrypted with SeedGenerator key material. Validation errors go straight into
 * DisplayText, while status messages are queued and a 100 ms timer moves them into DisplayText.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using DALTEDOR.Desktop.PrivateMessenger.Licensing;

namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    /// <summary>
    /// This is the first-time-run view model.
    /// </summary>
    public class CryptoKeysFirstTime
        : ViewModelBase
    {
        #region Private Properties
        private string _displayText;
        private readonly PropertyChangeWatcher<CryptoKeysFirstTime> _observer;
        /// <summary>
        /// Read by the command getters; while null, each getter builds a fresh RelayCommand on
        /// every call.
        /// </summary>
        private readonly RelayCommand _GeneratePublicKeyCommand;
        private readonly RelayCommand _GenerateRemoteKeysCommand;
        private readonly RelayCommand _ValidateKeymasterKeyIvCommand;
        private readonly RelayCommand _ValidateUserKeyIvCommand;
        /// <summary>
        /// Delegate lists behind the four custom events; the add and remove accessors update them
        /// by compare-and-swap, and the Click methods invoke a local snapshot of them.
        /// </summary>
        private EventHandler _generatePublicKeyHandlers;
        private EventHandler _generateRemoteKeysHandlers;
        private EventHandler _validateKeyMasterKeyIvHandlers;
        private EventHandler _validateUserKeyIvHandlers;

        /// <summary>
        /// Thread-pool timer that drains msgQueue about every 100 ms; Dispose stops it, disposes it
        /// and sets this field to null, and Spinner_Tick checks for that null.
        /// </summary>
        private Timer Spinner;
        /// <summary>
        /// Status messages from the handlers, the IsKeyMaster setter and Init; a ConcurrentQueue
        /// because the timer callback dequeues on a thread-pool thread while other code enqueues.
        /// </summary>
        private readonly ConcurrentQueue<String> msgQueue;
        /// <summary>
        /// Serialises the appends made by the DisplayText setter, which both the timer callback and
        /// the command handlers call.
        /// </summary>
        private readonly Object _displayTextLock = new Object();
        /// <summary>
        /// _stopSignal turns true in Dispose and makes later ticks return at once; _license_checked
        /// keeps Init from repeating the license check unless the previous check failed.
        /// </summary>
        private bool _stopSignal, _license_checked;
        private bool _IsKeyMaster;
        private bool _IsValidateNewKeysVisible;
        private bool _IsGenerateRemoteKeysVisible;
        private bool _IsKeyMasterValidateKeysEnabled;
        private bool _IsKeyMasterGenerateKeysEnabled;
        private bool _IsGeneratePublicKeyEnabled;
        /// <summary>
        /// Text bound to the view: Hexit output, text pasted in by the user, or ciphertext after
        /// the KeyMaster validation replaces the data keys.
        /// </summary>
        private String _KeyMasterPublicKey, _PublicKey;
        private String _KEKIV;
        private String _DataKey1;
        private String _DataKey2;
        private String _KeyMasterPublicKeyLabel;
        private String _UserPublicKeyLabel;
        private String _KEKIVLabel;
        private String _Key1Label;
        private String _Key2Label;

        /// <summary>
        /// Bytes of this machine's public key from the last generate click; the IsKeyMaster setter
        /// zeroes them when the role changes.
        /// </summary>
        private Byte[] userGeneratedPublicKey;
        /// <summary>
        /// Created in the constructor; only its IsLocked call in the IsKeyMaster setter uses it,
        /// because the handlers create their own RowCache instances.
        /// </summary>
        private RowCache dbase;
        /// <summary>
        /// Byte form of the two data keys and the KEK IV, written by Generate Remote Keys and read
        /// again by the KeyMaster validation.
        /// </summary>
        private KeyMaterial keyMaterial;
        #endregion Private Properties

        /// <summary>
        /// Sets the display name before the designer check, so the designer still shows it. In
        /// design mode the constructor then returns, leaving the queue, timer, caches and key
        /// material null. Otherwise it attaches one lambda to each event, creates the queue, starts
        /// the timer and creates keyMaterial. The lambdas use msgQueue and keyMaterial, but they
        /// only run once a command fires, and by then both have been assigned.
        /// </summary>
        public CryptoKeysFirstTime()
        {
            this.DisplayName = EncryptedStrings.GetString(844948722);
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;     // Can't do the rest in Crypo View.
            this._observer = new PropertyChangeWatcher<CryptoKeysFirstTime>(this);
            this.dbase = new RowCache();

            // Reads the public key from the EcdhKeyExchange singleton and shows it in the field
            // for the current role; only for the KeyMaster does it enable the generate-keys step.
            // The generate button then stays disabled until the role changes again. Every click
            // also stores a new seed: a fresh Guid formatted as text, encrypted with SeedGenerator
            // key material and upserted under the same fixed key.
            this._generatePublicKeyButtonHandler += (object s, EventArgs e) =>
            {
                userGeneratedPublicKey = LazyHolder<EcdhKeyExchange>.GetInstance().PublicKey;     // This is the Public key
                if (IsKeyMaster)    // This is the KeyMaster, store it in KeyMasterPublicKey
                {
                    KeyMasterPublicKey = Hexit(userGeneratedPublicKey);
                    IsKeyMasterGenerateKeysEnabled = true;
                }
                else                // This is a regular user, store it in PublicKey
                    PublicKey = Hexit(userGeneratedPublicKey);
                IsGeneratePublicKeyEnabled = false;                 // Public Key generated ... set flag to false.
                // Now that we have a PublicKey, store an encrypted random seed.
                AesCipher cipher = new AesCipher();
                RowCache cache = new RowCache();
                String seed = Guid.NewGuid().ToString(EncryptedStrings.GetString(844942439));
                String encryptedSeed = cipher.EncryptString(seed, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                cache.Upsert(EncryptedStrings.GetString(844926234), encryptedSeed);

                // The confirmation differs by role; the timer shows it on its next tick.
                if (IsKeyMaster)
                    msgQueue.Enqueue(EncryptedStrings.GetString(844896881));
                else
                    msgQueue.Enqueue(EncryptedStrings.GetString(844948930));
                return;
            };

            // KeyMaster step: checks the user's public key pasted into PublicKey, then fills
            // keyMaterial with two data keys and a KEK IV and shows them through Hexit. If a check
            // fails, the specific reason is appended to DisplayText, a general message naming
            // displayStr is queued, and nothing is generated.
            this._generateRemoteKeysButtonHandler += (object s, EventArgs e) =>
            {
                Boolean bFlg = true;
                // PublicKey is trimmed directly; the IsKeyMaster setter sets it to an empty
                // string, which the whitespace check below rejects.
                String keyStr = PublicKey.Trim();
                String displayStr = EncryptedStrings.GetString(844896929);
                if (String.IsNullOrWhiteSpace(keyStr))
                {
                    DisplayText = String.Format(EncryptedStrings.GetString(844896902), displayStr);
                    bFlg        = false;
                }
                else
                {
                    // Every occurrence of a fixed string is removed before measuring, so only the
                    // remainder has to be exactly 144 characters long and match the fixed pattern.
                    String keyStrActual  = keyStr.Replace(EncryptedStrings.GetString(844942670), String.Empty);
                    if (keyStrActual.Length != 144)
                    {
                        DisplayText = String.Format(EncryptedStrings.GetString(844897011), displayStr);
                        bFlg        = false;
                    }
                    else
                    {
                        if (!Regex.IsMatch(keyStrActual, EncryptedStrings.GetString(844939508)))
                        {
                            DisplayText = String.Format(EncryptedStrings.GetString(844896976), displayStr);
                            bFlg        = false;
                        }
                        else
                        {
                            // Key is valid. So, generate the remote keys here
                            bFlg = true;    // No errors.
                        }
                    }
                }

                // Any failed check returns here, before the RNG runs or keyMaterial is touched.
                if (!bFlg)
                {
                    msgQueue.Enqueue(String.Format(EncryptedStrings.GetString(844897084), displayStr));
                    return;
                }

                // Get a cryptographically secure RNG
                using RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                // Clear the Key arrays with 0
                Array.Clear(keyMaterial.GetDataKey1(), 0, 32);
                // Get some random bytes through Crytpo support
                Byte[] RandomArr = new Byte[512];
                // Each data key is the SHA-256 hash of 512 fresh random bytes, so it is always 32
                // bytes long, the same count that was cleared just before.
                rng.GetBytes(RandomArr);
                // Store the SHA256 Hash as the Key.
                using SHA256 sha = new SHA256Managed();
                keyMaterial.SetDataKey1(sha.ComputeHash(RandomArr));
                // The Hexit text is what the KeyMaster validation later reads back from DataKey1
                // and checks.
                DataKey1 = Hexit(keyMaterial.GetDataKey1());

                // Clear the Key arrays with 0
                Array.Clear(keyMaterial.GetDataKey2(), 0, 32);
                // Clear RandomArr again
                Array.Clear(RandomArr, 0, 512);     // Same RandomArr used
                // Get some random bytes through Crytpo support
                rng.GetBytes(RandomArr);
                // The second key is hashed from a separate random draw into the same buffer, so it
                // is independent of the first.
                keyMaterial.SetDataKey2(sha.ComputeHash(RandomArr));
                DataKey2 = Hexit(keyMaterial.GetDataKey2());

                // Clear the IV arrays with 0
                Array.Clear(keyMaterial.KEKIV, 0, 16);
                // Get some random bytes through Crytpo support
                rng.GetBytes(keyMaterial.KEKIV);
                // The KEKIV text is what the KeyMaster hands to the user; the user-side handler
                // accepts it only if it is 32 characters long once the fixed string is removed.
                KEKIV = Hexit(keyMaterial.KEKIV);
                // Validation becomes possible only now, and it reads keyMaterial.KEKIV, so
                // Generate Remote Keys must run first in this instance.
                IsKeyMasterValidateKeysEnabled = true;
                return;
            };

            // KeyMaster step: checks PublicKey again, then the two displayed data keys, then
            // encrypts the keys for the user and stores local copies. A public key failure returns
            // at once with a queued message. Data key failures do not stop early: both keys and
            // the equality test are all checked, each failing reason is appended to DisplayText,
            // and the handler returns without queuing anything.
            this._validateKeyMasterKeyIvButtonHandler += (object s, EventArgs e) =>
            {
                Boolean bFlg    = true;
                // Start validation
                // First, validate that the PublicKey is correct as well.
                String pubKey = String.Empty;
                String keyStr = PublicKey.Trim();
                // Use the same string for messages to be projected.
                String displayStr = EncryptedStrings.GetString(844896929);
                // These locals get the key text only when a key passes every check; they are what
                // gets encrypted below.
                String mstrKey1 = String.Empty;
                String mstrKey2 = String.Empty;
                if (String.IsNullOrWhiteSpace(keyStr))
                {
                    DisplayText = String.Format(EncryptedStrings.GetString(844896902), displayStr);
                    bFlg = false;
                }
                else
                {
                    // Happy Path
                    String keyStrActual = keyStr.Replace(EncryptedStrings.GetString(844942670), String.Empty);
                    if (keyStrActual.Length != 144)
                    {
                        DisplayText = String.Format(EncryptedStrings.GetString(844897011), displayStr);
                        bFlg = false;
                    }
                    else
                    {
                        if (!Regex.IsMatch(keyStrActual, EncryptedStrings.GetString(844939508)))
                        {
                            DisplayText = String.Format(EncryptedStrings.GetString(844896976), displayStr);
                            bFlg = false;
                        }
                        else
                        {
                            // Key is valid.
                            pubKey = keyStrActual;
                        }
                    }
                }
                // End PublicKey validation specific code
                if (!bFlg)
                {
                    msgQueue.Enqueue(String.Format(EncryptedStrings.GetString(844897084), displayStr));
                    return;
                }

                // Proceed with the other validations.
                if (String.IsNullOrEmpty(DataKey1))
                {
                    DisplayText = EncryptedStrings.GetString(844896284);
                    bFlg = false;
                }
                else
                {
                    // Happy Path
                    String k1StrActual = DataKey1.Trim().Replace(EncryptedStrings.GetString(844942670), String.Empty);
                    // Same shape of check as the public key, but the required length after
                    // removing the fixed string is 64.
                    if (k1StrActual.Length != 64)
                    {
                        DisplayText = EncryptedStrings.GetString(844896266);
                        bFlg = false;
                    }
                    else
                    {
                        if (!Regex.IsMatch(k1StrActual, EncryptedStrings.GetString(844939508)))
                        {
                            DisplayText = EncryptedStrings.GetString(844896340);
                            bFlg = false;
                        }
                        else
                        {
                            mstrKey1 = k1StrActual;
                        }
                    }
                }

                if (String.IsNullOrEmpty(DataKey2))
                {
                    DisplayText = EncryptedStrings.GetString(844896445);
                    bFlg = false;
                }
                else
                {
                    // Happy Path
                    String k2StrActual = DataKey2.Trim().Replace(EncryptedStrings.GetString(844942670), String.Empty);
                    if (k2StrActual.Length != 64)
                    {
                        DisplayText = EncryptedStrings.GetString(844896427);
                        bFlg = false;
                    }
                    else
                    {
                        if (!Regex.IsMatch(k2StrActual, EncryptedStrings.GetString(844939508)))
                        {
                            DisplayText = EncryptedStrings.GetString(844896501);
                            bFlg = false;
                        }
                        else
                        {
                            mstrKey2 = k2StrActual;
                        }
                    }
                }

                // Rejects identical keys; this compares the fields as displayed, before trimming
                // and removal.
                if (!String.IsNullOrEmpty(DataKey1) && !String.IsNullOrEmpty(DataKey2) &&
                    DataKey1 == DataKey2)
                {
                    DisplayText = EncryptedStrings.GetString(844896466);
                    bFlg = false;
                }
                // If bFlg is still true here, pubKey, mstrKey1 and mstrKey2 all hold text that
                // passed the checks.
                if (!bFlg)
                {
                    return;
                }

                // Set the Wait Cursor here.
                Cursor currCursor = Mouse.OverrideCursor;
                // The wait cursor is set only after validation passes; the cursor saved here is
                // restored at the end of the handler.
                Mouse.OverrideCursor = Cursors.Wait;

                RowCache cache = new RowCache();
                Byte[] pubKeyDec = ParseHexBytes(pubKey);
                // The user's copy is keyed with what DeriveSharedKey returns for the user's public
                // key bytes; the user side calls DeriveSharedKey on the KeyMaster's public key, so
                // decryption there works only if both calls yield the same key.
                Byte[] pubKeyDecrypted = LazyHolder<EcdhKeyExchange>.GetInstance().DeriveSharedKey(pubKeyDec);
                AesCipher cipher = new AesCipher();
                AesKeyAndIV context = new AesKeyAndIV();
                context.SetKey(pubKeyDecrypted);
                // The IV comes from the bytes in keyMaterial.KEKIV, not from the KEKIV text, so
                // editing that field here has no effect; the user needs the text that Generate
                // Remote Keys displayed.
                context.SetIV(keyMaterial.KEKIV);
                // Encrypt the data keys for the user that owns the public key.
                String encryptedStrKey1 = cipher.EncryptString(mstrKey1, context);
                String encryptedStrKey2 = cipher.EncryptString(mstrKey2, context);

                // Two independent random 16-byte values become ivPreFix and ivPostFix; each one's
                // Hexit text is encrypted with SeedGenerator key material.
                Byte[] IV = new Byte[16];
                Array.Clear(IV, 0, 16);
                using RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                // Get some random bytes through Crytpo support
                rng.GetBytes(IV);
                String ivPreFix = cipher.EncryptString(Hexit(IV), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                // Clear the IV and get another set
                Array.Clear(IV, 0, 16);
                rng.GetBytes(IV);
                String ivPostFix = cipher.EncryptString(Hexit(IV), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                // The local copies of the data keys are encrypted with SeedGenerator key material,
                // not with the derived key used for the user.
                String storedKey1 = cipher.EncryptString(mstrKey1, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                String storedKey2 = cipher.EncryptString(mstrKey2, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                // Four rows are written under fixed keys, then a fixed marker row after the
                // confirmation is queued; the user-side handler writes the same five rows.
                cache.Upsert(EncryptedStrings.GetString(844953164), ivPreFix);
                cache.Upsert(EncryptedStrings.GetString(844953266), ivPostFix);
                cache.Upsert(EncryptedStrings.GetString(844953249), storedKey1);
                cache.Upsert(EncryptedStrings.GetString(844953238), storedKey2);
                msgQueue.Enqueue(EncryptedStrings.GetString(844896589));
                cache.Upsert(EncryptedStrings.GetString(844953308), EncryptedStrings.GetString(844924661));

                // The fields now hold the ciphertext meant for the user, replacing the plain key
                // text that was shown.
                DataKey1 = encryptedStrKey1;
                DataKey2 = encryptedStrKey2;

                SettingsStore settings = new SettingsStore();
                // The lock flag decides which closing message is queued; the KeyMaster message,
                // when it applies, is queued before it.
                Boolean bLockFlag = settings.ReadLockFlagDefaultOn();
                if (IsKeyMaster)
                    msgQueue.Enqueue(EncryptedStrings.GetString(844896671));

                if (!bLockFlag)
                    msgQueue.Enqueue(EncryptedStrings.GetString(844896736));
                else
                    msgQueue.Enqueue(EncryptedStrings.GetString(844896710));

                // Both KeyMaster buttons are disabled; they come back only after a role change and
                // a new public key generation.
                IsKeyMasterGenerateKeysEnabled = false;
                IsKeyMasterValidateKeysEnabled = false;
                Mouse.OverrideCursor = currCursor;
                return;
            };

            // Regular user step: checks KeyMasterPublicKey and KEKIV, then decrypts the pasted
            // DataKey1 and DataKey2 with a key derived from the KeyMaster's public key and checks
            // the decrypted text. It then writes the same five cache rows as the KeyMaster path
            // and shows the plain keys in pairs.
            this._validateUserKeyIvButtonHandler += (object s, EventArgs e) =>
            {
                Boolean bFlg  = true;
                String  keyLbl, keyStr;
                // Start validation
                // First, validate that the PublicKey is correct as well.
                String pubKey = String.Empty;
                // Null is treated as empty here, unlike the PublicKey reads in the KeyMaster
                // handlers.
                keyStr = (KeyMasterPublicKey ?? String.Empty).Trim();
                keyLbl = EncryptedStrings.GetString(844897031);
                String mstrKey1 = String.Empty;
                String mstrKey2 = String.Empty;
                String mstrKEKIV = String.Empty;
                if (String.IsNullOrWhiteSpace(keyStr))
                {
                    DisplayText = String.Format(EncryptedStrings.GetString(844896902), keyLbl);
                    bFlg = false;
                }
                else
                {
                    // Happy Path
                    String keyStrActual = keyStr.Replace(EncryptedStrings.GetString(844942670), String.Empty);
                    if (keyStrActual.Length != 144)
                    {
                        DisplayText = String.Format(EncryptedStrings.GetString(844897011), keyLbl);
                        bFlg = false;
                    }
                    else
                    {
                        if (!Regex.IsMatch(keyStrActual, EncryptedStrings.GetString(844939508)))
                        {
                            DisplayText = String.Format(EncryptedStrings.GetString(844896976), keyLbl);
                            bFlg = false;
                        }
                        else
                        {
                            // Key is valid.
                            pubKey = keyStrActual;
                        }
                    }
                }
                // End PublicKey validation
                if (!bFlg)
                {
                    msgQueue.Enqueue(String.Format(EncryptedStrings.GetString(844897084), keyLbl));
                    return;
                }

                if (String.IsNullOrEmpty(KEKIV))
                {
                    DisplayText = EncryptedStrings.GetString(844897125);
                    bFlg = false;
                }
                else
                {
                    // Happy Path
                    String ivStrActual = KEKIV.Trim().Replace(EncryptedStrings.GetString(844942670), String.Empty);
                    // KEKIV must be 32 characters after the fixed string is removed and must match
                    // the same pattern; a failure queues its own message instead of the labelled
                    // one.
                    if (ivStrActual.Length != 32)
                    {
                        DisplayText = EncryptedStrings.GetString(844897100);
                        bFlg = false;
                    }
                    else
                    {
                        if (!Regex.IsMatch(ivStrActual, EncryptedStrings.GetString(844939508)))
                        {
                            DisplayText = EncryptedStrings.GetString(844897179);
                            bFlg = false;
                        }
                        else
                        {
                            mstrKEKIV = ivStrActual;
                        }
                    }
                }
                // Failures in the public key and KEKIV checks both stop here, before any
                // decryption.
                if (!bFlg)
                {
                    msgQueue.Enqueue(EncryptedStrings.GetString(844897245));
                    return;
                }

                // Decrypt the data keys handed over by the KeyMaster.
                Byte[] pubKeyDec       = ParseHexBytes(pubKey);
                Byte[] pubKeyDecrypted = LazyHolder<EcdhKeyExchange>.GetInstance().DeriveSharedKey(pubKeyDec);
                AesCipher cipher = new AesCipher();
                AesKeyAndIV context = new AesKeyAndIV();
                context.SetKey(pubKeyDecrypted);
                // The IV is parsed from the checked KEKIV text, whereas the KeyMaster side used
                // the raw bytes.
                context.SetIV(ParseHexBytes(mstrKEKIV));
                // DataKey1 and DataKey2 are decrypted exactly as pasted, with no trimming; an
                // empty result is reported the same way as a missing key.
                String k1Str = cipher.DecryptString(DataKey1, context);
                String k2Str = cipher.DecryptString(DataKey2, context);

                if (String.IsNullOrEmpty(k1Str))
                {
                    DisplayText = EncryptedStrings.GetString(844896284);
                    bFlg = false;
                }
                else
                {
                    // Happy Path
                    String k1StrActual = k1Str.Trim().Replace(EncryptedStrings.GetString(844942670), String.Empty);
                    if (k1StrActual.Length != 64)
                    {
                        DisplayText = EncryptedStrings.GetString(844896266);
                        bFlg        = false;
                    }
                    else
                    {
                        if (!Regex.IsMatch(k1StrActual, EncryptedStrings.GetString(844939508)))
                        {
                            DisplayText = EncryptedStrings.GetString(844896340);
                            bFlg        = false;
                        }
                        else
                        {
                            // Key is valid.
                            mstrKey1 = k1StrActual;
                        }
                    }
                }

                if (String.IsNullOrEmpty(k2Str))
                {
                    DisplayText = EncryptedStrings.GetString(844896445);
                    bFlg = false;
                }
                else
                {
                    // Happy Path
                    String k2StrActual = k2Str.Trim().Replace(EncryptedStrings.GetString(844942670), String.Empty);
                    if (k2StrActual.Length != 64)
                    {
                        DisplayText = EncryptedStrings.GetString(844896427);
                        bFlg = false;
                    }
                    else
                    {
                        if (!Regex.IsMatch(k2StrActual, EncryptedStrings.GetString(844939508)))
                        {
                            DisplayText = EncryptedStrings.GetString(844896501);
                            bFlg = false;
                        }
                        else
                        {
                            // Key is valid.
                            mstrKey2 = k2StrActual;
                        }
                    }
                }
                
                // The equality test runs on the stripped, decrypted strings, and only when both
                // are non-empty.
                if (!String.IsNullOrEmpty(mstrKey1) && !String.IsNullOrEmpty(mstrKey2) &&
                    mstrKey1 == mstrKey2)
                {
                    DisplayText = EncryptedStrings.GetString(844896466);
                    bFlg = false;
                }
                if (!bFlg)
                {
                    return;
                }
                // Set the Wait Cursor here.
                Cursor currCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                // From here on the steps match the KeyMaster path: two random IVs and both keys
                // are encrypted with SeedGenerator key material and upserted under the same fixed
                // keys.
                RowCache cache = new RowCache();
                Byte[] IV = new Byte[16];
                Array.Clear(IV, 0, 16);
                using RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                // Get some random bytes through Crytpo support
                rng.GetBytes(IV);
                String ivPreFix = cipher.EncryptString(Hexit(IV), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                // Clear the IV and get another set
                Array.Clear(IV, 0, 16);
                rng.GetBytes(IV);
                String ivPostFix = cipher.EncryptString(Hexit(IV), LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                String storedKey1 = cipher.EncryptString(mstrKey1, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                String storedKey2 = cipher.EncryptString(mstrKey2, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial());
                cache.Upsert(EncryptedStrings.GetString(844953164), ivPreFix);
                cache.Upsert(EncryptedStrings.GetString(844953266), ivPostFix);
                cache.Upsert(EncryptedStrings.GetString(844953249), storedKey1);
                cache.Upsert(EncryptedStrings.GetString(844953238), storedKey2);
                msgQueue.Enqueue(EncryptedStrings.GetString(844896568));
                cache.Upsert(EncryptedStrings.GetString(844953308), EncryptedStrings.GetString(844924661));

                // Show the plain keys split into byte pairs.
                DataKey1 = new String(mstrKey1.Select((c, i) => (i > 0 && i % 2 == 0) ? new[] { ' ', c } : new[] { c })
                                              .SelectMany(chars => chars).ToArray());
                DataKey2 = new String(mstrKey2.Select((c, i) => (i > 0 && i % 2 == 0) ? new[] { ' ', c } : new[] { c })
                                              .SelectMany(chars => chars).ToArray());

                // The cursor is restored before the settings are read, whereas the KeyMaster path
                // restores it last.
                Mouse.OverrideCursor = currCursor;

                SettingsStore settings = new SettingsStore();
                Boolean bLockFlag = settings.ReadLockFlagDefaultOn();
                // The lock flag picks one of two closing messages; both end the handler.
                if (!bLockFlag)
                {
                    msgQueue.Enqueue(EncryptedStrings.GetString(844896523));
                    return;
                }
                msgQueue.Enqueue(EncryptedStrings.GetString(844896622));
                return;
            };
            
            // Initialze the timer
            this.msgQueue   = new ConcurrentQueue<String>();
            // The callback runs on a thread-pool thread, first after 100 ms and then every 100 ms;
            // Spinner_Tick pauses it while it drains the queue.
            this.Spinner    = new Timer(Spinner_Tick);
            this.Spinner.Change(100, 100);
            
            this._stopSignal        = false;
            this._license_checked   = false;
            // keyMaterial is created after the handlers that use it are attached; they read it
            // only when a command runs.
            this.keyMaterial        = new KeyMaterial();
        }

        #region Event Handlers and Relay Commands
        /// <summary>
        /// Adds and removes subscribers without a lock: each pass combines the list it read with
        /// value, then swaps the result in with CompareExchange only if the field still holds that
        /// list, and retries if another thread changed it in between.
        /// </summary>
        public event EventHandler _generatePublicKeyButtonHandler
        {
            add
            {
                EventHandler handler    = this._generatePublicKeyHandlers;
                EventHandler a;
                do
                {
                    a           = handler;
                    EventHandler b = (EventHandler)Delegate.Combine(a, value);
                    // CompareExchange returns the value it found in the field; the loop ends when
                    // that equals a, which means b was stored.
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._generatePublicKeyHandlers, b, a);
                }
                while (handler != a);
                return;
            }
            remove
            {

                EventHandler handler = this._generatePublicKeyHandlers;
                EventHandler a;
                do
                {
                    a = handler;
                    // Delegate.Remove returns the list unchanged when value is not in it, and null
                    // when the last subscriber is removed.
                    EventHandler b = (EventHandler)Delegate.Remove(a, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._generatePublicKeyHandlers, b, a);
                }
                while (handler != a);
                return;
            }
        }
        
        /// <summary>
        /// Same compare-and-swap add and remove as the public-key event, over
        /// _generateRemoteKeysHandlers.
        /// </summary>
        public event EventHandler _generateRemoteKeysButtonHandler
        {
            add
            {
                EventHandler handler = this._generateRemoteKeysHandlers;
                EventHandler a;
                do
                {
                    a = handler;
                    EventHandler b = (EventHandler)Delegate.Combine(a, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._generateRemoteKeysHandlers, b, a);
                }
                while (handler != a);
                return;
            }
            remove
            {

                EventHandler handler = this._generateRemoteKeysHandlers;
                EventHandler a;
                do
                {
                    a = handler;
                    EventHandler b = (EventHandler)Delegate.Remove(a, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._generateRemoteKeysHandlers, b, a);
                }
                while (handler != a);
                return;
            }
        }
        
        /// <summary>
        /// Same compare-and-swap accessors, over _validateKeyMasterKeyIvHandlers.
        /// </summary>
        public event EventHandler _validateKeyMasterKeyIvButtonHandler
        {
            add
            {
                EventHandler handler = this._validateKeyMasterKeyIvHandlers;
                EventHandler a;
                do
                {
                    a = handler;
                    EventHandler b = (EventHandler)Delegate.Combine(a, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._validateKeyMasterKeyIvHandlers, b, a);
                }
                while (handler != a);
                return;
            }
            remove
            {

                EventHandler handler = this._validateKeyMasterKeyIvHandlers;
                EventHandler a;
                do
                {
                    a = handler;
                    EventHandler b = (EventHandler)Delegate.Remove(a, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._validateKeyMasterKeyIvHandlers, b, a);
                }
                while (handler != a);
                return;
            }
        }
        /// <summary>
        /// Same compare-and-swap accessors, over _validateUserKeyIvHandlers.
        /// </summary>
        public event EventHandler _validateUserKeyIvButtonHandler
        {
            add
            {
                EventHandler handler = this._validateUserKeyIvHandlers;
                EventHandler a;
                do
                {
                    a = handler;
                    EventHandler b = (EventHandler)Delegate.Combine(a, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._validateUserKeyIvHandlers, b, a);
                }
                while (handler != a);
                return;
            }
            remove
            {

                EventHandler handler = this._validateUserKeyIvHandlers;
                EventHandler a;
                do
                {
                    a = handler;
                    EventHandler b = (EventHandler)Delegate.Remove(a, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._validateUserKeyIvHandlers, b, a);
                }
                while (handler != a);
                return;
            }
        }
                
        /// <summary>
        /// Resets the screen to the regular-user state and then runs the license check if none has
        /// succeeded yet. Setting IsKeyMaster to false fires the setter's side effects only when it
        /// was true, so the labels and flags are also set here directly.
        /// </summary>
        public void Init()
        {
            IsKeyMaster                     = false;
            UserPublicKeyLabel              = EncryptedStrings.GetString(844948714);
            KeyMasterPublicKeyLabel         = EncryptedStrings.GetString(844948686);
            KEKIVLabel                      = EncryptedStrings.GetString(844948764);
            Key1Label                       = EncryptedStrings.GetString(844948846);
            Key2Label                       = EncryptedStrings.GetString(844948812);
            IsValidateNewKeysVisible        = true;
            IsGeneratePublicKeyEnabled      = true;
            IsKeyMasterValidateKeysEnabled  = false;
            IsKeyMasterGenerateKeysEnabled  = false;
            new RowCache();

            // The flag is set before checking and cleared only when the check fails, so after a
            // failure a later Init runs the check again.
            if (!_license_checked)
            {
                _license_checked = true;
                // Check if license is correct.
                SettingsStore settings = new SettingsStore();
                // bSuccess starts from ReadLockFlag, and any empty setting below forces it to
                // false; every setting is still read either way.
                Boolean bSuccess = settings.ReadLockFlag();
                String licenseKey = settings.ReadFontName().Trim();
                if (String.IsNullOrEmpty(licenseKey))
                {
                    bSuccess = false;
                }
                String custID = settings.ReadColor().Trim();
                if (String.IsNullOrEmpty(custID))
                {
                    bSuccess = false;
                }
                String serverName = settings.ReadUnitName().Trim();
                if (String.IsNullOrEmpty(serverName))
                {
                    bSuccess = false;
                }
                String licenseText = settings.ReadHeader();
                if (String.IsNullOrEmpty(licenseText))
                {
                    bSuccess = false;
                }
                String licensePrefix = settings.ReadPrefix();
                // A non-empty prefix is percent-decoded with Uri.UnescapeDataString; an empty one
                // fails the check.
                if (!String.IsNullOrEmpty(licensePrefix))
                {
                    licensePrefix = Uri.UnescapeDataString(licensePrefix);
                }
                else
                {
                    bSuccess = false;
                }

                if (bSuccess)
                {
                    String machineId = MachineIdentity.GetMachineId();
                    licensePrefix = licensePrefix.Replace(EncryptedStrings.GetString(844945243), String.Empty);
                    licensePrefix = licensePrefix.Replace(EncryptedStrings.GetString(844945235), String.Empty);
                    settings.ReadLabel();
                    // The provider comes from GetService on this view model. The request carries
                    // the server name, and the activation gets the license key, the UTF-8 bytes of
                    // the license text, the machine id and the customer id.
                    IRecordProvider provider = this.GetService<IRecordProvider>();
                    LicenseRequest request = provider.CreateLicenseRequest();
                    request.SetUnitName(serverName);
                    Byte[] licenseBytes = Encoding.UTF8.GetBytes(licenseText);
                    LicenseActivation activation = new LicenseActivation(request, licenseKey, licenseBytes, machineId, custID);
                    // On failure the queued message includes the LICENSE_STATUS name returned by
                    // GetStatus.
                    if (!activation.Validate())
                    {
                        LICENSE_STATUS status = activation.GetStatus();
                        msgQueue.Enqueue(String.Format(EncryptedStrings.GetString(844950177), Enum.GetName(typeof(LICENSE_STATUS), status)));
                        bSuccess = false;
                    }
                    else
                    {
                        // Check the license is bound to this machine.
                        String currentMachineId = MachineIdentity.GetMachineId();
                        HexHashUtil hasher = new HexHashUtil();
                        // Binding check: the current machine id and customer id are formatted with
                        // a fixed string and hashed, and the result is compared with a stored
                        // setting; any difference counts as a mismatch.
                        String calcHash = hasher.HashText(String.Format(EncryptedStrings.GetString(844953986), currentMachineId, custID), false);
                        String savedHash = settings.GetSettingText(EncryptedStrings.GetString(844940291));
                        if (savedHash != calcHash)
                        {
                            bSuccess = false;
                            msgQueue.Enqueue(EncryptedStrings.GetString(844950150));
                            msgQueue.Enqueue(EncryptedStrings.GetString(844948898));
                            // This return skips the failure block below, so _license_checked stays
                            // true and a later Init does not run the check again.
                            return;
                        }
                        msgQueue.Enqueue(EncryptedStrings.GetString(844952154));
                    }
                }
                // Reached for empty settings and failed activations; the failure message is
                // queued, the flag is cleared so the check can run again, and the timer is reset
                // to a 100 ms schedule.
                if (!bSuccess)
                {
                    msgQueue.Enqueue(String.Format(EncryptedStrings.GetString(844952197), new object[0]));
                    _license_checked = false;       // Not licensed.
                    Spinner.Change(100, 100);
                }
            }
        }
        #endregion Event Handlers and Relay Commands

        /// <summary>
        /// Returns the field when set; otherwise builds a new RelayCommand on each get, and that
        /// command calls GeneratePublicKeyClick.
        /// </summary>
        public ICommand GeneratePublicKeyCommand
        {
            get { return this._GeneratePublicKeyCommand ?? new RelayCommand(param => this.GeneratePublicKeyClick()); }
        }
        private void GeneratePublicKeyClick()
        {
            // Copies the delegate field before the null test, so a concurrent remove cannot null
            // it between the test and the call.
            var handler = this._generatePublicKeyHandlers;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);             //calls _generatePublicKeyButtonHandler
            }
        }

        /// <summary>
        /// Same pattern: a new RelayCommand on each get while the field is null, routed to
        /// GenerateRemoteKeysClick.
        /// </summary>
        public ICommand GenerateRemoteKeysCommand
        {
            get { return this._GenerateRemoteKeysCommand ?? new RelayCommand(param => this.GenerateRemoteKeysClick()); }
        }
        private void GenerateRemoteKeysClick()
        {
            var handler = this._generateRemoteKeysHandlers;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);             //calls _generateRemoteKeysButtonHandler
            }
        }

        /// <summary>
        /// Same pattern, routed to ValidateUserKeyIvClick.
        /// </summary>
        public ICommand ValidateUserKeyIvCommand
        {
            get { return this._ValidateUserKeyIvCommand ?? new RelayCommand(param => this.ValidateUserKeyIvClick()); }
        }
        private void ValidateUserKeyIvClick()
        {
            var handler = this._validateUserKeyIvHandlers;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);             //calls _validateUserKeyIvButtonHandler
            }
        }

        /// <summary>
        /// Same pattern, routed to ValidateKeymasterKeyIvClick.
        /// </summary>
        public ICommand ValidateKeymasterKeyIvCommand
        {
            get { return this._ValidateKeymasterKeyIvCommand ?? new RelayCommand(param => this.ValidateKeymasterKeyIvClick()); }
        }
        private void ValidateKeymasterKeyIvClick()
        {
            var handler = this._validateKeyMasterKeyIvHandlers;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);             //calls _validateKeyMasterKeyIvButtonHandler
            }
        }

        /// <summary>
        /// Private Data Crypto is a shared secret, for Keymaster will get generated by the agent
        /// when the user determines to act as Keymaster. Normal users will have it handed over to them.
        /// </summary>
        public Boolean IsKeyMaster
        {
            get { return _IsKeyMaster; }
            // Does nothing when the value is unchanged. A change swaps the visible sections,
            // clears both public key fields, enables key generation again and zeroes the bytes of
            // the last generated public key. It then queues a role message and loads the matching
            // label set, and raises the notification for this property last.
            set
            {
                if (_IsKeyMaster != value)
                {
                    _IsKeyMaster                    = value;
                    IsValidateNewKeysVisible        = !_IsKeyMaster;
                    IsGenerateRemoteKeysVisible     = _IsKeyMaster;
                    KeyMasterPublicKey              = String.Empty;

                    PublicKey                       = String.Empty;

                    IsGeneratePublicKeyEnabled      = true;

                    // Count() here is the LINQ extension on the array; a null or empty array is
                    // skipped.
                    if (userGeneratedPublicKey != null && userGeneratedPublicKey.Count() > 0)
                        Array.Clear(userGeneratedPublicKey, 0, userGeneratedPublicKey.Count());       // Zeroset

                    if (_IsKeyMaster)
                    {
                        dbase.IsLocked();
                        msgQueue.Enqueue(EncryptedStrings.GetString(844897828));
                        UserPublicKeyLabel          = EncryptedStrings.GetString(844897801);
                        KeyMasterPublicKeyLabel     = EncryptedStrings.GetString(844897900);
                        KEKIVLabel                  = EncryptedStrings.GetString(844897970);
                        Key1Label                   = EncryptedStrings.GetString(844897932);
                        Key2Label                   = EncryptedStrings.GetString(844898018);
                    }

                    if (!_IsKeyMaster)
                    {
                        msgQueue.Enqueue(EncryptedStrings.GetString(844897984));
                        // These are the same label strings Init uses, so switching back gives the
                        // initial screen's labels.
                        UserPublicKeyLabel          = EncryptedStrings.GetString(844948714);
                        KeyMasterPublicKeyLabel     = EncryptedStrings.GetString(844948686);
                        KEKIVLabel                  = EncryptedStrings.GetString(844948764);
                        Key1Label                   = EncryptedStrings.GetString(844948846);
                        Key2Label                   = EncryptedStrings.GetString(844948812);
                    }

                    OnPropertyChanged(EncryptedStrings.GetString(844949722));
                }
            }
        }

        public String DisplayText
        {
            get { return _displayText; }
            // Assigning appends instead of replacing: under the lock, the value and then two fixed
            // strings are added, so writes from the timer and from the handlers do not interleave.
            // The notification is raised after the lock is released. Assigning null appends only
            // the fixed strings.
            set
            {
                lock (_displayTextLock)
                {
                    _displayText += value;
                    _displayText += EncryptedStrings.GetString(844942670);
                    _displayText += EncryptedStrings.GetString(844929298);
                }
                OnPropertyChanged(EncryptedStrings.GetString(844955155));
            }
        }
        public Boolean IsValidateNewKeysVisible
        {
            get { return _IsValidateNewKeysVisible; }
            // The boolean and key setters notify on every set, even when the value is unchanged.
            set { _IsValidateNewKeysVisible = value; OnPropertyChanged(EncryptedStrings.GetString(844898090)); }
        }
        public Boolean IsGenerateRemoteKeysVisible
        {
            get { return _IsGenerateRemoteKeysVisible; }
            set { _IsGenerateRemoteKeysVisible = value; OnPropertyChanged(EncryptedStrings.GetString(844898059)); }
        }
        public Boolean IsGeneratePublicKeyEnabled
        {
            get { return _IsGeneratePublicKeyEnabled; }
            set { _IsGeneratePublicKeyEnabled = value; OnPropertyChanged(EncryptedStrings.GetString(844949872)); }
        }
        public Boolean IsKeyMasterValidateKeysEnabled
        {
            get { return _IsKeyMasterValidateKeysEnabled; }
            set { _IsKeyMasterValidateKeysEnabled = value; OnPropertyChanged(EncryptedStrings.GetString(844898133)); }
        }
        public Boolean IsKeyMasterGenerateKeysEnabled
        {
            get { return _IsKeyMasterGenerateKeysEnabled; }
            set { _IsKeyMasterGenerateKeysEnabled = value; OnPropertyChanged(EncryptedStrings.GetString(844898224)); }
        }
        public String KEKIV
        {
            get { return _KEKIV; }
            set { _KEKIV = value; OnPropertyChanged(EncryptedStrings.GetString(844950883)); }
        }
        public String DataKey1
        {
            get { return _DataKey1; }
            set { _DataKey1 = value; OnPropertyChanged(EncryptedStrings.GetString(844898207)); }
        }
        public String DataKey2
        {
            get { return _DataKey2; }
            set { _DataKey2 = value; OnPropertyChanged(EncryptedStrings.GetString(844898188)); }
        }
        public String KeyMasterPublicKey
        {
            get { return _KeyMasterPublicKey; }
            set { _KeyMasterPublicKey = value; OnPropertyChanged(EncryptedStrings.GetString(844950807)); }
        }
        public String PublicKey
        {
            get { return _PublicKey; }
            set { _PublicKey = value; OnPropertyChanged(EncryptedStrings.GetString(844955184)); }
        }
        // Label Block
        public String KeyMasterPublicKeyLabel
        {
            get { return _KeyMasterPublicKeyLabel; }
            set
            {
                // Label setters skip the notification when the text is unchanged, unlike the
                // boolean and key setters above.
                if (_KeyMasterPublicKeyLabel == value)
                    return;
                _KeyMasterPublicKeyLabel = value;
                OnPropertyChanged(EncryptedStrings.GetString(844898301));
            }
        }
        public String UserPublicKeyLabel
        {
            get { return _UserPublicKeyLabel; }
            set
            {
                if (_UserPublicKeyLabel == value)
                    return;
                _UserPublicKeyLabel = value;
                OnPropertyChanged(EncryptedStrings.GetString(844898259));
            }
        }
        public String KEKIVLabel
        {
            get { return _KEKIVLabel; }
            set
            {
                if (_KEKIVLabel == value)
                    return;
                _KEKIVLabel = value;
                OnPropertyChanged(EncryptedStrings.GetString(844898250));
            }
        }
        public String Key1Label
        {
            get { return _Key1Label; }
            set
            {
                if (_Key1Label == value)
                    return;
                _Key1Label = value;
                OnPropertyChanged(EncryptedStrings.GetString(844897317));
            }
        }
        public String Key2Label
        {
            get { return _Key2Label; }
            set
            {
                if (_Key2Label == value)
                    return;
                _Key2Label = value;
                OnPropertyChanged(EncryptedStrings.GetString(844897301));
            }
        }
        /// <summary>
        /// Timer callback: pauses the timer, moves every queued message into DisplayText in FIFO
        /// order, then restarts at 100 ms, so no further ticks are scheduled while a drain runs.
        /// The field is read once into a local, so Dispose setting it to null mid-tick does not
        /// affect this pass.
        /// </summary>
        private void Spinner_Tick(object s)
        {
            Timer spinner = Spinner;
            if (_stopSignal || spinner == null)
                return;

            try
            {
                spinner.Change(Timeout.Infinite, Timeout.Infinite);     // Stop the Timer

                // msg is reset on every pass; TryDequeue returns false once the queue is empty,
                // which ends the loop.
                for (String msg = String.Empty; msgQueue.TryDequeue(out msg); msg = String.Empty)
                {
                     DisplayText = msg;
                }

                spinner.Change(100, 100);
            }
            catch (ObjectDisposedException)
            {
                // Dispose stopped the Timer while the queue was being drained
            }
        }
        // This function converts bytes to space separated hex
        private String Hexit(byte[] src)
        {
            // The capacity is only a starting size; each byte appends its formatted text and a
            // space, so non-empty input ends with a trailing space and empty input returns an
            // empty string.
            StringBuilder sb = new StringBuilder(src.Length * 2);
            foreach (byte b in src)
            {
                sb.AppendFormat(EncryptedStrings.GetString(844942537), b);
                sb.Append(' ');
            }

            return sb.ToString();
        }
        /// <summary>
        /// Sets _stopSignal first, so ticks already queued return at once, and clears the keys held
        /// by the EcdhKeyExchange singleton. Then it stops, disposes and nulls the timer; a second
        /// call skips the timer block because the field is null.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            _stopSignal = true;
            LazyHolder<EcdhKeyExchange>.GetInstance().ClearKeys();
            if (Spinner != null)
            {
                Spinner.Change(Timeout.Infinite, Timeout.Infinite);     // Stop the Timer
                Spinner.Dispose();
                Spinner = null;
            }
        }
    }
}
