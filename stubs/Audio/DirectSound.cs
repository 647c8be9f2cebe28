// Stand-in for Managed DirectX's Microsoft.DirectX.DirectSound (Microsoft.DirectX.DirectSound.dll),
// which can't be had: only the device lists GeneralSettingsChildTabPane reads. The devices come from
// NAudio; where it can list none (no DirectSound or WinMM on the machine) the lists are empty.
using System;
using System.Collections;
using System.Collections.Generic;
using NAudio.Wave;

namespace Microsoft.DirectX.DirectSound
{
    /// <summary>
    /// One DirectSound device.
    /// </summary>
    public struct DeviceInformation
    {
        public string Description { get; internal set; }
    }

    /// <summary>
    /// The playback devices, as DirectSoundEnumerate lists them ("Primary Sound Driver" first).
    /// </summary>
    public class DevicesCollection : IEnumerable
    {
        private List<DeviceInformation> devices = new List<DeviceInformation>();

        public DevicesCollection()
        {
            try
            {
                foreach (DirectSoundDeviceInfo device in DirectSoundOut.Devices)
                {
                    devices.Add(new DeviceInformation() { Description = device.Description });
                }
            }
            catch (DllNotFoundException)
            {
            }
        }

        public int Count
        {
            get { return devices.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return devices.GetEnumerator();
        }
    }

    /// <summary>
    /// The capture devices, as DirectSoundCaptureEnumerate lists them: "Primary Sound Capture
    /// Driver" first, then each device. NAudio has no DirectSound capture list, so the devices are
    /// those of WinMM's waveIn.
    /// </summary>
    public class CaptureDevicesCollection : IEnumerable
    {
        private List<DeviceInformation> devices = new List<DeviceInformation>();

        public CaptureDevicesCollection()
        {
            try
            {
                for (int device = 0; device < WaveIn.DeviceCount; device++)
                {
                    if (device == 0)
                    {
                        devices.Add(new DeviceInformation() { Description = "Primary Sound Capture Driver" });
                    }
                    devices.Add(new DeviceInformation() { Description = WaveIn.GetCapabilities(device).ProductName });
                }
            }
            catch (DllNotFoundException)
            {
            }
        }

        public int Count
        {
            get { return devices.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return devices.GetEnumerator();
        }
    }
}
