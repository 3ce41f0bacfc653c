namespace Quamerio.Miretro.PluginSdk.Exceptions;

/// <summary>The simulator isn't connected to the client yet.</summary>
public class SimNotReadyException() : Exception("The simulator is not connected.");

/// <summary>The client is already connected to the network.</summary>
public class AlreadyConnectedException() : Exception("Already connected to the network.");

/// <summary>The client isn't connected to the network.</summary>
public class NotConnectedException() : Exception("Not connected to the network.");
