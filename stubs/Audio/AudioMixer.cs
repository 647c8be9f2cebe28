// Stand-in for WaveLib.AudioMixer (the WinMM mixer wrapper), which can't be had: only the names of
// the default playback and recording mixers that GeneralSettingsChildTabPane reads. The names come
// from NAudio (WinMM device 0); where it can list none they are empty.
using System;
using NAudio.Wave;

namespace WaveLib.AudioMixer
{
    /// <summary>
    /// The playback and the recording mixer.
    /// </summary>
    public class Mixers
    {
        public Mixer Playback { get; private set; }
        public Mixer Recording { get; private set; }

        public Mixers()
        {
            Playback = new Mixer(MixerType.Playback);
            Recording = new Mixer(MixerType.Recording);
        }
    }

    internal enum MixerType
    {
        Playback,
        Recording
    }

    /// <summary>
    /// One mixer, the first device of its kind.
    /// </summary>
    public class Mixer
    {
        public MixerDetail DeviceDetail { get; private set; }

        internal Mixer(MixerType mixerType)
        {
            DeviceDetail = new MixerDetail();
            try
            {
                if (mixerType == MixerType.Playback && WaveOut.DeviceCount > 0)
                {
                    DeviceDetail.MixerName = WaveOut.GetCapabilities(0).ProductName;
                }
                else if (mixerType == MixerType.Recording && WaveIn.DeviceCount > 0)
                {
                    DeviceDetail.MixerName = WaveIn.GetCapabilities(0).ProductName;
                }
            }
            catch (DllNotFoundException)
            {
            }
        }
    }

    /// <summary>
    /// The details of a mixer.
    /// </summary>
    public class MixerDetail
    {
        public string MixerName = string.Empty;
    }
}
