namespace MIROLOR.Sdk.Net.Core.Networking.Protocol;

/// <summary>
/// A DTO that travels in a datagram under its short name.
/// </summary>
internal interface INamedDto
{
    string GetName();
}
