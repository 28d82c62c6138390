using System;
using System.Text;

/// <summary>
/// Packs and reads the fields of an encoded key
/// </summary>
public sealed class FieldPacker
{
    private BitBuffer body;
    private BitBuffer header;
    private LicenseRequest request;

    public FieldPacker()
    {
    }

    public FieldPacker(LicenseRequest request) : this(request, null)
    {
    }

    public FieldPacker(LicenseRequest request, string encoded)
    {
        Configure(request);
        if (encoded != null)
        {
            LoadEncoded(encoded);
        }
    }

    ~FieldPacker()
    {
    }

    /// <summary>
    /// Sets the key layout and allocates the header buffer
    /// </summary>
    public void Configure(LicenseRequest request)
    {
        if (request == null)
        {
            throw new Exception();
        }
        this.request = request;
        header = new BitBuffer();
        header.Allocate(this.request.GetValidationBits());
    }

    /// <summary>
    /// Strips prefix, suffix and separators from an encoded key and decodes its body
    /// </summary>
    public void LoadEncoded(string encoded)
    {
        string text = encoded;
        if (string.IsNullOrEmpty(encoded))
        {
            throw new Exception(EncryptedStrings.GetString(844942966));
        }
        if (encoded.Length < request.GetHeader().Length + request.GetFooter().Length + request.GetGroupLength() * request.GetGroupCount() + request.GetSeparator().Length * (request.GetGroupCount() - 1))
        {
            throw new Exception(EncryptedStrings.GetString(844942955));
        }
        if (request.GetHeader() != null && request.GetHeader().Length > 0)
        {
            text = text.Remove(0, request.GetHeader().Length + 2);
        }
        if (request.GetFooter() != null && request.GetFooter().Length > 0)
        {
            text = text.Remove(text.Length - request.GetFooter().Length - 2, request.GetFooter().Length + 2);
        }
        int group = 0;
        int position = 0;
        for (; group < request.GetGroupCount() - 1; group++)
        {
            position += request.GetGroupLength();
            text = text.Remove(position, request.GetSeparator().Length);
        }
        body = new BitBuffer();
        switch (request.GetEncoding())
        {
            case EncodingKind.Base32:
                byte[] decoded = Base32Codec.Decode(text, 0, text.Length);
                // reverse the bit order of the last byte
                decoded[decoded.Length - 1] = (byte)((decoded[decoded.Length - 1] * 2050ul & 139536ul | decoded[decoded.Length - 1] * 32800ul & 558144ul) * 65793ul >> 16);
                body.Attach(decoded, (int)request.GetEncoding() * request.GetGroupLength() * request.GetGroupCount());
                break;
            case EncodingKind.Base64:
                if ((text.Length & 3) != 0)
                {
                    text = text.PadRight(text.Length + 4 - (text.Length & 3), '=');
                }
                byte[] bytes = Convert.FromBase64String(text);
                body.Attach(bytes, (int)request.GetEncoding() * request.GetGroupLength() * request.GetGroupCount());
                break;
        }
    }

    /// <summary>
    /// Writes bytes into a header field, padding the rest of the field with zero bits
    /// </summary>
    public void WriteBytes(string fieldName, byte[] value)
    {
        int fieldLength, index, valueBits;
        byte[] padding;
        int offset;
        Segment segment;
        if (!string.IsNullOrEmpty(fieldName))
        {
            segment = (Segment)request.ValidationFields[fieldName];
            offset = segment.GetOffset();
            fieldLength = segment.GetLength();
        }
        else
        {
            offset = 0;
            fieldLength = request.GetValidationBits();
        }
        header.SeekTo(offset);
        valueBits = value.Length << 3;
        if (valueBits >= fieldLength)
        {
            header.WriteBits(value, fieldLength);
            return;
        }
        int paddingBits = fieldLength - valueBits;
        padding = new byte[paddingBits + 7 >> 3];
        for (index = 0; index < padding.Length; index++)
        {
            padding[index] = 0;
        }
        header.WriteBits(value, valueBits);
        header.WriteBits(padding, paddingBits);
    }

    /// <summary>
    /// Writes an integer into a header field, most significant byte first
    /// </summary>
    public void WriteInt(string fieldName, int value)
    {
        byte[] bytes = new byte[4];
        bytes[0] = (byte)(value >> 24);
        bytes[1] = (byte)(value >> 16 & 255);
        bytes[2] = (byte)(value >> 8 & 255);
        bytes[3] = (byte)(value & 255);
        WriteBytes(fieldName, bytes);
    }

    /// <summary>
    /// Writes a UTF-8 string into a header field
    /// </summary>
    public void WriteString(string fieldName, string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        WriteBytes(fieldName, bytes);
    }

    /// <summary>
    /// Checks the signature of the loaded key against its data and header
    /// </summary>
    public bool Validate()
    {
        HashVerifier verifier = new HashVerifier();
        BitBuffer data = new BitBuffer();
        BitBuffer signature = new BitBuffer();
        data.Allocate(request.GetDataBits() + request.GetValidationBits() + 7 >> 3 << 3);
        data.ClearBuffer();
        if (request.GetDataBits() > 0)
        {
            data.WriteBits(body.GetBuffer(), request.GetDataBits());
        }
        if (request.GetValidationBits() > 0)
        {
            data.WriteBits(header.GetBuffer(), request.GetValidationBits());
        }
        data.AlignToByte();
        byte[] signatureBytes = new byte[request.GetSignatureBits() + 7 >> 3];
        body.SeekTo(request.GetDataBits());
        body.ReadBits(signatureBytes, request.GetSignatureBits());
        signature.Attach(signatureBytes, request.GetSignatureBits());
        signature.SeekTo(request.GetSignatureBits());
        signature.AlignToByte();
        if (request.GetSignatureBits() < request.GetKeyBits() << 1)
        {
            verifier.SetMaxDrift((uint)(request.GetSignatureBits() - request.GetKeyBits()));
        }
        else
        {
            verifier.SetMaxDrift(0u);
        }
        verifier.SetConfiguration(request.GetVerificationKey());
        return verifier.Validate(data.GetBuffer(), signature.GetBuffer(), (uint)request.GetSignatureBits());
    }

    /// <summary>
    /// Reads the bytes of a body field
    /// </summary>
    public byte[] ReadBodyBytes(string fieldName)
    {
        Segment segment = (Segment)request.DataFields[fieldName];
        byte[] bytes = new byte[segment.GetLength() + 7 >> 3];
        body.SeekTo(segment.GetOffset());
        body.ReadBits(bytes, segment.GetLength());
        return bytes;
    }

    /// <summary>
    /// Reads a body field as an integer, least significant byte first
    /// </summary>
    public int ReadBodyInt(string fieldName)
    {
        byte[] bytes = ReadBodyBytes(fieldName);
        int value = bytes[0];
        if (bytes.Length > 1)
        {
            value |= bytes[1] << 8;
        }
        if (bytes.Length > 2)
        {
            value |= bytes[2] << 16;
        }
        if (bytes.Length > 3)
        {
            value |= bytes[3] << 24;
        }
        return value;
    }

    /// <summary>
    /// Reads the bytes of a header field, or the whole header when no name is given
    /// </summary>
    public byte[] ReadHeaderBytes(string fieldName)
    {
        if (!string.IsNullOrEmpty(fieldName))
        {
            Segment segment = (Segment)request.ValidationFields[fieldName];
            byte[] bytes = new byte[segment.GetLength() + 7 >> 3];
            header.SeekTo(segment.GetOffset());
            header.ReadBits(bytes, segment.GetLength());
            return bytes;
        }
        return header.GetBuffer();
    }
}
