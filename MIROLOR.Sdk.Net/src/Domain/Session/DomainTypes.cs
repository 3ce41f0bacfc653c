using MIROLOR.Sdk.Net.Domain.Audio;
using System.Linq;

namespace MIROLOR.Sdk.Net.Domain.Session
{
    /// <summary>
    /// The kind of error raised by a session with the API server
    /// </summary>
    public enum ApiSessionErrorType
    {
        /// <summary>
        /// No error
        /// </summary>
        NoError,
        /// <summary>
        /// An error connecting to or holding connection with the API server
        /// </summary>
        ConnectionError,
        /// <summary>
        /// Bad Request or Client Compatibility error
        /// </summary>
        BadRequestOrClientIncompatible,
        /// <summary>
        /// Credentials Rejected/Invalid (expired token, wrong API key)
        /// </summary>
        RejectedCredentials,
        /// <summary>
        /// For connections based on credentials provided by the user, indicates the password sent was invalid
        /// </summary>
        BadPassword,
        /// <summary>
        /// Other errors while making request
        /// </summary>
        OtherRequestError,
        /// <summary>
        /// For connections based on auth token, indicates that
        /// the auth token provided was invalid
        /// </summary>
        InvalidAuthToken,
        /// <summary>
        /// For connections based on auth token, indicates that
        /// the auth token provided was in the past
        /// </summary>
        AuthTokenExpiryTimeInPast
    }

    /// <summary>
    /// Represents the state of a session with the API server
    /// </summary>
    public enum ApiSessionState
    {
        /// <summary>
        /// The client is inactive
        /// </summary>
        Disconnected = 0,
        /// <summary>
        /// The client is connecting to the server, awaiting response
        /// </summary>
        Connecting,
        /// <summary>
        /// The client has connected and is maintaining a connection with the server 
        /// </summary>
        Running,
        /// <summary>
        /// The client is attempting to reconnect to a previously joined channel
        /// </summary>
        Reconnecting,
        /// <summary>
        /// Either the client failed to connect or it stopped running unexpectedly. 
        /// </summary>
        Error
    }

    /// <summary>
    /// The type of the client - pilot or ATC
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// This client is a pilot
        /// </summary>
        Pilot,
        /// <summary>
        /// This client is ATC
        /// </summary>
        Atc
    }

    /// <summary>
    /// The kind of error raised by a session with the voice server
    /// </summary>
    public enum VoiceSessionErrorType
    {
        /// <summary>
        /// No error
        /// </summary>
        NoError,
        /// <summary>
        /// An error connecting to or running on the UDP channel
        /// </summary>
        UdpChannelError,
        /// <summary>
        /// A bad response was received from the API Server
        /// </summary>
        BadResponseFromApiServer,
        /// <summary>
        /// Transmit, Heartbeat or receiving connection timeout, or UDP connection broken
        /// </summary>
        Timeout
    }

    /// <summary>
    /// Represents the state of a session with the voice (UDP) server
    /// </summary>
    public enum VoiceSessionState
    {
        /// <summary>
        /// The UDP client is disconnected
        /// </summary>
        Disconnected = 0,
        /// <summary>
        /// The UDP client is connected and exchanging packets with the voice server
        /// </summary>
        Connected,
        /// <summary>
        /// UDP client encountered a connection error, or connection timed out
        /// </summary>
        Error
    }
}
