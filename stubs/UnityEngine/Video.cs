// Stand-in for the Unity engine (not here): UnityEngine.Video's VideoPlayer (plays a local file for its MP4 duration), VideoSource, VideoAudioOutputMode.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    public class VideoPlayer : Behaviour
    {
        public bool playOnAwake = true;
        public VideoSource source;
        public string url;
        public bool isLooping;
        public VideoAudioOutputMode audioOutputMode;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; private set; }
        double time;
        double length;
        bool audioTrack;
        AudioSource targetAudio;

        public void EnableAudioTrack(ushort trackIndex, bool enabled) => audioTrack = enabled;

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => targetAudio = source;

        string FilePath => url != null && url.StartsWith("file://") ? new Uri(url).LocalPath : url;

        public void Prepare()
        {
            string path = FilePath;
            // Unity reports a finished preparation through prepareCompleted; this stub has no such
            // event, so callers can only poll isPrepared.
            EngineLoop.Post(() => Load(path));
        }

        bool Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
            length = Mp4Duration(File.ReadAllBytes(path));
            // This texture is an empty Texture named after the file and never receives frames,
            // unlike Unity's, which shows the video.
            texture = new Texture { name = Path.GetFileName(path) };
            return isPrepared = true;
        }

        public void Play()
        {
            if (isPrepared || Load(FilePath)) isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = isPrepared = false;
            time = 0;
        }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < length) return;
            if (isLooping && length > 0) time %= length;
            else isPlaying = false;
        }

        // Seconds from the movie header ("mvhd" box) of an MP4 file; 0 when there is none.
        static double Mp4Duration(byte[] b)
        {
            int i = Encoding.ASCII.GetString(b).IndexOf("mvhd", StringComparison.Ordinal);
            if (i < 0 || i + 32 > b.Length) return 0;
            int at = i + (b[i + 4] == 1 ? 24 : 16);
            long timescale = Read(b, at, 4), duration = Read(b, at + 4, b[i + 4] == 1 ? 8 : 4);
            return timescale > 0 ? (double)duration / timescale : 0;
        }

        static long Read(byte[] b, int at, int n)
        {
            long v = 0;
            for (int k = 0; k < n && at + k < b.Length; k++) v = v << 8 | b[at + k];
            return v;
        }
    }
}
