/*
 * Holds application-wide settings in static members (audio device names, contact grouping,
 * offline-contact visibility and the gateway settings) and announces changes through static
 * events. Each setter stores the new value before raising its event, so handlers read current
 * state; the audio event fires only when a device name changes, the other device is already set
 * and LoadingAudioSettings is false.
 */
using IxleLio.Common.Services.Messenger;
using IxleLio.Common.Services.Cryptography;
using NLog;
using System.Xml.Serialization;
using IxleLio.Common.Services;

namespace IxleLio.Configuration
{
    public class GlobalConfiguration
    {
        public enum ContactsGrouping
        {
            Status,
            Gateways
        }

        public delegate void ContactsGroupingUpdated();
        public delegate void ShowOfflineContactsUpdated();
        public delegate void AudioConfigurationChanged(string playBackDevice, string recordingDevice, int count);
        public delegate void SoundDevicesUpdated();

        public static event ContactsGroupingUpdated OnContactsGroupingUpdated;
        public static event ShowOfflineContactsUpdated OnShowOfflineContactsUpdated;
        public static event AudioConfigurationChanged OnAudioConfigurationChanged;
        public static event SoundDevicesUpdated OnSoundDevicesUpdated;

        /// <summary>
        /// Write-only trigger: the assigned value is ignored, and every assignment raises
        /// OnSoundDevicesUpdated.
        /// </summary>
        public static bool AreSoundDevicesUpdated
        {
            set
            {
                if(OnSoundDevicesUpdated != null)
                    OnSoundDevicesUpdated();
            }
        }

        /// <summary>
        /// Starts true, so device changes raise no audio event until some code sets it to false.
        /// </summary>
        public static bool LoadingAudioSettings = true;
        public static int AudioDeviceCount = 0;
        private static string playbackDevice = string.Empty;
        public static string PlaybackDevice
        {
            get
            {
                return playbackDevice;
            }

            set
            {
                bool raiseEvent = false;
                // Example: with capture device "Mic" set and loading finished, changing playback
                // from "" to "Speakers" raises the event with ("Speakers", "Mic",
                // AudioDeviceCount); assigning "Speakers" again raises nothing.
                if (value != playbackDevice && captureDevice != string.Empty && !LoadingAudioSettings)
                    raiseEvent = true;

                playbackDevice = value;

                if (raiseEvent && OnAudioConfigurationChanged != null)
                    OnAudioConfigurationChanged(playbackDevice, captureDevice, AudioDeviceCount);
            }
        }

        private static string captureDevice = string.Empty;
        public static string CaptureDevice
        {
            get { return captureDevice; }
            set 
            {
                bool raiseEvent = false;
                if (value != captureDevice && playbackDevice != string.Empty && !LoadingAudioSettings)
                    raiseEvent = true;

                captureDevice = value;
                if (raiseEvent && OnAudioConfigurationChanged != null)
                    OnAudioConfigurationChanged(playbackDevice, captureDevice, AudioDeviceCount);
            }
        }

        private static ContactsGrouping contactsGroupingOrder = ContactsGrouping.Gateways;
        public static ContactsGrouping ContactsGroupingOrder
        {
            get { return contactsGroupingOrder; }
            set
            {
                // Raises the event on every assignment, even when the value is unchanged.
                contactsGroupingOrder = value;
                if (OnContactsGroupingUpdated != null)
                    OnContactsGroupingUpdated();
            }
        }

        /// <summary>
        /// No instances are made, since all state is static.
        /// </summary>
        private GlobalConfiguration()
        {
        }

        private static MessengerSettings imSettings = new MessengerSettings();
        /// <summary>
        /// Holds the gateway settings
        /// </summary>
        /// <returns>MessengerSettings</returns>
        public static MessengerSettings GatewaySettings
        {
            get { return imSettings; }
            // Replacing the whole object raises no event.
            set { imSettings = value; }
        }

        /// <summary>
        /// State that holds if we should display the offline contacts
        /// </summary>
        private static bool showOfflineContacts = true;
        public static bool ShowOfflineContacts
        {
            get { return showOfflineContacts; }
            set 
            {
                showOfflineContacts = value;
                if (OnShowOfflineContactsUpdated != null)
                    OnShowOfflineContactsUpdated();
            }
        }
    }
}
