namespace MIROLOR.Sdk.Net.Domain.Radio;

/// <summary>
/// Where a radio's transceivers come from: a pilot's radio sits at the client's own position, a
/// controller's radio uses the transceivers stored for it.
/// </summary>
public enum TransceiverSourceMode
{
    DerivedFromClientPosition,
    Pilot = DerivedFromClientPosition,
    Controller
}
