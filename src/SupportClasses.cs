/*
 * Gathers small support types: plain holders for a connection mode, a user profile and a text
 * record; WPF glue in the form of a delegate-backed command, a FlowDocument converter and a
 * message box wrapper; a concurrent store of per-client session registries; a SQL Server Compact
 * data-access helper; a process-wide service locator; a SHA-1 based signature check; and a Base32
 * codec. Most types stand alone. Every DatabaseHelper query method builds its command through
 * sqlCmd, which opens its connection through sqlConnection. That method creates the database file
 * and runs the embedded schema script when the file is missing. CacheEntryStore.RefreshEntries
 * first drops stale registries and then asks each survivor to expire its own sessions.
 * HashVerifier needs SetConfiguration before Validate, because Validate reads the stored key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 연결 모드 보관 클래스
/// </summary>
public sealed class ConnectionModeHolder
{
	/// <summary>
	/// Holds the last value passed to SetMode; until then it is the enum's default value, and reads
	/// and writes are not synchronized.
	/// </summary>
	private ConnectionMode _mode;

    public ConnectionModeHolder()
	{

	}

    /// <summary>
	/// 연결 모드
	/// </summary>
	/// <returns></returns>
	public ConnectionMode GetMode()
	{
		return _mode;
	}

	/// <summary>
	/// 연결 모드
	/// </summary>
	/// <param name="mode"></param>
	public void SetMode(ConnectionMode mode)
	{
		_mode = mode;
	}
}

/// <summary>
/// 사용자 프로필 정보
/// </summary>
public sealed class UserProfile
{
    /// <summary>
    /// Every field starts null, or false for _isEnabled, and each Set method overwrites it without
    /// validation; ports are stored as text, so parsing and range checks are left to callers.
    /// </summary>
    private string _nickName;

	private bool _isEnabled;

	private string _registrationToken;

	private string _channelId;

	private string _localAddress;

	private string _localPort;

	private string _publicHost;

	private string _publicPort;

	private string _iv;

	public UserProfile()
	{

	}

    /// <summary>
    /// 사용자 닉네임
    /// </summary>
    public string NickName
    {
        get { return _nickName; }
        set { _nickName = value; }
    }

	public bool GetIsEnabled()
	{
		return _isEnabled;
	}

	public void SetIsEnabled(bool value)
	{
		_isEnabled = value;
	}

	public string GetRegistrationToken()
	{
		return _registrationToken;
	}

	public void SetRegistrationToken(string value)
	{
		_registrationToken = value;
	}

	public string GetChannelId()
	{
		return _channelId;
	}

	public void SetChannelId(string value)
	{
		_channelId = value;
	}

	public string GetLocalAddress()
	{
		return _localAddress;
	}

	public void SetLocalAddress(string value)
	{
		_localAddress = value;
	}

	public string GetLocalPort()
	{
		return _localPort;
	}

	public void SetLocalPort(string value)
	{
		_localPort = value;
	}

	public string GetPublicHost()
	{
		return _publicHost;
	}

	public void SetPublicHost(string value)
	{
		_publicHost = value;
	}

	public string GetPublicPort()
	{
		return _publicPort;
	}

	public void SetPublicPort(string value)
	{
		_publicPort = value;
	}

	public string GetIV()
	{
		return _iv;
	}

	public void SetIV(string value)
	{
		_iv = value;
	}
}

/// <summary>
/// 쪽지 함수 컬럼
/// </summary>
internal sealed class ReportLayoutFactory : IRecordProvider
{
	public ReportLayoutFactory()
	{
	}

	/// <summary>
	/// Explicit interface implementation, so it is reachable only through IRecordProvider; each
	/// call returns a fresh request with the same fixed settings, so callers may change the result
	/// freely.
	/// </summary>
	LicenseRequest IRecordProvider.CreateLicenseRequest()
	{
		var lData = new LicenseRequest();
		lData.SetVersion(6);
		lData.SetRevision(5);
		lData.SetEncoding(EncodingKind.Base32);
		lData.SetName(EncryptedStrings.GetString(844944652));
		lData.SetTimeout(30);
		lData.SetInterval(120);
		lData.SetMaxLength(800);
		lData.AddField(EncryptedStrings.GetString(844944432), ValueKind.Integer, 8, 0);
		lData.AddField(EncryptedStrings.GetString(844943278), ValueKind.Integer, 8, 8);
		lData.AddField(EncryptedStrings.GetString(844943024), ValueKind.Integer, 14, 16);
		// The text field's 800 repeats the value passed to SetMaxLength, so changing one of them
		// alone makes the two disagree.
		lData.AddTextField(EncryptedStrings.GetString(844943236), ValueKind.String, 800, 0);
		return lData;
	}
}

/// <summary>
/// Adapts a delegate pair to ICommand so view models can expose actions to WPF bindings without
/// writing a command class for each action.
/// </summary>
public sealed class RelayCommand : ICommand
{
	//
	// 요약:
	//     Action Performed by Delegate
	private readonly Action<object> _execute;
	private readonly Predicate<object> _canExecute;

	//
	// 요약:
	//     Initializes a new instance of the RelayCommand class.
	public RelayCommand(Action<object> execute)
		: this(execute, null)
	{
	}


	//
	// 요약:
	//     Initializes a new instance of the RelayCommand class.
	public RelayCommand(Action<object> execute, Predicate<object> canExecute)
	{
		// Rejecting a null action here is why Execute can invoke _execute without checking it.
		if (execute == null)
		{
			throw new ArgumentNullException(EncryptedStrings.GetString(844945030));
		}

		_execute = execute;
		_canExecute = canExecute;
	}

	//
	// 요약:
	//     Method to determine if the command can be executed
	[DebuggerStepThrough]
	public bool CanExecute(object parameter)
	{
		// Without a predicate the command always reports itself as enabled.
		if (_canExecute == null)
		{
			return true;
		}

		return _canExecute(parameter);
	}

	//
	// 요약:
	//     CanExecutedChangedEvent.
	public event EventHandler CanExecuteChanged
	{
		// Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-evaluates
		// CanExecute on its own input and focus changes; CommandManager holds these handlers
		// weakly, so a subscriber must be kept alive elsewhere.
		add { CommandManager.RequerySuggested += value; }
		remove { CommandManager.RequerySuggested -= value; }
	}

	//
	// 요약:
	//     Execution Place
	public void Execute(object parameter)
	{
		// Execute does not consult CanExecute; callers that invoke it directly get the action even
		// when the predicate would return false.
		_execute(parameter);
	}
}

/// <summary>
/// 8개 항목 튜플
/// </summary>
/// <typeparam name="T0"></typeparam>
/// <typeparam name="T1"></typeparam>
/// <typeparam name="T2"></typeparam>
/// <typeparam name="T3"></typeparam>
/// <typeparam name="T4"></typeparam>
/// <typeparam name="T5"></typeparam>
/// <typeparam name="T6"></typeparam>
/// <typeparam name="T7"></typeparam>
internal sealed class OctetTuple<T0, T1, T2, T3, T4, T5, T6, T7>
{
	/// <summary>
	/// Debugger variable windows hide all eight fields; being readonly, they cannot be reassigned
	/// after construction, which keeps Equals and GetHashCode stable for an instance.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _item0;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _item1;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 _item2;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T3 _item3;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T4 _item4;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T5 _item5;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T6 _item6;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T7 _item7;

    [DebuggerHidden]
	public OctetTuple(T0 item0, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7)
	{
		this._item0 = item0;
		this._item1 = item1;
		this._item2 = item2;
		this._item3 = item3;
		this._item4 = item4;
		this._item5 = item5;
		this._item6 = item6;
		this._item7 = item7;
	}

	/// <summary>
	/// The getters are numbered from 1 while the fields are numbered from 0, so GetItem1 returns
	/// _item0, GetItem8 returns _item7, and so on.
	/// </summary>
	public T0 GetItem1()
	{
		return _item0;
	}

	public T1 GetItem2()
	{
		return _item1;
	}

	public T2 GetItem3()
	{
		return _item2;
	}

	public T3 GetItem4()
	{
		return _item3;
	}

	public T4 GetItem5()
	{
		return _item4;
	}

	public T5 GetItem6()
	{
		return _item5;
	}

	public T6 GetItem7()
	{
		return _item6;
	}

	public T7 GetItem8()
	{
		return _item7;
	}

    [DebuggerHidden]
	public override string ToString()
	{
		// Nine separator strings surround the items: one opens the builder, seven go between
		// consecutive items, and one follows _item7.
		System.Text.StringBuilder builder = new System.Text.StringBuilder(EncryptedStrings.GetString(844929585));
		builder.Append(_item0);
		builder.Append(EncryptedStrings.GetString(844929576));
		builder.Append(_item1);
		builder.Append(EncryptedStrings.GetString(844929550));
		builder.Append(_item2);
		builder.Append(EncryptedStrings.GetString(844929645));
		builder.Append(_item3);
		builder.Append(EncryptedStrings.GetString(844929603));
		builder.Append(_item4);
		builder.Append(EncryptedStrings.GetString(844929702));
		builder.Append(_item5);
		builder.Append(EncryptedStrings.GetString(844929682));
		builder.Append(_item6);
		builder.Append(EncryptedStrings.GetString(844929679));
		builder.Append(_item7);
		builder.Append(EncryptedStrings.GetString(844929761));
		return builder.ToString();
	}

    [DebuggerHidden]
	public override bool Equals(object obj)
	{
        // The `as` cast yields null for null input and for a tuple with different type arguments,
        // so both compare unequal; otherwise every item is compared with its type's default
        // comparer.
        var tuple = obj as OctetTuple<T0, T1, T2, T3, T4, T5, T6, T7>;
		return tuple != null
			&& EqualityComparer<T0>.Default.Equals(_item0, tuple._item0)
			&& EqualityComparer<T1>.Default.Equals(_item1, tuple._item1)
			&& EqualityComparer<T2>.Default.Equals(_item2, tuple._item2)
			&& EqualityComparer<T3>.Default.Equals(_item3, tuple._item3)
			&& EqualityComparer<T4>.Default.Equals(_item4, tuple._item4)
			&& EqualityComparer<T5>.Default.Equals(_item5, tuple._item5)
			&& EqualityComparer<T6>.Default.Equals(_item6, tuple._item6)
			&& EqualityComparer<T7>.Default.Equals(_item7, tuple._item7);
	}

    [DebuggerHidden]
	public override int GetHashCode()
	{
        // The hash starts from a fixed seed and folds in each item by multiply-and-add, so item
        // order affects the result; it uses the same default comparers as Equals, so equal tuples
        // hash alike.
        int hash = -1833519750;
		hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(_item0);
		hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(_item1);
		hash = -1521134295 * hash + EqualityComparer<T2>.Default.GetHashCode(_item2);
		hash = -1521134295 * hash + EqualityComparer<T3>.Default.GetHashCode(_item3);
		hash = -1521134295 * hash + EqualityComparer<T4>.Default.GetHashCode(_item4);
		hash = -1521134295 * hash + EqualityComparer<T5>.Default.GetHashCode(_item5);
		hash = -1521134295 * hash + EqualityComparer<T6>.Default.GetHashCode(_item6);
		hash = -1521134295 * hash + EqualityComparer<T7>.Default.GetHashCode(_item7);
		return hash;
	}
}

/// <summary>
/// 메시지 팝업 서비스
/// </summary>
internal sealed class MessageBoxService : IMessageDialog
{
	public MessageBoxService()
	{
	}

	/// <summary>
	/// MessageBox.Show blocks until the user closes the box and returns the button pressed, so
	/// callers branch on the result.
	/// </summary>
	MessageBoxResult IMessageDialog.ShowMessage(string aMessage, string aCaption, MessageBoxButton aButton, MessageBoxImage aImage) {
		return MessageBox.Show(aMessage, aCaption, aButton, aImage);
	}
}

/// <summary>
/// 대화창 문단 변환기
/// </summary>
[ValueConversion(typeof(string), typeof(FlowDocument))]
public sealed class XamlPackageConverter : IValueConverter
{
	#region IValueConverte Member///////////////////////

	/// <summary>
	/// XAML 데이터를 FlowDocument 개체로 변환함
	/// </summary>
	/// <param name="value"></param>
	/// <param name="targetType"></param>
	/// <param name="parameter"></param>
	/// <param name="culture"></param>
	/// <returns></returns>
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// A new document is built on every call, and a null source yields an empty document rather
		// than null.
		FlowDocument document = new FlowDocument();

		if (value != null)
		{
			// The bound value must be a byte array holding a XamlPackage; any other type throws
			// InvalidCastException. The range spans the whole empty document, so Load fills it
			// completely.
			MemoryStream stream = new MemoryStream((byte[])value);
			TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
			range.Load(stream, DataFormats.XamlPackage);
		}

		return document;
	}

	/// <summary>
	/// FlowDocument 개체의 XAML로 변환함
	/// </summary>
	/// <param name="value"></param>
	/// <param name="targetType"></param>
	/// <param name="parameter"></param>
	/// <param name="culture"></param>
	/// <returns></returns>
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Null maps back to null rather than to an empty byte array.
		if (value == null)
			return null;

		FlowDocument document = (FlowDocument)value;
		MemoryStream stream = new MemoryStream();
		TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
		// The whole document content is serialized, and ToArray returns only the written bytes,
		// not the stream's spare capacity.
		range.Save(stream, DataFormats.XamlPackage);

		return stream.ToArray();
	}

	#endregion //IValueConverte Member
}

/// <summary>
/// 클라이언트별 타이머 관리를 위한 딕셔너리
/// </summary>
public sealed class CacheEntryStore : IEnumerable<SessionRegistry>
{
	//클라이언트 아이디로 검색이 가능한 딕셔너리
	private readonly ConcurrentDictionary<string, SessionRegistry> _clients;

	/// <summary>
	/// CacheEntryStore 생성자
	/// </summary>
	public CacheEntryStore()
	{
		//딕셔너리 객체 생성
		_clients = new ConcurrentDictionary<string, SessionRegistry>();
	}

	/// <summary>
	/// 현재 시각 기준으로 만료된 내역은 제거하고 나머지는 만료 처리를 수행함
	/// </summary>
	/// <param name="aTimeOut">현재 시각 값</param>
	/// <param name="aClientId">만료 기준 값</param>
	internal void RefreshEntries(string now, string maxAge)
	{
		//현재 초수(밀리세컨트)에서 타임아웃이 지정된 InstanceTimer를 수집
        var lstExpire =
            from timer in _clients.Values
            where Convert.ToInt64(now) - Convert.ToInt64(timer.GetTimestamp()) > Convert.ToInt64(maxAge)
            select timer.GetOwnerId();

        //만료된 InstanceTimer의 배열 수집
        var sessions = lstExpire.ToArray();

		//만료된 개체 순환 및 제거
		foreach (var id in sessions.ToArray())
		{
			// Ids reach this loop only when now minus the entry's timestamp strictly exceeds
			// maxAge. With now 10000, timestamp 4000 and maxAge 5000, the gap of 6000 removes the
			// entry; a gap of exactly 5000 keeps it, and the second loop then passes it to
			// RemoveExpiredSessions. Non-numeric strings make Convert.ToInt64 throw
			// FormatException.
			SessionRegistry timer;
			// TryRemove returns false, with no exception, if another thread already removed the
			// id; the removed registry itself is discarded.
			_clients.TryRemove(id, out timer);
		}

		//살아있는 InstanceTimer 순환
		foreach (var timer in _clients.Values)
		{
			//인언스가 만료되었는지 확인 후 만료처리
			timer.RemoveExpiredSessions(now, maxAge);
		}
	}

	/// <summary>
	/// 인스턴스 목록(현재 접속 자)
	/// </summary>
	/// <returns></returns>
	internal ConcurrentDictionary<string, SessionRegistry> GetEntries()
	{
		//내부 목록 객체 반환
		return _clients;
	}

	/// <summary>
	/// 인스턴스 조회
	/// 없으면 null임...
	/// </summary>
	/// <param name="aId"></param>
	/// <returns></returns>
	public SessionRegistry FindEntry(string aId)
	{
		// Returns null when the id is unknown; a null id makes ConcurrentDictionary throw
		// ArgumentNullException.
		SessionRegistry lItem = null;
		_clients.TryGetValue(aId, out  lItem);
		return lItem;
	}

	/// <summary>
	/// 인스턴스 조회
	/// 없으면 신규 생성...
	/// </summary>
	/// <param name="aId"></param>
	/// <returns></returns>
	public SessionRegistry GetOrAddEntry(string aId)
	{
		SessionRegistry lItem = null;
		// Looking the id up first avoids constructing a throwaway SessionRegistry when the entry
		// already exists.
		_clients.TryGetValue(aId, out  lItem);

		if (lItem == null)
		{
			// If another thread added the same id between the lookup and this call, GetOrAdd
			// returns that thread's registry and the one built here is dropped, so every caller
			// gets the single stored instance.
			lItem = _clients.GetOrAdd(aId, new SessionRegistry(aId));
		}

		return lItem;
	}

	/// <summary>
	/// 전체 인스턴스 초기화를 수행함
	/// </summary>
	public void ClearEntries()
	{
		// Each registry is told to clear its own sessions before the dictionary is emptied, so the
		// registries are reset and not just unlinked.
		foreach (var timer in _clients)
		{
			timer.Value.ClearSessions();
		}
		_clients.Clear();
	}

	#region IEnumerable<SessionRegistry> Members

	/// <summary>
	/// 이터레이터 조회
	/// </summary>
	/// <returns></returns>
	public IEnumerator<SessionRegistry> GetEnumerator()
	{
		// Enumerates ConcurrentDictionary.Values, a snapshot taken at the call, so entries added
		// or removed during iteration are not reflected.
		return _clients.Values.GetEnumerator();
	}

	#endregion

	#region IEnumerable Members

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	#endregion
}

/// <summary>
/// Database 조작 대상 공통 클래스
/// </summary>
public sealed class DatabaseHelper
{
	/// <summary>
	/// Static, so WriteLog calls from every DatabaseHelper instance in the process are serialized
	/// on one lock.
	/// </summary>
	static object _syncObject = new object();
	/// <summary>
	/// The embedded "Schema.sql" resource is read once, the first time a new database file needs
	/// its schema. If the resource is absent, GetManifestResourceStream returns null and the
	/// StreamReader constructor throws.
	/// </summary>
	static Lazy<string> _schemaScript = new Lazy<string>(() => new StreamReader(typeof(DatabaseHelper).Assembly.GetManifestResourceStream("Schema.sql")).ReadToEnd());

	private string _dbCategory;
	private string _connString;
	private bool _isWriteLog;
	private bool _isCENeToServer;

	//쿼리 실행을 위한 타임아웃 설정
	private int _cmdTimeout;

    /// <summary>
	/// Initializes a new instance of the <see cref="DatabaseHelper"/> class.
	/// </summary>
	public DatabaseHelper()
	{
		// With logging off, VerifyDeployment returns at once without touching the file system.
		_isWriteLog = false;
		_dbCategory = EncryptedStrings.GetString(844929529);
		_connString = EncryptedStrings.GetString(844946919);
	}

    /// <summary>
	/// 문제 해결을 위한 수정을 하는 경우 예외 처리를 강화하기 위해 입력한
	/// 함수로 필요하다면 한번쯤 호출해 주는 것도 Tip입니다.
	/// </summary>
	/// <returns></returns>
	public bool VerifyDeployment()
	{
		if (_isWriteLog == false)
		{
			return true;
		}

		// The expected file path is formatted from the executing assembly's directory and its
		// simple name; if that file is absent, the method throws instead of returning false.
		string logFileName = string.Format(EncryptedStrings.GetString(844946885), Path.GetDirectoryName(GetAssemblyLocation()), GetAssemblyName());
		if (File.Exists(logFileName) == false)
		{
			throw new Exception(string.Format(EncryptedStrings.GetString(844943932), logFileName));
		}
		return true;
	}

	private string GetAssemblyLocation()
	{
		return System.Reflection.Assembly.GetExecutingAssembly().Location;
	}

	private string GetAssemblyName()
	{
		return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
	}

    /// <summary>
	/// WritLog fuction
	/// </summary>
	/// <param name="catalog"></param>
	/// <param name="qury"></param>
	/// <param name="message"></param>
	/// <returns></returns>
	private bool WriteLog(string catalog, string qury, string message)
	{
		// Holding the static lock keeps concurrent appends to the same log file from interleaving.
		lock (_syncObject)
		{
			DateTime dtNow = System.DateTime.Now;
			// The log lives in the process's current working directory at call time, not the
			// assembly folder, so a change of directory elsewhere moves where entries go.
			string logPath = Directory.GetCurrentDirectory();
			System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

			sBuilder.AppendFormat(EncryptedStrings.GetString(844929976), message);
			sBuilder.AppendFormat(EncryptedStrings.GetString(844929939), dtNow);
			sBuilder.AppendFormat(EncryptedStrings.GetString(844930007), qury);

			string filePath = string.Format(EncryptedStrings.GetString(844930011), logPath, catalog);

			try
			{
				if (Directory.Exists(logPath) == false)
				{
					Directory.CreateDirectory(logPath);
				}

				File.AppendAllText(filePath, sBuilder.ToString());
			}
			catch (Exception ex)
			{
				// Any I/O failure is rethrown as a plain Exception with the original as its inner
				// exception.
				throw new Exception(EncryptedStrings.GetString(844943900), ex);
			}
		}

		return true;
	}

	/// <summary>
	/// Returns an open reader whose connection stays open until the caller disposes or closes the
	/// reader.
	/// </summary>
	public SqlCeDataReader ExecuteReader(string spName, Dictionary<int, SqlCeParameter> sqlParams, string qryString, string connectString)
	{
		SqlCeDataReader reader = null;
		SqlCeCommand cmd = null;

		try
		{
			cmd = sqlCmd(spName, sqlParams, qryString, connectString);

			if (cmd != null)
			{
				// CommandBehavior.CloseConnection ties the connection's lifetime to the reader,
				// which is why the finally block must not close it once a reader exists.
				reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return reader;
			}
			string message = string.Format(EncryptedStrings.GetString(844943992));
			return null;
		}
		catch (SqlException e)
		{
			string message = string.Format(EncryptedStrings.GetString(844944057), e.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844944057), e.Message));
		}
		catch (Exception ex)
		{
			string message = string.Format(EncryptedStrings.GetString(844944002), ex.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844944002), ex.Message));
		}
		finally
		{
			// The connection is closed here only when no reader was produced, for example when
			// ExecuteReader itself threw.
			if (reader == null && cmd != null) cmd.Connection.Close();
		}
	}

	/// <summary>
	/// Fills rtTable with the query result and returns true; any failure surfaces as
	/// DataAccessException instead of a false return.
	/// </summary>
	public bool FillDataTable(string spName, Dictionary<int, SqlCeParameter> sqlParams, string qryString,
		ref DataTable rtTable, string connectString)
	{
		DataTable tmpTable = null;
		SqlCeDataAdapter da = null;
		SqlCeCommand cmd = null;

		try
		{
			cmd = sqlCmd(spName, sqlParams, qryString, connectString);

			if (cmd != null)
			{
				tmpTable = new DataTable();
				da = new SqlCeDataAdapter();
				da.SelectCommand = cmd;
				da.Fill(tmpTable);
				// Copying lets the caller keep a table independent of tmpTable, which is disposed
				// right after.
				rtTable = tmpTable.Copy();

				da.Dispose();
				tmpTable.Dispose();

				da = null;
			}
			else
			{
				string message = string.Format(EncryptedStrings.GetString(844944106));
			}
		}
		catch (SqlCeException e)
		{
			string message = string.Format(EncryptedStrings.GetString(844944148), e.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844944148), e.Message));
		}
		catch (Exception ex)
		{
			string message = string.Format(EncryptedStrings.GetString(844944228), ex.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844944228), ex.Message));
		}
		finally
		{
			if (da != null) da.Dispose();
			// The connection is closed whether the fill succeeded or threw.
			if (cmd != null) cmd.Connection.Close();
		}

		return true;
	}

	public int ExecuteNonQuery(string spName, Dictionary<int, SqlCeParameter> sqlParams,
		string qryString, string connectString)
	{
        int intReturn = -1;
		SqlCeCommand cmd = null;

		try
		{
			cmd = sqlCmd(spName, sqlParams, qryString, connectString);

			if (cmd != null)
			{
				// Returns the affected-row count reported by SQL Server Compact; the connection is
				// closed in finally either way.
				intReturn = cmd.ExecuteNonQuery();
			}
			else
			{
				string message = string.Format(EncryptedStrings.GetString(844944201));
				return -1;
			}
		}
		catch (SqlCeException e)
		{
			string message = string.Format(EncryptedStrings.GetString(844944264), e.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844944264), e.Message));
		}
		catch (Exception ex)
		{
			string message = string.Format(EncryptedStrings.GetString(844944351), ex.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844944351), ex.Message));
		}
		finally
		{
			if (cmd != null) cmd.Connection.Close();
		}

        return intReturn;
	}

	public object ExecuteScalar(string spName, Dictionary<int, SqlCeParameter> sqlParams, string qryString, string connectString)
	{
		object retVal = null;
		SqlCeCommand cmd = null;

		try
		{
			cmd = sqlCmd(spName, sqlParams, qryString, connectString);

			if (cmd != null)
			{
				// ExecuteScalar returns the first column of the first row, or null when the result
				// has no rows.
				retVal = cmd.ExecuteScalar();
			}
			else
			{
				string message = string.Format(EncryptedStrings.GetString(844943395));
			}
		}
		catch (SqlCeException e)
		{
			string message = string.Format(EncryptedStrings.GetString(844943458), e.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844943458), e.Message));
		}
		catch (Exception ex)
		{
			string message = string.Format(EncryptedStrings.GetString(844943543), ex.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844943543), ex.Message));
		}
		finally
		{
			if (cmd != null) cmd.Connection.Close();
		}

		return retVal;
	}

	private SqlCeCommand sqlCmd(string spName, Dictionary<int, SqlCeParameter> sqlParams,
		string qryString, string connectString)
	{
		SqlCeCommand cmd = null;

		try
		{
            // A command name is always required; in text mode it is the marker compared below, and
            // the actual SQL comes from qryString.
            if (string.IsNullOrEmpty(spName))
            {
	            throw new DataAccessException(EncryptedStrings.GetString(844943519));
			}

			cmd = new SqlCeCommand();
			SqlCeConnection connection = sqlConnection(connectString);

			if (connection != null)
			{
				cmd.Connection = connection;

				// if query string setting
				if (spName.ToUpper().Trim().Equals(EncryptedStrings.GetString(844929490)))
				{
					if (string.IsNullOrEmpty(qryString))
					{
						throw new DataAccessException(EncryptedStrings.GetString(844943586));
					}

					cmd.CommandType = CommandType.Text;
                    cmd.CommandText = qryString;
				}
				else
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// In stored-procedure mode qryString is ignored and only the trimmed name is
					// used.
					cmd.CommandText = spName.Trim();
				}

				if (sqlParams != null && sqlParams.Count > 0)
				{
					// Parameters are added in the dictionary's enumeration order; the int keys are
					// not sorted.
					foreach (KeyValuePair<int, SqlCeParameter> sqlParam in sqlParams)
					{
						cmd.Parameters.Add(sqlParam.Value);
					}
				}
			}
			else
			{
				string message = string.Format(EncryptedStrings.GetString(844943664));
				throw new DataAccessException(message);
			}
		}
		catch (Exception ex)
		{
			// Every failure, including the DataAccessException instances thrown above, is wrapped
			// once more with the original kept as inner exception.
			string message = string.Format(EncryptedStrings.GetString(844943733), ex.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844943733), ex.Message), ex);
		}

		return cmd;
	}

	private SqlCeConnection sqlConnection(string connectString)
	{
		SqlCeConnection connection = null;

		try
		{
            connection = new SqlCeConnection();
		    string setConnectString = string.Empty;
			setConnectString = connectString;

			if (setConnectString != null && setConnectString != string.Empty)
			{
				connection.ConnectionString = setConnectString;
				// DataSource is taken from the connection string, and its missing file is what
				// triggers creation plus schema setup.
				bool isNewDatabase = !File.Exists(connection.DataSource);
				if (isNewDatabase)
				{
					// SqlCeEngine creates the empty database file before the connection is opened,
					// since opening requires the file to exist.
					new SqlCeEngine(setConnectString).CreateDatabase();
				}
				connection.Open();
				if (isNewDatabase)
				{
					// The schema script runs only on a freshly created file, so existing databases
					// are never re-initialized; it goes over the same connection that is returned.
					SqlCeCommand schemaCmd = new SqlCeCommand();
					schemaCmd.Connection = connection;
					schemaCmd.CommandText = _schemaScript.Value;
					schemaCmd.ExecuteNonQuery();
				}
			}
			else
			{
				string message = string.Format(EncryptedStrings.GetString(844943706));
				throw new DataAccessException(EncryptedStrings.GetString(844943774));
			}
		}
		catch (Exception ex)
		{
			// On any failure the half-opened connection is closed and a new exception is thrown
			// without the original as inner exception.
			if (connection != null) connection.Close();
			string message = string.Format(EncryptedStrings.GetString(844943824), ex.Message);
			throw new DataAccessException(string.Format(EncryptedStrings.GetString(844943824), ex.Message));
		}

		return connection;
	}
}

/// <summary>
/// 대화창 GridControl ItemSource에 바인딩 되는 클래스
/// </summary>
public sealed class DataTableHolder
{
	/// <summary>
	/// Starts as an empty table, so GetTable returns non-null until SetTable is given null.
	/// </summary>
	private DataTable _items;

    public DataTableHolder()
	{
		_items = new DataTable();
	}

    /// <summary>
	/// GridControl 아이템들
	/// </summary>
	/// <returns></returns>
	public DataTable GetTable()
	{
		return _items;
	}

	/// <summary>
	/// GridControl 아이템들
	/// </summary>
	/// <param name="value"></param>
	public void SetTable(DataTable value)
	{
		// Replacing the table with a different instance clears the old table's rows, so anyone
		// else still holding it sees it emptied; passing the same instance again leaves it
		// untouched.
		if (_items != null && _items != value)
		{
			_items.Clear();
		}

		_items = value;
	}
}

/// <summary>
/// A single process-wide map from a contract type to one registered instance, reached through
/// Instance since the constructor is private.
/// </summary>
public sealed class ServiceLocator
{
	private readonly Dictionary<Type, object> _locatorTypeMap;
	private readonly object _syncRoot;

	#region Constructors / Destructors

	private ServiceLocator()
	{
		_locatorTypeMap = new Dictionary<Type, object>();
		_syncRoot = new object();
	}

	#endregion

	#region 공용함수 //////////////////////////////

    /// <summary>
	/// 전체 기본 값.
	/// </summary>
	public static readonly ServiceLocator Instance = new ServiceLocator();

	/// <summary>
	/// 서비스를 등록함.
	/// </summary>
	/// <typeparam name="TServiceContract"></typeparam>
	/// <param name="instance"></param>
	public void Register<TServiceContract>(TServiceContract instance) where TServiceContract : class
	{
		lock (_syncRoot)
		{
			// Registering the same contract type again replaces the earlier instance.
			_locatorTypeMap[typeof(TServiceContract)] = instance;
		}
	}

	/// <summary>
	/// 서비스를 구함.
	/// </summary>
	/// <typeparam name="TServiceContract"></typeparam>
	public TServiceContract Resolve<TServiceContract>() where TServiceContract : class
	{
		object serviceInstance;

		lock (_syncRoot)
		{
			// The lookup key is the exact type argument, so an instance registered as an interface
			// is not found when resolved by its concrete class.
			_locatorTypeMap.TryGetValue(typeof(TServiceContract), out serviceInstance);
		}

		// Yields null when nothing is registered for the type.
		return serviceInstance as TServiceContract;
	}

	#endregion //공용함수 //////////////////////////////
}

/// <summary>
/// 서명 검증 모듈 클래스
/// </summary>
internal sealed class HashVerifier
{
	private uint _paddingLength;
	private CipherState _key;
	/// <summary>
	/// One SHA-1 instance serves both Validate and HashToNumber, so a HashVerifier should not be
	/// used from several threads at once.
	/// </summary>
	private System.Security.Cryptography.SHA1CryptoServiceProvider _hashProvider = new System.Security.Cryptography.SHA1CryptoServiceProvider();

	public HashVerifier()
	{
	}

    /// <summary>
    /// The finalizer releases the hash provider, since the class exposes no Dispose method.
    /// </summary>
    ~HashVerifier()
	{
		_hashProvider.Dispose();
	}

    /// <summary>
	/// 값을 해시하여 모듈러 연산한 결과를 구함
	/// </summary>
	/// <param name="clearText">The clear text.</param>
	/// <param name="modulus">The modulus.</param>
	/// <returns></returns>
	private BigNumber HashToNumber(BigNumber clearText, BigNumber modulus)
	{
		// Converts the number to its bytes via its words and bit length, hashes them with SHA-1,
		// rebuilds a number from the digest words and reduces it modulo modulus; Validate passes
		// this method as a delegate to the verification routines.
		BigNumber result;
		byte[] textBytes;
		uint[] hashData, integerData;
		clearText.GetWords(out integerData);
		byte[] src;
		WordConverter.WordsToBytes(integerData, clearText.GetBitLength(), out src);
		textBytes = _hashProvider.ComputeHash(src);
		WordConverter.BytesToWords(textBytes, out hashData);
		result = new BigNumber();
		result.SetWords(hashData, (uint)hashData.Length);
		return result % modulus;
	}

    /// <summary>
	/// 서명 검증 설정값
	/// </summary>
	/// <param name="key"></param>
	public void SetConfiguration(CipherState key)
	{
		// Stores a CipherState built from key by its copy constructor; Validate needs this call
		// first, since _key is null until then.
		_key = new CipherState(key);
	}

    /// <summary>
	/// 패딩 길이 설정
	/// </summary>
	/// <param name="paddingLength">The padding length.</param>
	public void SetMaxDrift(uint paddingLength)
	{
		// Zero or any value not below the key's block size selects the precomputed path in
		// Validate.
		_paddingLength = paddingLength;
	}

    /// <summary>
	/// 메시지 서명 검증 수행
	/// </summary>
	/// <param name="data"></param>
	/// <param name="signature"></param>
	/// <param name="expectedBits"></param>
	/// <returns></returns>
	public bool Validate(byte[] data, byte[] signature, uint expectedBits)
	{
		// The cipher is sized from the key's variant, and the message is hashed before comparison,
		// so the signature is checked against the digest, not the raw bytes.
		var rsa = new ParameterizedCipher((int)_key.GetVariant());
		BigNumber clearText = new BigNumber();
		EnginePair message = new EnginePair();
		data = _hashProvider.ComputeHash(data);
		uint[] integerData;
		WordConverter.BytesToWords(data, out integerData);
		uint[] integerSignature;
		WordConverter.BytesToWords(signature, out integerSignature);
		clearText.SetWords(integerData, (uint)integerData.Length);
		message.Encoder.SetWords(integerSignature, (uint)integerSignature.Length);
		// Encoder keeps the signature bits above the block size; the mask keeps only expectedBits
		// minus block size of them. expectedBits must be at least the block size, or the uint
		// subtraction wraps.
		message.Encoder = message.Encoder >> (int)_key.GetBlockSize();
		message.Encoder &= BigNumber.PowerOfTwo(expectedBits - _key.GetBlockSize()) - (BigNumber)(uint)1;
		message.Decoder.SetWords(integerSignature, (uint)integerSignature.Length);
		// Decoder keeps only the low block-size bits of the same signature, so the two halves
		// split the signature at that boundary.
		message.Decoder &= BigNumber.PowerOfTwo(_key.GetBlockSize()) - (BigNumber)(uint)1;
		if (_paddingLength == 0 || _paddingLength >= _key.GetBlockSize())
		{
			return rsa.VerifyWithPrecomputed(clearText, message, _key.GetEngine(), HashToNumber);
		}
		else
		{
			return rsa.VerifySignature(clearText, message, _key.GetEngine(), HashToNumber, _paddingLength);
		}
	}
}

/// <summary>
/// Base32 인코드, 디코드 클래스
/// </summary>
internal sealed class Base32Codec
{
	/// <summary>
	/// Only static members are used, so the constructor is private to prevent instances.
	/// </summary>
	private Base32Codec() { }

    ///<summary>Base 32 글자</summary>
	private static string _Base32Chars = EncryptedStrings.GetString(844945148);

    ///<summary>Base 32 글자</summary>
	private static int[] _unBase32Chars = new int[]{
		255,255, 24, 25, 26, 27, 28, 29, 30, 31,
		255,255,255,255,255,255,255, 0,  1,  2,
		3,  4,  5,  6,  7,255,  8,   9, 10, 11,
		12, 255, 13,  14,  15,  16,  17,  18,  19, 20,
		21,  22,  23, 255,255,255,255,255,255,0,
		1,  2,  3,  4,  5,  6,  7,255, 8,   9,
		10,  11,  12, 255, 13,  14,  15,  16,  17,  18,
		19,  20,  21,  22,  23, 255,255,255,255,255
		};

    ///<summary>base 32 문자열로 인코딩되어 출력한다.</summary>
	///<param name="Binary">바이너리</param>	
	///<param name="offset">시작위치</param>	
	///<param name="Length">길이</param>	
	///<returns></returns>
	public static string Encode(byte[] Binary,int offset,int Length)
	{			
		// Reads 5 bits at a time starting at the most significant bit of the first byte, so 5
		// input bytes give 8 characters; nothing is padded.
		int p = offset+Length;

		int used=0;
		int digit=0;
		int current, lastdigit;

		// The capacity is an upper bound; for Length 1 it reserves (1+7)*8/5 = 12 characters.
		System.Text.StringBuilder sb=new System.Text.StringBuilder((Length+7)*8/5);

		while(offset<p)
		{
			current=Binary[offset];
			// When more than 3 bits of the current byte are used, fewer than 5 remain, so the
			// group borrows its low bits from the next byte, or zeros past the end. For a single
			// byte, the second character carries the byte's low 3 bits shifted left by 2.
			if(used>3)
			{
				if(offset+1<p)
				{
					lastdigit=Binary[offset+1];
				}
				else
				{
					lastdigit=0;
				}

				digit = current & (0xff >> used);
				used = (used + 5) % 8;
				digit = digit << used;
				digit = digit | (lastdigit >> (8-used));
				offset++;
			}
			else
			{
				// At most 3 bits used means the whole 5-bit group fits inside the current byte;
				// the offset advances only when the byte is exactly used up.
				digit = (current >> (8  - (used + 5) ) & 
					0x1F);

				used = (used + 5) %8;
				if(used==0)
				{
					offset++;
				}
			}

			// digit is always within 0..31, so it indexes one of the first 32 alphabet characters.
			sb.Append(_Base32Chars[digit]);
		}

		return sb.ToString();
	}

    ///<summary>base 32 문자열을 바이너리로 디코딩한다.</summary>
	///<param name="Text">base 32로 인코딩된 문자열</param>	
	///<param name="offset">시작위치</param>	
	///<param name="Length">길이</param>	
	///<returns></returns>
	public static byte[] Decode(string Text,int offset,int Length)
	{			

		// A null text is rejected with a plain Exception; an offset and length past the end of the
		// string throw on indexing instead.
		if(Text==null)
		{
			throw new Exception();
		}
		int filledbits, digit;
		byte[] b;			
		int ch,i;

		int p = offset+Length;

		// The output holds every 5-bit group rounded up to whole bytes. Eight characters give
		// (40+7)/8 = 5 bytes, and two give (10+7)/8 = 2, so a final partial byte keeps only the
		// leftover bits.
		b = new byte[(Length*5+7)/8];

		filledbits = 0;
		digit = 0;

		for(;offset<p;offset++)
		{
			// The character's code, shifted by a fixed amount, indexes the lookup table; codes
			// outside the table are skipped without error.
			i=Convert.ToInt32((char)Text[offset])-48;

			if(i>=0 && i<_unBase32Chars.Length)
			{
				ch = _unBase32Chars[i];

				// Table entries of 255 mark characters that carry no value; they are skipped
				// without consuming bits.
				if(ch==255)
				{
					continue;
				}

				// With at most 3 bits already filled, the 5 new bits fit in the current byte and
				// complete it exactly when the count reaches 8.
				if(filledbits<=3)
				{
					filledbits = (filledbits + 5) % 8;

					if (filledbits == 0)
					{
						b[digit] |= (byte)ch;

						digit++;

						if (digit >= b.Length)
						{
							break;
						}
					}
					else
					{
						// The byte cast drops bits shifted past bit 7, so only the part of ch that
						// belongs in this byte is kept.
						b[digit] |= (byte)(ch << (8 - filledbits));
					}
				}
				else
				{
					filledbits = (filledbits + 5) % 8;

					// More than 3 bits filled means ch straddles two bytes: its high bits finish
					// the current byte and its low bits start the next one.
					b[digit] |= (byte)((uint)ch >> filledbits);

					digit++;

					if (digit >= b.Length)
					{
						break;
					}

					b[digit] |= (byte)(ch << (8 - filledbits));
				}
			}
		}

		return b;

	}
}

/// <summary>
/// Private Messenger Parameter
/// </summary>
public sealed class TextRecord
{
	/// <summary>
	/// Three independent strings, each stored and returned unchanged by its accessor pair, with no
	/// validation.
	/// </summary>
	private string _userID;
	private string _roomName;
	private string _connectionId;

    public TextRecord()
	{

	}

    ///<summary>
	/// 사용자 아이디 
	///</summary>
	///<returns></returns>
	public string GetFirstText()
	{
		return _userID;
	}

    /// <summary>
	/// 사용자 아이디 
	/// </summary>
	/// <param name="value"></param>
	public void SetFirstText(string value)
	{
		_userID = value;
	}

    /// <summary>
	/// 쪽지방 명 
	/// </summary>
	/// <returns></returns>
	public string GetSecondText()
	{
		return _roomName;
	}

    /// <summary>
	/// 쪽지방 명 
	/// </summary>
	/// <param name="value"></param>
	public void SetSecondText(string value)
	{
		_roomName = value;
	}

    /// <summary>
	/// 연결 ID 
	/// </summary>
	/// <returns></returns>
	public string GetThirdText()
	{
		return _connectionId;
	}

    /// <summary>
	/// 연결 ID 
	/// </summary>
	/// <param name="value"></param>
	public void SetThirdText(string value)
	{
		_connectionId = value;
	}
}
