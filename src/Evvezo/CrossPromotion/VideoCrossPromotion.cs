/*
 * Plays a promotional video from a URL into a RawImage and routes its sound through an
 * AudioSource. LoadCrossVideo stops any running work, points the player at the URL and waits until
 * it is prepared, then reports true through the callback. ShowAdsVideo later starts playback and
 * fades the image in. Reset stops coroutines, player and audio, and hides the image by setting its
 * alpha to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;
using System;

namespace Evvezo.CrossPromotion
{
    /*
     ** https://docs.unity3d.com/ScriptReference/Video.VideoPlayer.html
     */

    public class VideoCrossPromotion : MonoBehaviour
    {
        public RawImage image;
        public Image panel;
        public VideoPlayer videoPlayer;
        public AudioSource audioSource;
        private string url = string.Empty;

        void Start()
        {
            Application.runInBackground = true;
            // The player and audio source are created here and replace any assigned in the
            // inspector, so the other methods rely on Start having run.
            videoPlayer = gameObject.AddComponent<VideoPlayer>();
            audioSource = gameObject.AddComponent<AudioSource>();
            videoPlayer.playOnAwake = false;
            audioSource.playOnAwake = false;
            //fix lag on play video
            audioSource.Pause();
            Reset();
        }

        public void LoadCrossVideo(string url, float defaultRatio, bool isLoop, Action<bool> callback)
        {
            // The URL is stored before Reset because the routine reads it, and Reset stops any
            // earlier load, so only the latest call can report back.
            this.url = url;

            Reset();
            if (string.IsNullOrEmpty(url))
            {
                callback(false);
            }
            else
            {
                StartCoroutine(LoadCrossVideoRoutine(isLoop, callback));
            }
        }

        public void Reset()
        {
            //Stop Play Video
            StopAllCoroutines();

            if (videoPlayer != null)
            {
                videoPlayer.Stop();
            }

            if (audioSource != null)
            {
                audioSource.Stop();
            }
            
            image.color = new Color(1f,1f,1f,0);
        }

        private IEnumerator LoadCrossVideoRoutine(bool isLoop, Action<bool> callback = null)
        {
            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = url;
            videoPlayer.isLooping = isLoop;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            videoPlayer.EnableAudioTrack(0, true);
            // Track 0 goes to the added AudioSource, which ShowAdsVideoRoutine plays alongside the
            // video.
            videoPlayer.SetTargetAudioSource(0, audioSource);
            yield return new WaitForSeconds(0.1f);
            videoPlayer.Prepare();
            // Polls once per frame, and if preparation never finishes, the callback is never
            // invoked.
            while (!videoPlayer.isPrepared)
            {
                yield return null;
            }
            
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ShowAdsVideo()
        {
            StartCoroutine(ShowAdsVideoRoutine());
        }
        
        private IEnumerator ShowAdsVideoRoutine()
        {
            image.texture = videoPlayer.texture;
            StartCoroutine(RoutineEffectVideo());
            videoPlayer.Play();
            audioSource.Play();
            // When isLooping is set, this keeps running until Reset stops it.
            while (videoPlayer.isPlaying)
            {
                yield return null;
            }

            Debug.Log("Done Playing Video");
        }

        private IEnumerator RoutineEffectVideo()
        {
            // The 21 steps raise alpha from 0 to 1 in steps of 0.05, taking at least 0.63 seconds
            // in all.
            for (int i = 0; i <= 20; i++)
            {
                image.color = new Color(1f, 1f, 1f, i/20f);
                yield return new WaitForSeconds(0.03f);
            }
        }

        private void Update()
        {
        }
    }
}
