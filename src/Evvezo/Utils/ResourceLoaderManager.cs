/*
 * Downloads a URL on the singleton's coroutine, polling once per frame, and retries after a fixed
 * delay when the request reports an error. The callback receives the last WWW, successful or not.
 * Each failed attempt that is followed by a retry is disposed first, but the one handed to the
 * callback is not. FreeMemory only forces a garbage collection.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Evvezo.Utils
{
    public class ResourceLoaderManager : SingletonMono<ResourceLoaderManager>
    {
        /// <summary>
        /// Downloads url, trying again up to retry times with delay seconds between, and hands the
        /// last WWW to callback.
        /// </summary>
        public void DownLoadWWW(string url, Action<WWW> callback, int retry, float delay)
        {
            StartCoroutine(DownLoadRoutine(url, callback, retry, delay));
        }

        private IEnumerator DownLoadRoutine(string url, Action<WWW> callback, int retry, float delay)
        {
            WWW www;
            while (true)
            {
                www = new WWW(url);
                while (!www.isDone)
                {
                    yield return null;
                }

                // retry counts extra attempts. With retry 2 and every attempt failing, the checks
                // read 2, 1 and then 0, so three requests run in all. With retry 0 or below, the
                // first failure ends the loop at once.
                if (string.IsNullOrEmpty(www.error) || retry-- <= 0)
                {
                    break;
                }

                www.Dispose();
                yield return new WaitForSeconds(delay);
            }

            if (callback != null)
            {
                callback(www);
            }
        }

        public void FreeMemory()
        {
            GC.Collect();
        }
    }
}
