// Stand-in for the Unity engine's video player: a clip or URL prepares by the end of the frame (as the engine
// prepares in the background, never within the call) and plays as plain state;
// the host raises the end of the video with Finish().
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;

        public VideoSource source;
        public string url;
        public VideoClip clip;
        public bool playOnAwake = true, isLooping;
        public VideoRenderMode renderMode;
        public RenderTexture targetTexture;
        public double time;
        public VideoAudioOutputMode audioOutputMode;
        public VideoAspectRatio aspectRatio;
        public AudioSource TargetAudioSource { get; private set; }
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => TargetAudioSource = source;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; private set; }

        public void Prepare() => Player.Schedule(0f, Ready);

        void Ready()
        {
            if (destroyed || isPrepared) return;
            isPrepared = source == VideoSource.Url ? !string.IsNullOrEmpty(url) : clip != null;
            if (!isPrepared) return;
            texture = new Texture2D(Screen.width, Screen.height);
            prepareCompleted?.Invoke(this);
        }

        public void Play() { if (!isPrepared) Ready(); isPlaying = isPrepared; }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; time = 0; }

        /// <summary>The video reaches its end, as the decoder would tell.</summary>
        public void Finish() { if (!isLooping) isPlaying = false; loopPointReached?.Invoke(this); }
    }
}
