using System;
using System.Collections;
using System.Net;
using System.Text;
using DALTEDOR.Desktop.PrivateMessenger.Licensing;

/// <summary>
/// Licensing client: asks the licence service for an activation key and checks an activation key offline
/// </summary>
/// <remarks>
/// The activation key has the licence key's layout (groups, encoding, separator, data and signature bits,
/// verification key). Its data carries the expiry date as days since 2000-01-01 (14 bits at bit 16); its
/// signature covers that data and the UTF-8 licence key, hardware id and validation data.
/// </remarks>
public class LicenseActivation
{
    private const string ExpiryField = "Expiry";
    private static readonly DateTime ExpiryBase = new DateTime(2000, 1, 1);

    private LicenseRequest request;
    private string serviceUrl;
    private string licenseKey;
    private byte[] validationData;
    private int productId;
    private string hardwareId;
    private string activationKey;
    private LICENSE_STATUS status = LICENSE_STATUS.InvalidActivationKey;

    /// <summary>
    /// Request form: asks the service at serviceUrl to activate licenseKey
    /// </summary>
    public LicenseActivation(string serviceUrl, LicenseRequest request, string licenseKey, byte[] validationData, int productId)
    {
        this.serviceUrl = serviceUrl;
        this.request = request;
        this.licenseKey = licenseKey;
        this.validationData = validationData;
        this.productId = productId;
    }

    /// <summary>
    /// Check form: checks a stored activation key for this machine
    /// </summary>
    public LicenseActivation(LicenseRequest request, string licenseKey, byte[] validationData, string hardwareId, string activationKey)
    {
        this.request = request;
        this.licenseKey = licenseKey;
        this.validationData = validationData;
        this.hardwareId = hardwareId;
        this.activationKey = activationKey;
    }

    /// <summary>
    /// Requests an activation key bound to the licence key, hardware id, validation data and product id;
    /// throws WebException when the service refuses or cannot be reached
    /// </summary>
    public void TryActivate(string hardwareId)
    {
        this.hardwareId = hardwareId;
        request.SetServiceUrl(serviceUrl);
        request.SetServiceParameters("&KEY=" + licenseKey + "&ENV_var=" + hardwareId + "&INPUT_VALUE2=" + productId + "&DATA=" + Uri.EscapeDataString(serviceUrl) + ",");
        FormSubmitter submitter = new FormSubmitter(request);
        foreach (DictionaryEntry entry in request.ValidationFields)
        {
            submitter.SetMetaBytes((string)entry.Key, validationData);
        }
        string reply = submitter.Submit();
        if (submitter.GetStatus() != ActivationStatus.OK)
        {
            throw new WebException("Activation refused: " + submitter.GetStatus());
        }
        activationKey = reply.Trim();
    }

    /// <summary>
    /// True only if the activation key decodes, its signature verifies for this licence key, hardware id
    /// and validation data, and its expiry date has not passed
    /// </summary>
    public bool Validate()
    {
        status = LICENSE_STATUS.InvalidActivationKey;
        if (string.IsNullOrEmpty(activationKey))
        {
            return false;
        }
        byte[] key = Encoding.UTF8.GetBytes(licenseKey);
        byte[] id = Encoding.UTF8.GetBytes(hardwareId);
        byte[] bound = new byte[key.Length + id.Length + validationData.Length];
        key.CopyTo(bound, 0);
        id.CopyTo(bound, key.Length);
        validationData.CopyTo(bound, key.Length + id.Length);

        LicenseRequest layout = new LicenseRequest();
        layout.SetVersion(request.GetGroupCount());
        layout.SetRevision(request.GetGroupLength());
        layout.SetEncoding(request.GetEncoding());
        layout.SetName(request.GetSeparator());
        layout.SetTimeout(request.GetDataBits());
        layout.SetInterval(request.GetSignatureBits());
        layout.SetMaxLength(bound.Length << 3);
        layout.AddField(ExpiryField, ValueKind.Integer, 14, 16);
        layout.SetVerificationKey(request.GetVerificationKey());

        int expiryDays;
        try
        {
            FieldPacker packer = new FieldPacker(layout, activationKey);
            packer.WriteBytes(null, bound);
            if (!packer.Validate())
            {
                return false;
            }
            expiryDays = packer.ReadBodyInt(ExpiryField);
        }
        catch (Exception)
        {
            return false;
        }
        if (ExpiryBase.AddDays(expiryDays) < DateTime.Today)
        {
            status = LICENSE_STATUS.Expired;
            return false;
        }
        status = LICENSE_STATUS.Valid;
        return true;
    }

    public string GetActivationKey()
    {
        return activationKey;
    }

    public LICENSE_STATUS GetStatus()
    {
        return status;
    }
}
