/// <summary>
/// Licence state reported by the readiness check
/// </summary>
public enum ActivationResult
{
    Unknown = 0,
    LicenseRevoked,
    ActivationInvalid,
    TrialExpired,
    EmitterIsBlacklisted,
    ServerUnreachable,
    ActivationRequested,
    ActivationExpired,
    ActivationValid
}
