/*
 * Pairs a per-callsign RemoteVoiceSource, built with the optional logger and AGC settings, with a
 * replaceable list of RxTransceiver entries that starts empty.
 */
using MIROLOR.Sdk.Net.Core.Voice.Protocol;
using MIROLOR.Sdk.Net.Domain.Audio;

using Microsoft.Extensions.Logging;

namespace MIROLOR.Sdk.Net.Core.Voice.Models;

internal sealed class RadioCallsignMeta {
    public RemoteVoiceSource Source { get; }
    public List<RxTransceiver> Transceivers { get; set; }

    public RadioCallsignMeta(
        ILogger? logger = null,
        AutoGainControlSettings? agcSettings = null) {
        Source = new RemoteVoiceSource(logger, agcSettings);
        Transceivers = [];
    }
}
