using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Evvezo.Utils;
using UnityEngine;

namespace Evvezo.CrossPromotion
{
    public class DownloadFileUtil : SingletonMono<DownloadFileUtil>
    {
        /// <summary>
        /// POSTs json to url and hands the finished WWW to callback.
        /// </summary>
        public void OnReportToServer(string url, string json, Action<WWW> callback)
        {
            var headers = new Dictionary<string, string>();
            headers["Content-Type"] = "application/json";
            StartCoroutine(ReportRoutine(new WWW(url, Encoding.UTF8.GetBytes(json), headers), callback));
        }

        private IEnumerator ReportRoutine(WWW www, Action<WWW> callback)
        {
            while (!www.isDone)
            {
                yield return null;
            }

            // A null callback is allowed; the request still runs to completion.
            if (callback != null)
            {
                callback(www);
            }
        }
    }
}
