// Stand-in for the Unity engine (not here): AudioClip decoded from MP3 (NLayer) or PCM WAV, and an AudioSource played by the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        /// <summary>The samples, channels interleaved.</summary>
        internal float[] data = new float[0];

        private AudioClip() { }

        internal int channels = 1, frequency = 44100;
        internal int samples { get { return data.Length / channels; } }

        public float length { get { return samples / (float)frequency; } }

        /// <summary>A clip from a file's bytes: WAV (PCM 8 or 16 bit) or MP3; anything that does not decode has length 0.</summary>
        public static AudioClip Decode(string name, byte[] bytes)
        {
            var clip = new AudioClip { name = name };
            try
            {
                if (bytes.Length >= 12 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF" && Encoding.ASCII.GetString(bytes, 8, 4) == "WAVE")
                    clip.ReadWav(bytes);
                else
                    clip.ReadMp3(bytes);
            }
            catch (Exception)
            {
                clip.data = new float[0];
            }
            return clip;
        }

        void ReadWav(byte[] bytes)
        {
            int bits = 0, pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                int size = (int)Math.Min(BitConverter.ToUInt32(bytes, pos + 4), (uint)(bytes.Length - pos - 8));
                pos += 8;
                if (id == "fmt ")
                {
                    if (BitConverter.ToInt16(bytes, pos) != 1) return;
                    channels = BitConverter.ToInt16(bytes, pos + 2);
                    frequency = BitConverter.ToInt32(bytes, pos + 4);
                    bits = BitConverter.ToInt16(bytes, pos + 14);
                }
                else if (id == "data")
                {
                    if (bits == 8)
                    {
                        data = new float[size];
                        for (int i = 0; i < size; i++) data[i] = (bytes[pos + i] - 128) / 128f;
                    }
                    else if (bits == 16)
                    {
                        data = new float[size / 2];
                        for (int i = 0; i < data.Length; i++) data[i] = BitConverter.ToInt16(bytes, pos + i * 2) / 32768f;
                    }
                    return;
                }
                pos += size + (size & 1);
            }
        }

        void ReadMp3(byte[] bytes)
        {
            using (var mpeg = new NLayer.MpegFile(new MemoryStream(bytes)))
            {
                var all = new List<float>();
                var buffer = new float[16384];
                int n;
                while ((n = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                    for (int i = 0; i < n; i++) all.Add(buffer[i]);
                channels = mpeg.Channels;
                frequency = mpeg.SampleRate;
                data = all.ToArray();
            }
        }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Time;
        private bool paused;

        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;

        public bool isPlaying { get; private set; }

        /// <summary>A new clip stops the one playing and starts at 0.</summary>
        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (m_Clip == value) return;
                Stop();
                m_Clip = value;
            }
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = m_Clip == null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length); }
        }

        /// <summary>Plays the clip from the source's time (0 after Stop or after the clip has ended).</summary>
        public void Play()
        {
            if (m_Clip == null) return;
            isPlaying = true;
            paused = false;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = paused = false;
            m_Time = 0f;
        }

        /// <summary>Plays a clip over the source's own; it changes nothing that can be read back.</summary>
        public void PlayOneShot(AudioClip clip) { }

        void OnEnable() { if (playOnAwake && m_Clip != null) Play(); }

        void OnDisable() { Stop(); }

        // Audio goes on at real speed whatever Time.timeScale is.
        void Update()
        {
            if (!isPlaying) return;
            m_Time += Time.unscaledDeltaTime;
            float length = m_Clip.length;
            if (m_Time < length) return;
            if (loop && length > 0f) m_Time %= length;
            else Stop();
        }

        /// <summary>
        /// The magnitude spectrum of what the source played last: the clip's samples of one channel just before its time,
        /// twice as many as <paramref name="samples"/>, windowed and put through an FFT; silence when it is not playing.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples);
            if (!isPlaying) return;
            int n = samples.Length * 2, ch = m_Clip.channels, c = Math.Min(channel, ch - 1);
            int start = (int)(m_Time * m_Clip.frequency) - n;
            var re = new double[n];
            var im = new double[n];
            double windowSum = 0;
            for (int i = 0; i < n; i++)
            {
                double w = Window(window, i, n);
                windowSum += w;
                int s = start + i;
                if (s >= 0 && s < m_Clip.samples) re[i] = m_Clip.data[s * ch + c] * w;
            }
            Fft(re, im);
            // Scaled so that a sine of amplitude a gives a in its bin, whatever the window.
            for (int k = 0; k < samples.Length; k++)
                samples[k] = (float)(2.0 * volume * Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / windowSum);
        }

        static double Window(FFTWindow window, int i, int n)
        {
            double x = 2 * Math.PI * i / (n - 1);
            switch (window)
            {
                case FFTWindow.Triangle: return 1 - Math.Abs((i - (n - 1) / 2.0) / (n / 2.0));
                case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(x);
                case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(x);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                default: return 1;
            }
        }

        /// <summary>In-place radix-2 FFT; n is a power of two.</summary>
        static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { (re[i], re[j]) = (re[j], re[i]); (im[i], im[j]) = (im[j], im[i]); }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                        int a = i + k, b = a + len / 2;
                        double tr = re[b] * wr - im[b] * wi, ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                    }
            }
        }
    }
}
