/*
 * Combines plain data holders with three working parts: number-backed cipher objects, an XML
 * message builder and a SQL Server Compact repository. WordConverter packs byte arrays into
 * little-endian 32-bit words and unpacks them again. CipherState and CipherContext use it to load
 * and dump the BigNumber they hold. CreateContexts fills a context with a generated value and a
 * state with the value the cipher derives from it. XmlMessageBuilder wraps call details and an
 * embedded XML fragment into one message, and accepts a response body only when its hash matches a
 * header field. CacheRepository sends each query through a fresh DatabaseHelper against one
 * settings file and turns any caught exception into a fixed fallback result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

/// <summary>
/// Holds two independent strings with no link between them; both start as null.
/// </summary>
public sealed class StringPair
{
    private string m_LeftValue;

    private string m_RightValue;

    public StringPair()
    {
    }

    public string GetLeftValue()
    {
        return m_LeftValue;
    }

    public void SetLeftValue( string value )
    {
        m_LeftValue = value;
    }

    public string GetRightValue()
    {
        return m_RightValue;
    }

    public void SetRightValue( string value )
    {
        m_RightValue = value;
    }
}

/// <summary>
/// Holds the fields of one party; every field stays null until its setter runs, and NickName is the
/// only one exposed as a property.
/// </summary>
public sealed class PartyRecord
{
    private string m_PartyId;

    private string m_PartyName;

    private string m_PartyCode;

    private string m_PartyType;

    private string m_NickName;

    private string m_PartyContact;

    /// <summary>
    /// Stored and returned as the same array reference, so changes made to the array from
    /// GetPartyItems show up in this record.
    /// </summary>
    private MemberProfile[] m_PartyItems;

    private string m_PartyNote;

    public PartyRecord()
    {
    }

    public string GetPartyId()
    {
        return m_PartyId;
    }

    public void SetPartyId( string value )
    {
        m_PartyId = value;
    }

    public string GetPartyName()
    {
        return m_PartyName;
    }

    public void SetPartyName( string value )
    {
        m_PartyName = value;
    }

    public string GetPartyCode()
    {
        return m_PartyCode;
    }

    public void SetPartyCode( string value )
    {
        m_PartyCode = value;
    }

    public string GetPartyType()
    {
        return m_PartyType;
    }

    public void SetPartyType( string value )
    {
        m_PartyType = value;
    }

    public string NickName
    {
        get
        {
            return m_NickName;
        }

        set
        {
            m_NickName = value;
        }
    }

    public string GetPartyContact()
    {
        return m_PartyContact;
    }

    public void SetPartyContact( string value )
    {
        m_PartyContact = value;
    }

    public MemberProfile[] GetPartyItems()
    {
        return m_PartyItems;
    }

    public void SetPartyItems( MemberProfile[] value )
    {
        m_PartyItems = value;
    }

    public string GetPartyNote()
    {
        return m_PartyNote;
    }

    public void SetPartyNote( string value )
    {
        m_PartyNote = value;
    }
}

/// <summary>
/// Unlike PartyRecord, the constructor sets all three strings to empty, so readers see null only if
/// a setter is later given null.
/// </summary>
internal sealed class SigningKeyInfo
{
    private string m_ContainerName;

    private string m_PublicKey;

    private string m_ProviderName;

    public SigningKeyInfo()
    {
        SetContainerName( string.Empty );
        PublicKey = string.Empty;
        SetProviderName( string.Empty );
    }

    public string GetContainerName()
    {
        return m_ContainerName;
    }

    public void SetContainerName( string value )
    {
        m_ContainerName = value;
    }

    public string PublicKey
    {
        get
        {
            return m_PublicKey;
        }

        set
        {
            m_PublicKey = value;
        }
    }

    public string GetProviderName()
    {
        return m_ProviderName;
    }

    public void SetProviderName( string value )
    {
        m_ProviderName = value;
    }
}

/// <summary>
/// Describes a span of a given length starting at an offset inside its owner; owner, offset and
/// length can be set only by the constructor, and only the tag can change afterwards.
/// </summary>
internal sealed class Segment
{
    private ValueKind m_Owner;

    private int m_Offset;

    private int m_Length;

    private object m_Tag;

    /// <summary>
    /// Leaves the owner at its default and the offset and length at zero.
    /// </summary>
    public Segment()
    {
    }

    public Segment( ValueKind owner, int offset, int length )
    {
        m_Owner = owner;
        m_Offset = offset;
        m_Length = length;
    }

    public ValueKind GetOwner()
    {
        return m_Owner;
    }

    public int GetOffset()
    {
        return m_Offset;
    }

    public int GetLength()
    {
        return m_Length;
    }

    public object GetTag()
    {
        return m_Tag;
    }

    public void SetTag( object value )
    {
        m_Tag = value;
    }
}

/// <summary>
/// Pairs a BigNumber with the variant it belongs to and a block size looked up from that variant.
/// </summary>
internal sealed class CipherState
{
    private WordConverter.CipherVariant m_Variant;

    /// <summary>
    /// Set only by ApplyVariant; it stays zero until a listed variant is applied.
    /// </summary>
    private uint m_BlockSize;

    /// <summary>
    /// Holds the number itself; it is null until Initialize or SetEngine runs.
    /// </summary>
    private BigNumber m_Engine;

    public CipherState()
    {
    }

    /// <summary>
    /// Copies all three fields of another state; the engine is taken over by plain assignment, not
    /// through Clone.
    /// </summary>
    public CipherState( CipherState other )
    {
        m_Variant = other.m_Variant;
        m_BlockSize = other.m_BlockSize;
        m_Engine = other.m_Engine;
    }

    /// <summary>
    /// Same as creating an empty state and then calling Initialize.
    /// </summary>
    public CipherState( WordConverter.CipherVariant variant, byte[] data )
    {
        Initialize( variant, data );
    }

    /// <summary>
    /// Loads the number from bytes: BytesToWords packs them little-endian into words, the words
    /// become a new engine, and then the variant sets the block size.
    /// </summary>
    public void Initialize( WordConverter.CipherVariant variant, byte[] data )
    {
        uint[] words;
        WordConverter.BytesToWords( data, out words );
        m_Engine = new BigNumber();
        m_Engine.SetWords( words, (uint) words.Length );
        ApplyVariant( variant );
    }

    /// <summary>
    /// Reverse of Initialize: the engine's words go back to bytes, with the byte count taken from
    /// the engine's bit length rather than from any stored length, so 40 bits give 5 bytes.
    /// </summary>
    public void Extract( WordConverter.CipherVariant variant, out byte[] data )
    {
        uint[] words;
        m_Engine.GetWords( out words );
        WordConverter.WordsToBytes( words, m_Engine.GetBitLength(), out data );
    }

    /// <summary>
    /// Stores the variant and sets the block size from a fixed table; a variant missing from the
    /// table returns at once and leaves the block size as it was, which is zero on a fresh object.
    /// </summary>
    private void ApplyVariant( WordConverter.CipherVariant variant )
    {
        m_Variant = variant;
        switch (m_Variant)
        {
            default:
                return;
            case WordConverter.CipherVariant.ECC_192:
                m_BlockSize = 54u;
                return;
            case WordConverter.CipherVariant.ECC_224:
                m_BlockSize = 73u;
                return;
            case WordConverter.CipherVariant.ECC_256:
                m_BlockSize = 79u;
                return;
            case WordConverter.CipherVariant.ECC_384:
                m_BlockSize = 91u;
                return;
            case WordConverter.CipherVariant.ECC_512:
                m_BlockSize = 97u;
                return;
            case WordConverter.CipherVariant.ECC_521:
                m_BlockSize = 100u;
                return;
            case WordConverter.CipherVariant.ECC_1024:
                m_BlockSize = 120u;
                return;
            case WordConverter.CipherVariant.ECC_2048:
                m_BlockSize = 131u;
                return;
            case WordConverter.CipherVariant.ECC_4096:
                m_BlockSize = 141u;
                return;
            case WordConverter.CipherVariant.ECC_8192:
                m_BlockSize = 161u;
                return;
        }
    }

    public uint GetBlockSize()
    {
        return m_BlockSize;
    }

    public BigNumber GetEngine()
    {
        return m_Engine;
    }

    public void SetEngine( BigNumber value )
    {
        m_Engine = value;
    }

    public WordConverter.CipherVariant GetVariant()
    {
        return m_Variant;
    }

    /// <summary>
    /// Goes through ApplyVariant, so setting the variant also replaces the block size.
    /// </summary>
    public void SetVariant( WordConverter.CipherVariant value )
    {
        ApplyVariant( value );
    }
}

/// <summary>
/// Same layout and methods as CipherState but without its copy and loading constructors;
/// WordConverter.CreateContexts builds one of each for the same variant.
/// </summary>
internal sealed class CipherContext
{
    private WordConverter.CipherVariant m_Variant;

    private uint m_BlockSize;

    private BigNumber m_Engine;

    public CipherContext()
    {
    }

    public void Initialize( WordConverter.CipherVariant variant, byte[] data )
    {
        uint[] words;
        WordConverter.BytesToWords( data, out words );
        m_Engine = new BigNumber();
        m_Engine.SetWords( words, (uint) words.Length );
        ApplyVariant( variant );
    }

    public void Extract( WordConverter.CipherVariant variant, out byte[] data )
    {
        uint[] words;
        m_Engine.GetWords( out words );
        WordConverter.WordsToBytes( words, m_Engine.GetBitLength(), out data );
    }

    private void ApplyVariant( WordConverter.CipherVariant variant )
    {
        m_Variant = variant;
        switch (m_Variant)
        {
            default:
                return;
            case WordConverter.CipherVariant.ECC_192:
                m_BlockSize = 54u;
                return;
            case WordConverter.CipherVariant.ECC_224:
                m_BlockSize = 73u;
                return;
            case WordConverter.CipherVariant.ECC_256:
                m_BlockSize = 79u;
                return;
            case WordConverter.CipherVariant.ECC_384:
                m_BlockSize = 91u;
                return;
            case WordConverter.CipherVariant.ECC_512:
                m_BlockSize = 97u;
                return;
            case WordConverter.CipherVariant.ECC_521:
                m_BlockSize = 100u;
                return;
            case WordConverter.CipherVariant.ECC_1024:
                m_BlockSize = 120u;
                return;
            case WordConverter.CipherVariant.ECC_2048:
                m_BlockSize = 131u;
                return;
            case WordConverter.CipherVariant.ECC_4096:
                m_BlockSize = 141u;
                return;
            case WordConverter.CipherVariant.ECC_8192:
                m_BlockSize = 161u;
                return;
        }
    }

    public uint GetBlockSize()
    {
        return m_BlockSize;
    }

    public BigNumber GetEngine()
    {
        return m_Engine;
    }

    public void SetEngine( BigNumber value )
    {
        m_Engine = value;
    }

    public WordConverter.CipherVariant GetVariant()
    {
        return m_Variant;
    }

    public void SetVariant( WordConverter.CipherVariant value )
    {
        ApplyVariant( value );
    }
}

/// <summary>
/// Both numbers are created at construction, so neither field starts null.
/// </summary>
internal sealed class EnginePair
{
    public BigNumber Encoder = new BigNumber();

    public BigNumber Decoder = new BigNumber();

    public EnginePair()
    {
    }
}

/// <summary>
/// Starts with zero retries, both flags false, empty strings and the default status value, so no
/// field is null after construction.
/// </summary>
public sealed class LicenseInfo
{
    private string m_ProductKey;

    private string m_ProductName;

    private string m_OwnerName;

    private int m_RetryCount;

    private bool m_IsActivated;

    private bool m_IsExpired;

    private ActivationStatus m_Status;

    public LicenseInfo()
    {
        RetryCount = 0;
        SetIsActivated( false );
        SetIsExpired( false );
        ProductKey = string.Empty;
        SetProductName( string.Empty );
        SetOwnerName( string.Empty );
        SetStatus( default( ActivationStatus ) );
    }

    public string ProductKey
    {
        get
        {
            return m_ProductKey;
        }

        set
        {
            m_ProductKey = value;
        }
    }

    public string GetProductName()
    {
        return m_ProductName;
    }

    public void SetProductName( string value )
    {
        m_ProductName = value;
    }

    public string GetOwnerName()
    {
        return m_OwnerName;
    }

    public void SetOwnerName( string value )
    {
        m_OwnerName = value;
    }

    public int RetryCount
    {
        get
        {
            return m_RetryCount;
        }

        set
        {
            m_RetryCount = value;
        }
    }

    public bool GetIsActivated()
    {
        return m_IsActivated;
    }

    public void SetIsActivated( bool value )
    {
        m_IsActivated = value;
    }

    public bool GetIsExpired()
    {
        return m_IsExpired;
    }

    public void SetIsExpired( bool value )
    {
        m_IsExpired = value;
    }

    public ActivationStatus GetStatus()
    {
        return m_Status;
    }

    public void SetStatus( ActivationStatus value )
    {
        m_Status = value;
    }
}

/// <summary>
/// Extends a ParameterSet with three working numbers that a clone receives as copies.
/// </summary>
internal sealed class CloneableEngine : ParameterSet, System.ICloneable
{
    public BigNumber Working;

    public BigNumber Backup;

    public BigNumber Scratch;

    /// <summary>
    /// Copies the seven parameter fields one by one from the given set and starts all three numbers
    /// at zero through the uint conversion.
    /// </summary>
    public CloneableEngine( ParameterSet parameters )
    {
        smallFieldDegree = parameters.smallFieldDegree;
        extensionDegree = parameters.extensionDegree;
        trinomialExponent = parameters.trinomialExponent;
        smallFieldPolynomial = parameters.smallFieldPolynomial;
        curveConstant = parameters.curveConstant;
        pointCountOffset = parameters.pointCountOffset;
        extraCofactor = parameters.extraCofactor;
        Backup = (BigNumber) 0u;
        Scratch = (BigNumber) 0u;
        Working = (BigNumber) 0u;
    }

    /// <summary>
    /// Used by Clone: the base constructor copies the parameters, and each number is replaced by
    /// the result of its own Clone call rather than assigned.
    /// </summary>
    protected CloneableEngine( CloneableEngine other ) : base( (ParameterSet) other )
    {
        Working = (BigNumber) other.Working.Clone();
        Backup = (BigNumber) other.Backup.Clone();
        Scratch = (BigNumber) other.Scratch.Clone();
    }

    public object Clone()
    {
        return new CloneableEngine( this );
    }
}

/// <summary>
/// Builds outgoing XML messages from CallDetails and checks incoming ones; the session id set
/// through SetSessionId goes into the header of every built message.
/// </summary>
public sealed class XmlMessageBuilder
{
    private CallDetails m_Request;

    /// <summary>
    /// Null until SetSessionId runs; BuildRequestXml reads it through GetSessionId.
    /// </summary>
    private string m_SessionId;

    /// <summary>
    /// The request starts as an empty CallDetails, not null.
    /// </summary>
    public XmlMessageBuilder()
    {
        m_Request = new CallDetails();
    }

    /// <summary>
    /// Has no body, so the session id and the request keep their values.
    /// </summary>
    public void Reset()
    {
    }

    /// <summary>
    /// Builds the message as an XElement tree: a root with a fresh GUID element, a block copied
    /// from details (status code, a fixed value, note, the character count of the target text,
    /// session id and channel id), and a header block with this builder's session id, a second
    /// fresh GUID, a wrapper holding a placeholder element, and the A party nickname.
    /// </summary>
    public string BuildRequestXml( CallDetails details )
    {
        XElement message = new XElement(
            EncryptedStrings.GetString( 844942343 ),
            new XElement( EncryptedStrings.GetString( 844942452 ), Guid.NewGuid().ToString( EncryptedStrings.GetString( 844942439 ) ) ),
            new XElement(
                EncryptedStrings.GetString( 844942447 ),
                new XElement( EncryptedStrings.GetString( 844943193 ), details.GetStatusCode() ),
                new XElement( EncryptedStrings.GetString( 844942418 ), EncryptedStrings.GetString( 844942390 ) ),
                new XElement( EncryptedStrings.GetString( 844943189 ), details.GetNote() ),
                new XElement( EncryptedStrings.GetString( 844942406 ), details.GetTarget().Length.ToString() ),
                new XElement( EncryptedStrings.GetString( 844943167 ), details.GetSessionId() ),
                new XElement( EncryptedStrings.GetString( 844943148 ), details.GetChannelId() ) ),
            new XElement(
                EncryptedStrings.GetString( 844942513 ),
                new XElement( EncryptedStrings.GetString( 844942503 ), GetSessionId() ),
                new XElement( EncryptedStrings.GetString( 844942504 ), Guid.NewGuid().ToString( EncryptedStrings.GetString( 844942439 ) ) ),
                new XElement( EncryptedStrings.GetString( 844942488 ), new XElement( EncryptedStrings.GetString( 844943294 ), EncryptedStrings.GetString( 844943270 ) ) ),
                new XElement( EncryptedStrings.GetString( 844941509 ), details.APartyNickName ) ) );
        // The target text must be well-formed XML with a single root; otherwise XElement.Parse
        // throws and no message is returned.
        XElement target = XElement.Parse( details.GetTarget() );
        // The placeholder built above is the element this lookup is meant to find; replacing it
        // with the parsed target embeds the caller's XML inside the wrapper element.
        XElement placeholder = message.Descendants( EncryptedStrings.GetString( 844943294 ) ).First();
        placeholder.ReplaceWith( target );
        // Removes attributes from the root element only; attributes on child elements, including
        // any in the embedded target, are kept.
        message.RemoveAttributes();
        // DisableFormatting writes the whole message without indentation or line breaks.
        return message.ToString( SaveOptions.DisableFormatting );
    }

    /// <summary>
    /// Reads a response in the same element layout that BuildRequestXml uses: the single header
    /// block gives the wrapper's text as the body and the element at the session-id position as the
    /// expected hash, and the body is returned only when its hash matches.
    /// </summary>
    public string ParseResponse( string response )
    {
        string text = response;
        // Two regex passes rewrite the raw text before parsing, and the second removes every match
        // of its pattern.
        text = Regex.Replace( text, EncryptedStrings.GetString( 844942477 ), EncryptedStrings.GetString( 844942577 ) );
        string cleaned = Regex.Replace( text, EncryptedStrings.GetString( 844942584 ), string.Empty );
        // Text that is still not well-formed after the rewrites makes Parse throw, and nothing
        // here catches it.
        XElement root = XElement.Parse( cleaned );
        IEnumerable<XElement> headers = root.Descendants( EncryptedStrings.GetString( 844942513 ) );
        // Each header must contain all four child elements, because Element returns null for a
        // missing one and .Value then throws; SingleOrDefault also throws when there is more than
        // one header block.
        Quadruple<string, string, string, string> fields = headers.Select( element => new Quadruple<string, string, string, string>(
            element.Element( EncryptedStrings.GetString( 844942504 ) ).Value,
            element.Element( EncryptedStrings.GetString( 844942488 ) ).Value,
            element.Element( EncryptedStrings.GetString( 844942503 ) ).Value,
            element.Element( EncryptedStrings.GetString( 844941509 ) ).Value ) ).SingleOrDefault();
        // Value of the wrapper element joins the text of all its descendants, so the body is plain
        // text without the embedded markup.
        string body = fields.GetSecond();
        string expectedHash = fields.GetThird();
        string payload = (string) root.Descendants( EncryptedStrings.GetString( 844942488 ) ).Select( element => element ).First();
        HexHashUtil hashUtil = new HexHashUtil();
        string computedHash = hashUtil.HashText( body, false );
        // On a hash mismatch a fixed string is returned in place of the body, so the caller gets a
        // normal string and no exception.
        if (!hashUtil.AreStringsEqual( computedHash, expectedHash ))
        {
            return EncryptedStrings.GetString( 844942545 );
        }
        return body;
    }

    public CallDetails GetRequest()
    {
        return m_Request;
    }

    public void SetRequest( CallDetails value )
    {
        m_Request = value;
    }

    public string GetSessionId()
    {
        return m_SessionId;
    }

    public void SetSessionId( string value )
    {
        m_SessionId = value;
    }

    /// <summary>
    /// Writes each byte with a fixed format string followed by one space, so a non-empty result
    /// ends in a space and an empty array gives an empty string; the initial capacity is only a
    /// size hint.
    /// </summary>
    public string ToHexString( byte[] data )
    {
        StringBuilder builder = new StringBuilder( data.Length * 2 );
        foreach (byte value in data)
        {
            builder.AppendFormat( EncryptedStrings.GetString( 844942537 ), value );
            builder.Append( ' ' );
        }
        return builder.ToString();
    }
}

/// <summary>
/// Reads and writes rows in a SQL Server Compact settings file; each method creates its own
/// DatabaseHelper, passes a null parameter dictionary and builds the SQL text with string.Format
/// after quote escaping.
/// </summary>
public sealed class CacheRepository
{
    /// <summary>
    /// Holds the last table read by Load; GetTable hands out copies of it.
    /// </summary>
    private DataTableHolder m_Cache;

    private string m_DesktopSettingsFile;

    public CacheRepository()
    {
        m_Cache = new DataTableHolder();
        // Path passed to every DatabaseHelper call, so all queries of this repository go to the
        // same file.
        m_DesktopSettingsFile = EncryptedStrings.GetString( 844929529 );
    }

    /// <summary>
    /// Used to build error text; gives an empty string when the exception has no inner exception.
    /// </summary>
    private static string InnerMessage( Exception error )
    {
        return error.InnerException != null ? error.InnerException.Message : string.Empty;
    }

    /// <summary>
    /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example it's
    /// becomes it''s; null stays null, and string.Format writes a null argument as empty text.
    /// </summary>
    private static string EscapeSql( string value )
    {
        return value == null ? null : value.Replace( "'", "''" );
    }

    /// <summary>
    /// Reloads the cache and drops the success flag that Load returns.
    /// </summary>
    public void Refresh()
    {
        Load();
    }

    /// <summary>
    /// Returns a copy, so callers can change the result without touching the cached table.
    /// </summary>
    public DataTable GetTable()
    {
        return m_Cache.GetTable().Copy();
    }

    /// <summary>
    /// Returns 1 when the query throws, returns null, or gives text that fails either the pattern
    /// check or int.TryParse; only a value that passes both checks replaces it.
    /// </summary>
    public int CountRows()
    {
        int result = 1;
        object value;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        try
        {
            value = helper.ExecuteScalar( source, parameters, EncryptedStrings.GetString( 844930189 ), m_DesktopSettingsFile );
            // The regex filters the text first, and TryParse then rejects anything outside the int
            // range.
            if (value != null && Regex.IsMatch( Convert.ToString( value ), EncryptedStrings.GetString( 844930259 ) ))
            {
                int parsed = 0;
                if (int.TryParse( Convert.ToString( value ), out parsed ))
                {
                    result = parsed;
                }
            }
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844930247 ), details );
            result = 1;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844930421 ), details );
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Runs a fixed query and returns the scalar as text; a null result or any caught exception
    /// gives an empty string.
    /// </summary>
    public string ReadFirstText()
    {
        string result = string.Empty;
        string query;
        object value;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        try
        {
            query = string.Format( EncryptedStrings.GetString( 844930492 ) );
            value = helper.ExecuteScalar( source, parameters, query, m_DesktopSettingsFile );
            if (value != null)
            {
                result = Convert.ToString( value );
            }
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844930559 ), details );
            result = string.Empty;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844927533 ), details );
            result = string.Empty;
        }
        return result;
    }

    /// <summary>
    /// Same counting and fallback rules as CountRows, filtered by the escaped name; UpdateIfExists
    /// and SelectByKey use the same query text to test whether a key exists.
    /// </summary>
    public int CountByName( string name )
    {
        int result = 1;
        object value;
        string query;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        try
        {
            query = string.Format( EncryptedStrings.GetString( 844927572 ), EscapeSql( name ) );
            value = helper.ExecuteScalar( source, parameters, query, m_DesktopSettingsFile );
            if (value != null && Regex.IsMatch( Convert.ToString( value ), EncryptedStrings.GetString( 844930259 ) ))
            {
                int parsed = 0;
                if (int.TryParse( Convert.ToString( value ), out parsed ))
                {
                    result = parsed;
                }
            }
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844927623 ), details );
            result = 1;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844927796 ), details );
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Updates the row for the key when the count query reports more than zero rows, and otherwise
    /// inserts one; returns true only when the chosen statement affects at least one row.
    /// </summary>
    public bool UpdateIfExists( string key, string firstValue, string secondValue )
    {
        string query;
        bool result = false;
        try
        {
            DatabaseHelper helper = new DatabaseHelper();
            Dictionary<int, SqlCeParameter> parameters = null;
            string source = EncryptedStrings.GetString( 844929490 );
            query = string.Format( EncryptedStrings.GetString( 844927572 ), EscapeSql( key ) );
            int count = -1;
            object value = helper.ExecuteScalar( source, parameters, query, m_DesktopSettingsFile );
            // A null scalar leaves count at -1 and leads to the insert branch; a non-numeric value
            // makes Convert.ToInt32 throw, which the catch turns into false.
            if (value != null)
            {
                count = Convert.ToInt32( value );
            }
            if (count > 0)
            {
                // Three cases choose the update text: first value only, second value only, or
                // both; with neither value set no statement runs and the result stays false.
                query = string.Empty;
                if (!string.IsNullOrEmpty( firstValue ) && string.IsNullOrEmpty( secondValue ))
                {
                    query = string.Format( EncryptedStrings.GetString( 844927870 ), EscapeSql( firstValue ), EscapeSql( key ) );
                }
                if (string.IsNullOrEmpty( firstValue ) && !string.IsNullOrEmpty( secondValue ))
                {
                    query = string.Format( EncryptedStrings.GetString( 844927897 ), EscapeSql( secondValue ), EscapeSql( key ) );
                }
                if (!string.IsNullOrEmpty( firstValue ) && !string.IsNullOrEmpty( secondValue ))
                {
                    query = string.Format( EncryptedStrings.GetString( 844927032 ), EscapeSql( firstValue ), EscapeSql( secondValue ), EscapeSql( key ) );
                }
                if (query != string.Empty)
                {
                    result = helper.ExecuteNonQuery( source, parameters, query, m_DesktopSettingsFile ) > 0;
                }
            }
            else
            {
                // The insert has only two cases, first value alone or both values; a second value
                // without a first builds no query, so nothing is written and false is returned.
                query = string.Empty;
                if (!string.IsNullOrEmpty( firstValue ) && string.IsNullOrEmpty( secondValue ))
                {
                    query = string.Format( EncryptedStrings.GetString( 844927167 ), EscapeSql( key ), EscapeSql( firstValue ) );
                }
                if (!string.IsNullOrEmpty( firstValue ) && !string.IsNullOrEmpty( secondValue ))
                {
                    query = string.Format( EncryptedStrings.GetString( 844927192 ), EscapeSql( key ), EscapeSql( firstValue ), EscapeSql( secondValue ) );
                }
                if (query != string.Empty)
                {
                    result = helper.ExecuteNonQuery( source, parameters, query, m_DesktopSettingsFile ) > 0;
                }
            }
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844927325 ), details );
            result = false;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844927478 ), details );
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Looks up one value by key; a null scalar or any caught exception gives an empty string.
    /// </summary>
    public string GetStringValue( string key )
    {
        string result = string.Empty;
        string query;
        object value;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        try
        {
            query = string.Format( EncryptedStrings.GetString( 844928556 ), EscapeSql( key ) );
            value = helper.ExecuteScalar( source, parameters, query, m_DesktopSettingsFile );
            if (value != null)
            {
                result = Convert.ToString( value );
            }
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844928582 ), details );
            result = string.Empty;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844928759 ), details );
            result = string.Empty;
        }
        return result;
    }

    /// <summary>
    /// Same rules as GetStringValue, but with its own query text.
    /// </summary>
    public string GetTextByKey( string key )
    {
        string result = string.Empty;
        string query;
        object value;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        try
        {
            query = string.Format( EncryptedStrings.GetString( 844928825 ), EscapeSql( key ) );
            value = helper.ExecuteScalar( source, parameters, query, m_DesktopSettingsFile );
            if (value != null)
            {
                result = Convert.ToString( value );
            }
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844928851 ), details );
            result = string.Empty;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844928896 ), details );
            result = string.Empty;
        }
        return result;
    }

    /// <summary>
    /// Returns the statement's affected row count, or -1 when an exception was caught.
    /// </summary>
    public int RemoveByKey( string key )
    {
        int result;
        string query;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        result = -1;
        try
        {
            query = string.Format( EncryptedStrings.GetString( 844928970 ), EscapeSql( key ) );
            result = helper.ExecuteNonQuery( source, parameters, query, m_DesktopSettingsFile );
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844928114 ), details );
            result = -1;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844928172 ), details );
            result = -1;
        }
        return result;
    }

    /// <summary>
    /// Runs one fixed statement that takes no key and returns its affected row count, or -1 after a
    /// caught exception.
    /// </summary>
    public int RemoveAll()
    {
        int result;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        result = -1;
        try
        {
            result = helper.ExecuteNonQuery( source, parameters, EncryptedStrings.GetString( 844928211 ), m_DesktopSettingsFile );
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844928318 ), details );
            result = -1;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844928352 ), details );
            result = -1;
        }
        return result;
    }

    /// <summary>
    /// Fills a new table with the same query Load uses and leaves the cache alone; after a caught
    /// exception the table is returned as it stands.
    /// </summary>
    public DataTable QueryTable()
    {
        DataTable table = new DataTable();
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        try
        {
            helper.FillDataTable( source, parameters, EncryptedStrings.GetString( 844928431 ), ref table, m_DesktopSettingsFile );
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844928500 ), details );
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844925496 ), details );
        }
        return table;
    }

    /// <summary>
    /// There is no try block here, so database errors reach the caller; when the key exists, two
    /// statements run in order, and the second writes flag value 1 with the key.
    /// </summary>
    public bool SelectByKey( string key )
    {
        string query;
        bool result = false;
        DatabaseHelper helper;
        Dictionary<int, SqlCeParameter> parameters;
        string source;
        int count;
        object value;
        int flag = 1;
        helper = new DatabaseHelper();
        parameters = null;
        source = EncryptedStrings.GetString( 844929490 );
        query = string.Format( EncryptedStrings.GetString( 844927572 ), EscapeSql( key ) );
        // Count starts at -1, so a null scalar skips both writes and the method returns false.
        count = -1;
        value = helper.ExecuteScalar( source, parameters, query, m_DesktopSettingsFile );
        if (value != null)
        {
            count = Convert.ToInt32( value );
        }
        if (count > 0)
        {
            query = string.Format( EncryptedStrings.GetString( 844925537 ) );
            result = helper.ExecuteNonQuery( source, parameters, query, m_DesktopSettingsFile ) > 0;
            query = string.Format( EncryptedStrings.GetString( 844925623 ), flag.ToString(), EscapeSql( key ) );
            // Overwrites the result of the first statement, so the return value reflects only this
            // second one.
            result = helper.ExecuteNonQuery( source, parameters, query, m_DesktopSettingsFile ) > 0;
        }
        return result;
    }

    /// <summary>
    /// Same fallbacks as ReadFirstText: a null result or any caught exception gives an empty
    /// string.
    /// </summary>
    public string ReadSelectedKey()
    {
        string result = string.Empty;
        string query;
        object value;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        try
        {
            query = string.Format( EncryptedStrings.GetString( 844925664 ) );
            value = helper.ExecuteScalar( source, parameters, query, m_DesktopSettingsFile );
            if (value != null)
            {
                result = Convert.ToString( value );
            }
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844930559 ), details );
            result = string.Empty;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844927533 ), details );
            result = string.Empty;
        }
        return result;
    }

    /// <summary>
    /// Reads the table into a fresh DataTable and caches a copy; returns true only when the copy
    /// has at least one row and the same row count as the source, so a 3-row read gives true and an
    /// empty read gives false.
    /// </summary>
    private bool Load()
    {
        DataTable table = new DataTable();
        bool result;
        DatabaseHelper helper = new DatabaseHelper();
        Dictionary<int, SqlCeParameter> parameters = null;
        string source = EncryptedStrings.GetString( 844929490 );
        result = false;
        try
        {
            helper.FillDataTable( source, parameters, EncryptedStrings.GetString( 844928431 ), ref table, m_DesktopSettingsFile );
            // When an exception is thrown before this point, the cache keeps its earlier table.
            if (table != null)
            {
                m_Cache.SetTable( table.Copy() );
                result = m_Cache.GetTable().Rows.Count > 0 && m_Cache.GetTable().Rows.Count == table.Rows.Count;
            }
        }
        catch (SqlCeException sqlError)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), sqlError.Message, InnerMessage( sqlError ) );
            string.Format( EncryptedStrings.GetString( 844925738 ), details );
            result = false;
        }
        catch (Exception error)
        {
            string details = string.Format( EncryptedStrings.GetString( 844929866 ), error.Message, InnerMessage( error ) );
            string.Format( EncryptedStrings.GetString( 844925772 ), details );
            result = false;
        }
        return result;
    }
}

/// <summary>
/// A point made of two polynomial parts over its curve; the arithmetic operators hand the work to
/// EllipticCurve.
/// </summary>
internal sealed class FieldElement : System.ICloneable
{
    public EllipticCurve Field;

    public BigPolynomial LowerPart;

    public BigPolynomial UpperPart;

    public FieldElement()
    {
    }

    /// <summary>
    /// Shares the curve reference with the source and gives the copy its own polynomial parts
    /// through Clone.
    /// </summary>
    protected FieldElement( FieldElement other )
    {
        Field = other.Field;
        LowerPart = (BigPolynomial) other.LowerPart.Clone();
        UpperPart = (BigPolynomial) other.UpperPart.Clone();
    }

    /// <summary>
    /// Both parts are created against the curve cast to ExtensionField, so the given curve must
    /// support that cast.
    /// </summary>
    public FieldElement( EllipticCurve field )
    {
        LowerPart = new BigPolynomial( (ExtensionField) field );
        UpperPart = new BigPolynomial( (ExtensionField) field );
        Field = field;
    }

    /// <summary>
    /// The scalar goes on the left of the operator, and the call passes the point first and the
    /// scalar second to MultiplyPoint.
    /// </summary>
    public static FieldElement operator *( BigNumber scalar, FieldElement point )
    {
        return EllipticCurve.MultiplyPoint( point, scalar );
    }

    /// <summary>
    /// The left operand's curve performs the addition, so the left operand must not be null.
    /// </summary>
    public static FieldElement operator +( FieldElement left, FieldElement right )
    {
        return left.Field.AddPoints( left, right );
    }

    /// <summary>
    /// Uses the left operand's curve through AddNegatedPoint, with the operands in their original
    /// order.
    /// </summary>
    public static FieldElement operator -( FieldElement left, FieldElement right )
    {
        return left.Field.AddNegatedPoint( left, right );
    }

    public object Clone()
    {
        return new FieldElement( this );
    }
}

internal sealed partial class WordConverter
{
    /// <summary>
    /// No instances can be created from outside the class.
    /// </summary>
    private WordConverter()
    {
    }

    /// <summary>
    /// Builds a matched pair for one variant: the context gets a value from GenerateRandomValue,
    /// and the state gets the value that ComputePublicKey derives from it, so the context must be
    /// filled before the state; SetVariant also sets each block size.
    /// </summary>
    public static void CreateContexts( CipherVariant variant, out CipherContext context, out CipherState state )
    {
        ParameterizedCipher cipher = new ParameterizedCipher( (int) variant );
        context = new CipherContext();
        context.SetVariant( variant );
        context.SetEngine( cipher.GenerateRandomValue() );
        state = new CipherState();
        state.SetVariant( variant );
        state.SetEngine( cipher.ComputePublicKey( context.GetEngine() ) );
    }

    public static void WordsToBytes( uint[] words, uint bitCount, out byte[] bytes )
    {
        // Bytes needed for bitCount bits, rounded up: (bitCount + 7) >> 3, so 40 bits give 47 >> 3
        // = 5 bytes.
        int byteCount = (int) bitCount + 7 >> 3;
        bytes = new byte[byteCount];
        int byteIndex = 0;
        int wordIndex = 0;
        uint word;
        // Writes full words four bytes at a time, least significant byte first, while at least
        // four bytes remain; a word index past the end of the array counts as zero.
        if (byteCount > 3)
        {
            while (byteIndex < byteCount - 3)
            {
                word = wordIndex < words.Length ? words[wordIndex] : 0u;
                bytes[byteIndex + 3] = (byte) (word >> 24);
                bytes[byteIndex + 2] = (byte) (word >> 16 & 255u);
                bytes[byteIndex + 1] = (byte) (word >> 8 & 255u);
                bytes[byteIndex] = (byte) (word & 255u);
                byteIndex += 4;
                wordIndex++;
            }
        }
        // The tail of one to three bytes comes from the next word: for 5 bytes the loop writes
        // bytes 0-3 from word 0, and this step writes byte 4 from the low byte of word 1; for 8
        // bytes byteIndex is already 8 and nothing more is written.
        word = wordIndex < words.Length ? words[wordIndex] : 0u;
        if (byteIndex < byteCount)
        {
            bytes[byteIndex] = (byte) (word & 255u);
        }
        byteIndex++;
        if (byteIndex < byteCount)
        {
            bytes[byteIndex] = (byte) (word >> 8 & 255u);
        }
        byteIndex++;
        if (byteIndex < byteCount)
        {
            bytes[byteIndex] = (byte) (word >> 16 & 255u);
        }
    }

    public static void BytesToWords( byte[] bytes, out uint[] words )
    {
        // One word per four bytes, rounded up, so 5 bytes give (5 + 3) / 4 = 2 words; an empty
        // array gives 0 words, and the write to words[wordCount - 1] then throws
        // IndexOutOfRangeException, so callers must pass at least one byte.
        int wordCount = (bytes.Length + 4 - 1) / 4;
        words = new uint[wordCount];
        int wordIndex = 0;
        int byteIndex = 0;
        // Every word except the last is full, so reading four bytes here always stays in range.
        while (wordIndex < wordCount - 1)
        {
            words[wordIndex] = (uint) bytes[byteIndex + 3] << 24 | (uint) bytes[byteIndex + 2] << 16 | (uint) bytes[byteIndex + 1] << 8 | bytes[byteIndex];
            wordIndex++;
            byteIndex += 4;
        }
        // The last word takes one to four bytes, least significant first, with each check guarding
        // a shorter tail; for 5 bytes only bytes[4] is present and it becomes the low byte of word
        // 1.
        words[wordCount - 1] = 0u;
        if (byteIndex < bytes.Length)
        {
            words[wordCount - 1] = bytes[byteIndex];
        }
        byteIndex++;
        if (byteIndex < bytes.Length)
        {
            words[wordCount - 1] |= (uint) bytes[byteIndex] << 8;
        }
        byteIndex++;
        if (byteIndex < bytes.Length)
        {
            words[wordCount - 1] |= (uint) bytes[byteIndex] << 16;
        }
        byteIndex++;
        if (byteIndex < bytes.Length)
        {
            words[wordCount - 1] |= (uint) bytes[byteIndex] << 24;
        }
    }
}
