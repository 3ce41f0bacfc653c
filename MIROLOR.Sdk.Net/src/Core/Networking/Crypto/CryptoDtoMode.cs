namespace MIROLOR.Sdk.Net.Core.Networking.Crypto;

/// <summary>
/// How a datagram's body is protected; the value is sent in the header.
/// </summary>
internal enum CryptoDtoMode : int
{
    Undefined = 0,
    None = 1,
    ChaCha20Poly1305 = 2,
    Last = 3
}
