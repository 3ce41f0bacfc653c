namespace Quamerio.Miretro.Networking;

public interface IAuthTokenManager
{
    /// <summary>
    /// Signs in with the configured user id and password and returns the token the network
    /// login needs; throws with the sign-in service's reason when it refuses.
    /// </summary>
    Task<string> GetAuthToken();
}
