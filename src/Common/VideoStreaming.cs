using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace Common
{
    public class VideoStreaming : MonoBehaviour
    {
        RawImage _rawImg;
        public VideoClip videoClip;
        VideoPlayer _videoPlayer;
        VideoSource _videoSource;
        AudioSource _audioSource;

        private void Start()
        {
            // Expects a RawImage on this object or a child.
            _rawImg = gameObject.GetComponentInChildren<RawImage>();
            StartCoroutine(PlayVideo1());
        }

        /// <summary>
        /// Adds a new VideoPlayer and AudioSource on each run, so running it twice leaves duplicate
        /// components.
        /// </summary>
        IEnumerator PlayVideo1()
        {
            _videoPlayer = gameObject.AddComponent<VideoPlayer>();
            _audioSource = gameObject.AddComponent<AudioSource>();

            //Set Video To Play then prepare Audio to prevent Buffering
            _videoPlayer.source = VideoSource.Url;
            // The url is set, but clip is assigned afterwards, and the player uses whichever
            // matches its source setting.
            _videoPlayer.url = "http://www.quirksmode.org/html5/videos/big_buck_bunny.mp4";

            //Set Audio Output to AudioSource
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;

            //Assign the Audio from Video to AudioSource to be played
            _videoPlayer.EnableAudioTrack(0, true);
            // The audio target must be set before Prepare for the track to be routed.
            _videoPlayer.SetTargetAudioSource(0, _audioSource);

            //Set video To Play
            _videoPlayer.clip = videoClip;

            //Prepare Video
            _videoPlayer.Prepare();

            //Wait until video is prepared
            while (!_videoPlayer.isPrepared)
            {
                // Polls once a second and has no timeout.
                yield return new WaitForSeconds(1);
            }

            //Assign the Texture from Video to RawImage to be displayed
            _rawImg.texture = _videoPlayer.texture;

            // Waits 2 more seconds after preparation before playback starts.
            yield return new WaitForSeconds(2);

            //Play Video
            _videoPlayer.Play();
        }

        /// <summary>
        /// Unlike PlayVideo1, this waits at most one second because of the break, then plays
        /// whether or not preparation finished.
        /// </summary>
        IEnumerator PlayVideo()
        {
            _videoPlayer = gameObject.AddComponent<VideoPlayer>();
            _audioSource = gameObject.AddComponent<AudioSource>();

            //Disable Play on Awake for both Video and Audio
            _videoPlayer.playOnAwake = false;
            _audioSource.playOnAwake = false;
            // Pausing the source before playback stops any sound before the video starts.
            _audioSource.Pause();

            //Set Video To Play then prepare Audio to prevent Buffering
            _videoPlayer.source = VideoSource.Url;
            _videoPlayer.url = "http://mirrors.standaloneinstaller.com/video-sample/small.mp4";

            //Set Audio Output to AudioSource
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;

            //Assign the Audio from Video to AudioSource to be played
            _videoPlayer.EnableAudioTrack(0, true);
            _videoPlayer.SetTargetAudioSource(0, _audioSource);

            //Set video To Play
            _videoPlayer.clip = videoClip;

            //Prepare Video
            _videoPlayer.Prepare();

            //Wait until video is prepared
            var waitTime = new WaitForSeconds(1);
            while (!_videoPlayer.isPrepared)
            {
                Settings.PrintLog("Preparing Video");
                //Prepare/Wait for 1 second only
                yield return waitTime;
                //Break out of the while loop after 1 second wait
                break;
            }

            Settings.PrintLog("Done Preparing Video");

            //Assign the Texture from Video to RawImage to be displayed
            _rawImg.texture = _videoPlayer.texture;

            //Play Video
            _videoPlayer.Play();
            //Play Sound
            _audioSource.Play();

            Settings.PrintLog("Playing Video");
            // Logs the whole seconds of video time every frame while playing.
            while (_videoPlayer.isPlaying)
            {
                Settings.PrintLog("Video Time: " + Mathf.FloorToInt((float)_videoPlayer.time));
                yield return null;
            }
            Settings.PrintLog("Done Playing Video");
        }
    }
}
