// Stand-in for EA Endure's EndureResponseStatus: the save server's answer to a save or load.
namespace Endure
{
    public enum EndureResponseStatus
    {
        Success,
        NetworkError,
        AuthenticationError,
        RequestLimitExceeded,
    }
}
