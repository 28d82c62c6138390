/*
 * Backs a page that creates and stores AES keys and IVs. Init checks stored settings and a license
 * activation before enabling the two buttons. The Generate command fills four text fields with
 * random IVs and SHA-256-derived keys, and the Validate command checks those fields, encrypts them
 * and writes them to a RowCache. The commands raise this class's own events, whose handlers the
 * constructor attaches, and DataKeyAndIV serves as a reusable buffer for generated bytes. Both
 * button flags start false, so nothing is clickable until Init succeeds.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Management;

namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
	/// <summary>
	/// This is a viewmodel of the Crypto Keys page
	/// </summary>
	public class CryptoKeys : ViewModelBase
	{
		/// <summary>
		/// Raised by GenerateKeyIvCommand; the constructor attaches
		/// GenerateKeyIvButtonHandlerMethod, so any extra subscriber runs alongside it on each
		/// click.
		/// </summary>
		public event EventHandler _generateKeyIvButtonHandler = null;
		public event EventHandler _validateKeyIvButtonHandler = null;

		private Window win = null;

		private PropertyChangeWatcher<CryptoKeys> watcher;
		private RelayCommand generateKeyIv;
		private RelayCommand validateKeyIv;
		private bool generate;
		private bool validate;
		private bool keysAreForDistribution;
		private string displayText;
		private string adminIV;
		private string dataIV;
		private string adminKey;
		private string dataKey;

		/// <summary>
		/// The Generate handler writes straight into this object's IV and key arrays, clearing 16
		/// and 32 bytes, so those arrays must be at least that long or Array.Clear throws.
		/// </summary>
		private AesKeyAndIV DataKeyAndIV;
		private AesCipher cipher;


		public CryptoKeys()
		{
			this.DisplayName = EncryptedStrings.GetString( 844952160 );

			this.watcher = new PropertyChangeWatcher<CryptoKeys>( this );

			this._generateKeyIvButtonHandler += new EventHandler( this.GenerateKeyIvButtonHandlerMethod );
			this._validateKeyIvButtonHandler += new EventHandler( this.ValidateKeyIvButtonHandlerMethod );

			//get a reference to the main window
			this.win = Application.Current.MainWindow;

			this.DataKeyAndIV = new AesKeyAndIV();
			this.cipher = new AesCipher();
		}

		public void Init()
		{
			// Turns false on any empty setting or a failed license check; every read still runs
			// before the decision at the end.
			bool result = true;
			string source = string.Empty;

			SettingsStore _uiData = new SettingsStore();

			result = true;
			string source1 = _uiData.ReadFontName().Trim();
			if( string.IsNullOrEmpty( source1 ) )
				result = false;

			string password = _uiData.ReadColor().Trim();
			if( string.IsNullOrEmpty( password ) )
				result = false;

			string iv = _uiData.ReadUnitName().Trim();
			if( string.IsNullOrEmpty( iv ) )
				result = false;

			string saltAcct;
			LicenseRequest acctAES;
			// The machine id is passed with the settings values into the activation check below.
			string saltKey = MachineIdentity.GetMachineId();

			saltAcct = _uiData.ReadHeader();
			if( string.IsNullOrEmpty( saltAcct ) )
				result = false;

			source = _uiData.ReadPrefix();
			if( !string.IsNullOrEmpty( source ) )
			{
				// The prefix is URL-unescaped first; two fixed substrings are stripped from it
				// only once all reads have succeeded.
				source = Uri.UnescapeDataString( source );
			}
			else
			{
				result = false;
			}

			if( result )
			{
				source = source.Replace( EncryptedStrings.GetString( 844945243 ), string.Empty );
				source = source.Replace( EncryptedStrings.GetString( 844945235 ), string.Empty );
				// The returned value is discarded.
				_uiData.ReadLabel();

				IRecordProvider locator = base.GetService<IRecordProvider>();
				acctAES = locator.CreateLicenseRequest();

				acctAES.SetUnitName( iv );
				// The header text is passed to the activation as UTF-8 bytes.
				byte[] saltBytes = Encoding.UTF8.GetBytes( saltAcct );
				LicenseActivation salt = new LicenseActivation( acctAES, source1, saltBytes, saltKey, password );

				// A failed activation sets result false and falls through to the disabled state
				// below.
				if( !salt.Validate() )
				{
					result = false;
				}
				else
				{
					this.DisplayText = EncryptedStrings.GetString( 844952154 );
					this.KeysAreForDistribution = false;
					// Only the two IVs are prefilled here, 16 random bytes each, and the buffer is
					// cleared between them; the key fields stay empty until Generate runs.
					byte[] randomBytes = new byte[16];
					RNGCryptoServiceProvider RNGCs = new RNGCryptoServiceProvider();

					RNGCs.GetBytes( randomBytes );
					this.AdminIV = this.ByteArrayToString( randomBytes );
					Array.Clear( randomBytes, 0, 16 );
					RNGCs.GetBytes( randomBytes );
					this.DataIV = this.ByteArrayToString( randomBytes );

					this.IsGenerateEnabled = true;
					this.IsValidateEnabled = true;
				}
			}

			// Shared failure path for empty settings and a failed activation: one message is
			// appended and both buttons stay disabled.
			if( !result )
			{
				this.DisplayText = string.Format( EncryptedStrings.GetString( 844952197 ) );
				this.IsValidateEnabled = false;
				this.IsGenerateEnabled = false;
			}

		}

		public ICommand GenerateKeyIvCommand
		{
			get
			{
				// The backing field is never assigned in this class, so each read of the property
				// builds a fresh RelayCommand around the trigger.
				return this.generateKeyIv ?? new RelayCommand( s => this.TriggerGenerateKeyIvButtonHandler() );
			}
		}

		private void TriggerGenerateKeyIvButtonHandler()
		{
			// The null check keeps a click harmless if every handler has been removed.
			if( this._generateKeyIvButtonHandler != null ) this._generateKeyIvButtonHandler( this, EventArgs.Empty );
		}


		/// <summary>
		/// handler for the click of the Generate button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GenerateKeyIvButtonHandlerMethod( object sender, EventArgs e )
		{
			//first zero out what we had, if anything.
			Array.Clear( this.DataKeyAndIV.GetIV(), 0, 16 );

			using RNGCryptoServiceProvider RNGCs = new RNGCryptoServiceProvider();
			// The IV buffer is cleared and refilled once per IV, so afterwards it holds the data
			// IV bytes while the admin IV survives only as text.
			RNGCs.GetBytes( this.DataKeyAndIV.GetIV() ); // Get a random set of Bytes
			string iv = ByteArrayToString( this.DataKeyAndIV.GetIV() );
			this.AdminIV = iv;

			Array.Clear( this.DataKeyAndIV.GetIV(), 0, 16 );
			RNGCs.GetBytes( this.DataKeyAndIV.GetIV() ); // Get a random set of Bytes
			iv = ByteArrayToString( this.DataKeyAndIV.GetIV() );
			this.DataIV = iv;

			Array.Clear( this.DataKeyAndIV.GetKey(), 0, 32 );
			// Each key is the SHA-256 hash of 512 random bytes, giving 32 bytes; the Validate
			// handler expects 64 characters after stripping, two per byte.
			byte[] saltData = new byte[512];
			RNGCs.GetBytes( saltData );

			//now get the new hash
			using SHA256 _sha256 = new SHA256Managed();
			this.DataKeyAndIV.SetKey( _sha256.ComputeHash( saltData ) );
			string key = ByteArrayToString( this.DataKeyAndIV.GetKey() );
			this.AdminKey = key;

			// The key buffer and salt are cleared before the second round, so DataKeyAndIV ends up
			// holding the data key.
			Array.Clear( this.DataKeyAndIV.GetKey(), 0, 32 );
			Array.Clear( saltData, 0, 512 );
			RNGCs.GetBytes( saltData ); // Get another random set of Bytes
			this.DataKeyAndIV.SetKey( _sha256.ComputeHash( saltData ) );
			key = ByteArrayToString( this.DataKeyAndIV.GetKey() );
			this.DataKey = key;
		}

		public ICommand ValidateKeyIvCommand
		{
			get
			{
				return this.validateKeyIv ?? new RelayCommand( s => this.TriggerValidateKeyIvButtonHandler() );
			}
		}

		private void TriggerValidateKeyIvButtonHandler()
		{
			if( this._validateKeyIvButtonHandler != null ) this._validateKeyIvButtonHandler( this, EventArgs.Empty );
		}

		/// <summary>
		/// handler for the click of the Verify button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ValidateKeyIvButtonHandlerMethod( object sender, EventArgs e )
		{
			// The button is disabled and a wait cursor shown; the previous cursor is saved and
			// restored on both exit paths.
			this.IsValidateEnabled = false;
			Cursor cursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;
			bool success = true;
			string parseAdminIv = string.Empty;
			string parseAdminKey = string.Empty;
			string parseDataIv = string.Empty;
			string parseDataKey = string.Empty;

			//are the IV and Keys the right length and in the right format (syntactically)
			if( string.IsNullOrEmpty( this.AdminIV ) )
			{
				this.DisplayText = EncryptedStrings.GetString( 844951607 );
				success = false;
			}
			else
			{
				// Removes every occurrence of one stored string, then requires 32 characters, two
				// per byte of a 16-byte IV, matching a stored pattern.
				string v = this.AdminIV.Replace( EncryptedStrings.GetString( 844942670 ), string.Empty );

				if( v.Length != 32 )
				{
					this.DisplayText = EncryptedStrings.GetString( 844951579 );
					success = false;
				}
				else if( Regex.IsMatch( v, EncryptedStrings.GetString( 844939508 ) ) )
					parseAdminIv = v;
				else
				{
					this.DisplayText = EncryptedStrings.GetString( 844951635 );
					success = false;
				}
			}

			// Each field is checked on its own, so several failures each append their own message
			// to DisplayText.
			if( string.IsNullOrEmpty( this.DataIV ) )
			{
				this.DisplayText = EncryptedStrings.GetString( 844951702 );
				success = false;
			}
			else
			{
				string v = this.DataIV.Replace( EncryptedStrings.GetString( 844942670 ), string.Empty );
				if( v.Length != 32 )
				{
					this.DisplayText = EncryptedStrings.GetString( 844951803 );
					success = false;
				}
				else if( Regex.IsMatch( v, EncryptedStrings.GetString( 844939508 ) ) )
					parseDataIv = v;
				else
				{
					this.DisplayText = EncryptedStrings.GetString( 844951856 );
					success = false;
				}
			}

			if( string.IsNullOrEmpty( this.AdminKey ) )
			{
				this.DisplayText = EncryptedStrings.GetString( 844951924 );
				success = false;
			}
			else
			{
				string v = this.AdminKey.Replace( EncryptedStrings.GetString( 844942670 ), string.Empty );
				// Keys need 64 characters, two per byte of a 32-byte key.
				if( v.Length != 64 )
				{
					this.DisplayText = EncryptedStrings.GetString( 844951918 );
					success = false;
				}
				else if( Regex.IsMatch( v, EncryptedStrings.GetString( 844939508 ) ) )
					parseAdminKey = v;
				else
				{
					this.DisplayText = EncryptedStrings.GetString( 844951988 );
					success = false;
				}
			}

			if( string.IsNullOrEmpty( this.DataKey ) )
			{
				this.DisplayText = EncryptedStrings.GetString( 844951961 );
				success = false;
			}
			else
			{
				string v = this.DataKey.Replace( EncryptedStrings.GetString( 844942670 ), string.Empty );
				if( v.Length != 64 )
				{
					this.DisplayText = EncryptedStrings.GetString( 844952048 );
					success = false;
				}
				else if( Regex.IsMatch( v, EncryptedStrings.GetString( 844939508 ) ) )
					parseDataKey = v;
				else
				{
					this.DisplayText = EncryptedStrings.GetString( 844952031 );
					success = false;
				}
			}

			//not validating the IV because it isn't intended to be used again here ever in a connect etc...

			if( !string.IsNullOrEmpty( parseAdminKey ) && !string.IsNullOrEmpty( parseDataKey ) &&
				parseAdminKey == parseDataKey )
			{
				// Only reached when both keys parsed; identical admin and data keys are rejected.
				this.DisplayText = EncryptedStrings.GetString( 844953121 );
				success = false;
			}

			// Created before the branch because the failure path writes to it as well.
			RowCache _uiData = new RowCache();

			if( success )
			{
				//get the encryped data
				AesCipher aes256Encryption = new AesCipher();

				// Each value is encrypted with key material from the shared SeedGenerator
				// instance; if any result is empty, nothing below is written.
				string EncryptAdminIv = aes256Encryption.EncryptString( parseAdminIv, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial() );
				string EncryptDataIv = aes256Encryption.EncryptString( parseDataIv, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial() );
				string EncryptAdminKey = aes256Encryption.EncryptString( parseAdminKey, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial() );
				string EncryptDataKey = aes256Encryption.EncryptString( parseDataKey, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial() );

				if( string.IsNullOrEmpty( EncryptAdminIv ) || string.IsNullOrEmpty( EncryptDataIv ) ||
					string.IsNullOrEmpty( EncryptAdminKey ) || string.IsNullOrEmpty( EncryptDataKey ) )
				{
					// This early return restores the cursor and re-enables the button itself,
					// since it skips the common tail.
					this.DisplayText = EncryptedStrings.GetString( 844953099 );
					Mouse.OverrideCursor = cursor;
					this.IsValidateEnabled = true;
					return;
				}

				//generate salt for the hash so there is never a dictionary
				string salt;

				if( !this.KeysAreForDistribution )
				{

					// The local branch creates a fresh GUID salt, encrypts it and stores it beside
					// the four values; the distribution branch uses other entry names and stores
					// no salt.
					salt = Guid.NewGuid().ToString( EncryptedStrings.GetString( 844942439 ) );
					string saltStr = aes256Encryption.EncryptString( salt, LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial() );

					_uiData.Upsert( EncryptedStrings.GetString( 844953164 ), EncryptAdminIv );
					_uiData.Upsert( EncryptedStrings.GetString( 844953266 ), EncryptDataIv );
					_uiData.Upsert( EncryptedStrings.GetString( 844953249 ), EncryptAdminKey );
					_uiData.Upsert( EncryptedStrings.GetString( 844953238 ), EncryptDataKey );
					_uiData.Upsert( EncryptedStrings.GetString( 844926234 ), saltStr );

					// Three messages are appended in turn, because DisplayText accumulates.
					this.DisplayText = EncryptedStrings.GetString( 844953220 );
					_uiData.Upsert( EncryptedStrings.GetString( 844953308 ), EncryptedStrings.GetString( 844924661 ) );
					this.DisplayText = EncryptedStrings.GetString( 844953289 );
					this.DisplayText = EncryptedStrings.GetString( 844953372 );
				}

				else
				{
					_uiData.Upsert( EncryptedStrings.GetString( 844953442 ), EncryptAdminIv );
					_uiData.Upsert( EncryptedStrings.GetString( 844953436 ), EncryptDataIv );

					_uiData.Upsert( EncryptedStrings.GetString( 844953423 ), EncryptAdminKey );
					_uiData.Upsert( EncryptedStrings.GetString( 844953528 ), EncryptDataKey );

					this.DisplayText = EncryptedStrings.GetString( 844953514 );
					_uiData.Upsert( EncryptedStrings.GetString( 844953576 ), EncryptedStrings.GetString( 844924661 ) );
				}

				SettingsStore uiData = new SettingsStore();
				// The stored lock flag only decides which closing message is appended.
				bool haveData = uiData.ReadLockFlagDefaultOn();
				if( haveData )
				{
					this.DisplayText = EncryptedStrings.GetString( 844953537 );
				}
				else
				{
					this.DisplayText = EncryptedStrings.GetString( 844952615 );
				}

				//now zero these out; we have what we need
				this.DataKey = string.Empty;
				// After a successful store both keys are cleared from the screen; the IVs stay
				// visible.
				this.AdminKey = string.Empty;
			}

			else
			{
				// On failure the same entry the local branch sets is overwritten with a different
				// stored value.
				_uiData.Upsert( EncryptedStrings.GetString( 844953308 ), EncryptedStrings.GetString( 844923266 ) );
			}

			Mouse.OverrideCursor = cursor;
			this.IsValidateEnabled = true;
		}

		public bool KeysAreForDistribution
		{
			get { return this.keysAreForDistribution; }
			set
			{
				this.keysAreForDistribution = value;

				// Turning distribution on needs RowCache.IsLocked to be true; otherwise an entry
				// is written and the flag is forced back to false.
				if( this.keysAreForDistribution )
				{
					RowCache uiData = new RowCache();
					bool ret = uiData.IsLocked();

					if( ret )
					{
						this.DisplayText = EncryptedStrings.GetString( 844952581 );
					}
					else
					{
						this.DisplayText = EncryptedStrings.GetString( 844952644 );
						uiData.Upsert( EncryptedStrings.GetString( 844953576 ), EncryptedStrings.GetString( 844923266 ) );
						// The change notification below still fires, so a bound control shows the
						// reverted false value.
						this.keysAreForDistribution = false;
					}
				}
				else
				{
					// Turning the flag off only appends a message.
					this.DisplayText = EncryptedStrings.GetString( 844952714 );
				}
				this.OnPropertyChanged( EncryptedStrings.GetString( 844952769 ) );
			}
		}

		public bool IsGenerateEnabled
		{
			get { return this.generate; }
			set
			{
				this.generate = value;
				this.OnPropertyChanged( EncryptedStrings.GetString( 844952868 ) );
			}
		}

		public bool IsValidateEnabled
		{
			get { return this.validate; }
			set
			{
				this.validate = value;
				this.OnPropertyChanged( EncryptedStrings.GetString( 844952860 ) );
			}
		}



		public string DisplayText
		{
			get { return this.displayText; }
			set
			{
				// Assignment appends rather than replaces: the value and two stored strings are
				// added after the earlier text, so even assigning string.Empty adds the two
				// strings.
				this.displayText += value;
				this.displayText += EncryptedStrings.GetString( 844942670 );
				this.displayText += EncryptedStrings.GetString( 844929298 );
				this.OnPropertyChanged( EncryptedStrings.GetString( 844955155 ) );
			}
		}

		public string AdminIV
		{
			get { return this.adminIV; }
			set
			{
				this.adminIV = value;
				this.OnPropertyChanged( EncryptedStrings.GetString( 844952948 ) );
			}
		}

		public string DataIV
		{
			get { return this.dataIV; }
			set
			{
				this.dataIV = value;
				this.OnPropertyChanged( EncryptedStrings.GetString( 844952954 ) );
			}
		}

		public string AdminKey
		{
			get { return this.adminKey; }
			set
			{
				this.adminKey = value;
				this.OnPropertyChanged( EncryptedStrings.GetString( 844952937 ) );
			}
		}

		public string DataKey
		{
			get { return this.dataKey; }
			set
			{
				this.dataKey = value;
				this.OnPropertyChanged( EncryptedStrings.GetString( 844952926 ) );
			}
		}

		/// <summary>
		/// Capacity is two characters per byte; each byte is formatted with a stored format string
		/// and followed by a space, and the trailing space is trimmed.
		/// </summary>
		public string ByteArrayToString( byte[] ba )
		{
			StringBuilder hex = new StringBuilder( ba.Length * 2 );
			foreach( byte b in ba )
			{
				hex.AppendFormat( EncryptedStrings.GetString( 844942537 ), b );
				hex.Append( ' ' );
			}
			return hex.ToString().Trim();
		}
	}
}
