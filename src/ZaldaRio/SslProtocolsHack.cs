/*
 * TLS version flags equal to SslProtocols values; distinct bits, so Tls11 | Tls12 gives 3840.
 */
namespace ZaldaRio
{
    internal enum SslProtocolsHack
    {
        Tls = 192,
        Tls11 = 768,
        Tls12 = 3072
    }
}
