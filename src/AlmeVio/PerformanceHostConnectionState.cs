/*
 * Host connection stages in order, Default 0 through CodecEngineLaunched 5, so later stages
 * compare greater.
 */
namespace AlmeVio
{
    public enum PerformanceHostConnectionState
    {
        Default,
        Connecting,
        Authenticating,
        AuthenticationCancelled,
        AuthenticationSuccess,
        CodecEngineLaunched

    }
}
