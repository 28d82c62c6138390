public interface IRecordProvider
{
    LicenseRequest GetLicenseRequest();
}
