/*
 * Same flag values as the launcher's copy; being a separate type, conversion needs a cast.
 */
namespace WebSocketClient
{
    internal enum SslProtocolsHack
    {
        Tls = 192,
        Tls11 = 768,
        Tls12 = 3072
    }
}
