/// <summary>
/// Abstracts building a LicenseRequest so callers need not know its source.
/// </summary>
public interface IRecordProvider
{
    LicenseRequest CreateLicenseRequest();
}
