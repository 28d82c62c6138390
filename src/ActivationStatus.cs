/// <summary>
/// Outcome of a request to the licence service (activation and deactivation)
/// </summary>
public enum ActivationStatus
{
    Null = 0,
    AutoReject,
    Unauthorized,
    Failure,
    Insufficient,
    Timeout,
    OK,
    InternalError,
    ServerError,
    InvalidData,
    NoConnection,
    WrongPublicKey,
    NotInited,
    Success
}
