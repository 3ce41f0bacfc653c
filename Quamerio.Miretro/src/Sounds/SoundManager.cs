/*
 * Plays notification sounds for network and messaging events. The constructor loads a fixed set of
 * bundled WAV files into one player, picks an output device, and then subscribes to the event bus.
 * Each handler reads its alert setting from the config when the event arrives, so toggling an
 * alert takes effect at once. The callsign from the last connect tells direct radio calls apart
 * from general traffic. Dispose ends the subscriptions before unloading and releasing the player.
 */
using MIROLOR.Sdk.Net;
using MIROLOR.Sdk.Net.Domain.Audio;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;

namespace Quamerio.Miretro.Sounds
{
    public class SoundManager : ISoundManager
    {
        private readonly IMiretroConfig _miretroConfig;
        /// <summary>
        /// Keyed by SoundEvent; the sounds it can play come from the mapping registered in the
        /// constructor.
        /// </summary>
        private readonly SoundEffectPlayer<SoundEvent> _soundPlayer;
        /// <summary>
        /// Bus subscription handles, all disposed together in Dispose.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = [];
        /// <summary>
        /// Stays empty until a NetworkConnected event arrives; while it is empty, every radio
        /// message counts as general traffic.
        /// </summary>
        private string _callsign = string.Empty;

        public SoundManager(IMiretroConfig miretroConfig)
        {
            _miretroConfig = miretroConfig;
            _soundPlayer = new SoundEffectPlayer<SoundEvent>(null);
            _soundPlayer.RegisterSounds(GetNotificationSoundMappings());

            // A device is chosen before the subscriptions below are added, so no event can start
            // playback before an output device is set.
            InitializePlaybackDevice();

            // Each notification the alert settings name plays its sound while that alert is on.
            var bus = EventBus.Instance;
            _subscriptions.Add(bus.Subscribe<NetworkConnected>(e => _callsign = e.Callsign));
            _subscriptions.Add(bus.Subscribe<PrivateMessageReceived>(_ => PlayIf(_miretroConfig.AlertPrivateMessage, SoundEvent.PrivateMessage)));
            _subscriptions.Add(bus.Subscribe<IncomingRadioMessageReceived>(OnRadioMessageReceived));
            _subscriptions.Add(bus.Subscribe<BroadcastMessageReceived>(_ => PlayIf(_miretroConfig.AlertNetworkBroadcast, SoundEvent.Broadcast)));
            _subscriptions.Add(bus.Subscribe<SelcalAlertReceived>(_ => PlayIf(_miretroConfig.AlertSelcalNotification, SoundEvent.Selcal)));
            // Only an unintended disconnect sounds, and only with its alert on; a disconnect the
            // user started stays silent.
            _subscriptions.Add(bus.Subscribe<NetworkDisconnected>(e => PlayIf(e.Unintentional && _miretroConfig.AlertDisconnected, SoundEvent.Alert)));
        }

        /// <summary>
        /// A radio message that starts with the own callsign is addressed to this client.
        /// </summary>
        private void OnRadioMessageReceived(IncomingRadioMessageReceived e)
        {
            // The length check matters because every string starts with the empty string, so
            // without it every message before a connect would count as direct. Example: callsign
            // "ABC123" and message "abc123 contact tower" match despite the case difference.
            if (_callsign.Length > 0 && e.Message.StartsWith(_callsign, System.StringComparison.OrdinalIgnoreCase))
                PlayIf(_miretroConfig.AlertDirectRadioMessage, SoundEvent.DirectRadioMessage);
            else
                PlayIf(_miretroConfig.AlertRadioMessage, SoundEvent.RadioMessage);
        }

        private void PlayIf(bool alertOn, SoundEvent sound)
        {
            if (alertOn) Play(sound);
        }

        public void Dispose()
        {
            // Subscriptions are disposed first so no handler can reach the player while it is
            // being unloaded.
            _subscriptions.ForEach(s => s.Dispose());
            _soundPlayer.UnloadAllSounds();
            _soundPlayer.Dispose();
        }

        public List<AudioDeviceInfo> GetAvailablePlaybackDevices()
        {
            return _soundPlayer.GetAvailablePlaybackDevices();
        }

        public void SetOutputDevice(string deviceId)
        {
            _soundPlayer.SetPlaybackDevice(deviceId);
        }

        public void Play(SoundEvent sound)
        {
            _soundPlayer.Play(sound, false);
        }

        // Manually define which pre-bundled file each notification sound is mapped to.
        private Dictionary<SoundEvent, SoundSource> GetNotificationSoundMappings()
        {
            // Error and NewMessage have no subscription in this class, so they sound only through
            // direct Play calls.
            return new Dictionary<SoundEvent, SoundSource>
            {
                { SoundEvent.Alert, SoundSource.FromFile(Path.Combine(PathProvider.SoundsFolderPath, "Alert.wav")) },
                { SoundEvent.Broadcast, SoundSource.FromFile(Path.Combine(PathProvider.SoundsFolderPath, "Broadcast.wav")) },
                { SoundEvent.DirectRadioMessage, SoundSource.FromFile(Path.Combine(PathProvider.SoundsFolderPath, "DirectRadioMessage.wav")) },
                { SoundEvent.Error, SoundSource.FromFile(Path.Combine(PathProvider.SoundsFolderPath, "Error.wav")) },
                { SoundEvent.NewMessage, SoundSource.FromFile(Path.Combine(PathProvider.SoundsFolderPath, "NewMessage.wav")) },
                { SoundEvent.PrivateMessage, SoundSource.FromFile(Path.Combine(PathProvider.SoundsFolderPath, "PrivateMessage.wav")) },
                { SoundEvent.RadioMessage, SoundSource.FromFile(Path.Combine(PathProvider.SoundsFolderPath, "RadioMessage.wav")) },
                { SoundEvent.Selcal, SoundSource.FromFile(Path.Combine(PathProvider.SoundsFolderPath, "SELCAL.wav")) }
            };
        }

        private void InitializePlaybackDevice()
        {
            // A stored device id is tried first and kept only if the player accepts it.
            if (!string.IsNullOrWhiteSpace(_miretroConfig.NotificationSoundsAudioDeviceId))
            {
                if (_soundPlayer.SetPlaybackDevice(_miretroConfig.NotificationSoundsAudioDeviceId))
                    return;
            }

            var devices = _soundPlayer.GetAvailablePlaybackDevices();

            // Falls back to the device flagged as the system default, or else to the first listed
            // device.
            var defaultDevice = devices.FirstOrDefault(d => d.IsDefault) ?? devices.FirstOrDefault();

            if (defaultDevice != null)
            {
                // The chosen id is written back to the config, replacing any stored id the player
                // rejected.
                _miretroConfig.NotificationSoundsAudioDeviceId = defaultDevice.Id;
                _soundPlayer.SetPlaybackDevice(defaultDevice.Id);
            }
            else
            {
                // With no devices listed, the player is given a null device id.
                _soundPlayer.SetPlaybackDevice((string)null);
            }
        }
    }
}
