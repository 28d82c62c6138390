/*
 * License check outcomes: zero means valid, nonzero codes name the failure.
 */
namespace DALTEDOR.Desktop.PrivateMessenger.Licensing
{
    public enum LICENSE_STATUS
    {
        Valid = 0,
        InvalidHardwareId = 12,
        Expired = 13,
        InvalidActivationKey = 14
    }
}
