using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AssetBundlesHelper : MonoBehaviour
{
	public static AssetBundlesHelper instance;
	/// <summary>
	/// Seconds without any change in progress, not total download time. The stall timer restarts
	/// whenever progress moves.
	/// </summary>
	public float timeOut = 5f;

	void Awake()
	{
		instance = this;
	}

	/*
	* AssetBundle Version
	*/

	#region "Get AssetBundle"

	//bundleURL: Link of file, must include file with its format
	//fileName: Name of file eg. song.mp3
	//result: callback return results with asset (null if not found) and status(Success = 1, NotFound = 3, TimeOut = 4, NoInternet = 2, ...)
	//startProcess ~ endProcess: (range)(0~1, 0~2, 0~3, 1~2, 2~3, ...) eg. you have(startProcess = 0f, endProcess = 2f) and the other(startProcess = 2f, endProcess = 3f), 
	//                          first one will run from 0 to 1 and then second one will run from 2 to 3
	public void GetContent<T>(string bundleURL, string fileName, System.Action<object, int> result, float startProcess = 0f, float endProcess = 1f)
	{
		StartCoroutine(DoGetContent<T>(bundleURL, fileName, result, startProcess, endProcess));
	}

	/// <summary>
	/// Reports through result exactly once, then stops. A file already in persistentDataPath is
	/// never downloaded again.
	/// </summary>
	public IEnumerator DoGetContent<T>(string bundleURL, string fileName, System.Action<object, int> result, float startProcess = 0f, float endProcess = 1f)
	{
		var status = AssetBundleStatus.Checking;
		var fileIsExisted = true;
		
		var elapsedTime = 0f;
		var lastProcess = 0f;
		
		string realPath = "";
		string path = Application.persistentDataPath + "/" + fileName;
		
		// Shortens the URL for logging by keeping the first and last thirds. For a 30-character
		// URL that is chars 0-9, then "...", then chars 20-29. bundleURL must not be null.
		int urlLength = bundleURL.Length / 3;
		string urlSubstring = bundleURL.Substring(0, urlLength) + "..." + bundleURL.Substring(urlLength*2);
		
		//download
		var endDownloadProcess = endProcess;
		// The network is used only when there is no cached file and a URL is given. With an empty
		// URL and no cache, the code goes straight to the Not found branch while status is still
		// Checking.
		if (!File.Exists(path) && !string.IsNullOrEmpty(bundleURL))
		{
			UILogView.Log("[DoGetContent] " + urlSubstring + "\nFileName: " + fileName + "\nFileType" + typeof(T).ToString());
			fileIsExisted = false;
			// The download shows progress up to 90% of endProcess, which leaves the rest for
			// loading. endProcess 1 gives 0.9, and endProcess 3 gives 2.7.
			endDownloadProcess = endProcess * 0.9f;
			if (ConnectionHelper.IsConnected)
			{
				using(WWW www = new WWW(bundleURL))
				{
					while (!www.isDone || (www.progress < 1 && string.IsNullOrEmpty(www.error)))
					{
						// Progress that has not changed adds to the stall time; any change resets
						// it to zero.
						if (lastProcess == www.progress)
						{
							elapsedTime += Time.deltaTime;
						}
						else
						{
							elapsedTime = 0f;
							lastProcess = www.progress;
						}
						
						//Show Processing
						if(OnAssetDownloadProgress != null) 
						{
							OnAssetDownloadProgress.Invoke(LocalizationHelper.Key("Downloading"), www.progress, startProcess, endDownloadProcess);
						}
						
						//Time Out
						if (elapsedTime >= timeOut)
						{
							//This case will happen due to weird connection error/time out of not getting response.
							AnalyticsHelper.instance.LoadContent("Error", "time out");
							UILogView.LogError("[DoGetContent] Error time out"); 
							status = AssetBundleStatus.TimeOut;
							result(null, (int)status);
							yield break;
						}
						yield return null;
					}
					//Error got error in download
					if (www.isDone && !string.IsNullOrEmpty(www.error))
					{ 
						//This case will happen when there is a problem with url.
						AnalyticsHelper.instance.LoadContent("Error", www.error);
						UILogView.LogError("[DoGetContent] Error " + www.error); 
						//https://forum.unity.com/threads/solved-www-error-couldnt-resolve-host-while-www-loading.932175/.
						if (www.error.Contains("Couldn't resolve host name"))
						{
							status = AssetBundleStatus.NoInternet; //No internet
						}
						else
						{
							status = AssetBundleStatus.UrlNotFound;
						}
						result(null, (int)status); //Not found
						yield break;
					}
					//Success save to cache if the file shouldn't exist in cache
					//Already waited for a while and received format
					if (www.isDone && string.IsNullOrEmpty(www.error) && www.bytes.Length > 0)
					{
						var bytes = www.bytes;
						//Save file to cache
						if (File.Exists(path))
						{
							using(FileStream newFile = File.Open(path, FileMode.OpenOrCreate))
							{
								newFile.Write(bytes, 0, bytes.Length);
								newFile.Close();
								UILogView.Log("[DoGetContent] OverrideDone: " + fileName + "\n" + path);
							}
						} 
						else
						{
							using(FileStream newFile = File.Create(path))
							{
								newFile.Write(bytes, 0, bytes.Length);
								newFile.Close();
								UILogView.Log("[DoGetContent] Create Done: " + fileName + "\n" + path);
							}
						}
						
						if (!File.Exists(path))
						{
							UILogView.Log("Wait: File not Exists: " + fileName);
							// status is still Checking at this point.
							result(null, (int)status);
							yield break;
						}
					}
				}
			}
			else
			{
				//This case will happen when phone not connected to internet.
				AnalyticsHelper.instance.LoadContent("Error", "No internet");
				status = AssetBundleStatus.NoInternet; //No internet
				result(null, (int)status);
				yield break;
			}
		}

		if (File.Exists(path))
		{
			UILogView.Log("[DoLoadContent] " + urlSubstring + "\nFileName: " + fileName + "\nFileType" + typeof(T).ToString());
			realPath = "file://" + path;
			using WWW localWWW = new WWW(realPath);
			while (!localWWW.isDone)
			{
				yield return null;
			}
			if (!string.IsNullOrEmpty(localWWW.error))//Bug when non internet
			{
				//This case will happen when network went wrong and downloaded file didn't saved to cache. Or file inverted.
				AnalyticsHelper.instance.LoadContent("Error", localWWW.error);
				UILogView.LogError("[DoLoadContent] Error " + fileName + "\n" + localWWW.error); 
				status = AssetBundleStatus.AssetNotFound; //Maybe internet connection was off
				result(null, (int)status);
				yield break;
			} 
			else
			{
				// A clip with zero length is deleted from the cache so that the next call
				// downloads it again.
				if (typeof(T) == typeof(AudioClip))
				{
					AudioClip audioClip = localWWW.GetAudioClip(false, false);
					if (audioClip.length > 0)
					{
						AnalyticsHelper.instance.LoadContent("Done", string.Empty);
						UILogView.Log("[DoLoadContent] Done " + fileName + " "); 
						status = AssetBundleStatus.Done;
						result(audioClip, (int)status);
						yield break;
					} else
					{
						AnalyticsHelper.instance.LoadContent("Error", "Open file");
						UILogView.LogError("[DoLoadContent] Error Delete " + fileName + " "); 
						File.Delete(path);
						status = AssetBundleStatus.AssetNotFound;
						result(null, (int)status);
						yield break;
					}
				}
				// An empty byte file is also deleted, but it reports AssetNull, whereas an empty
				// clip reports AssetNotFound.
				if (typeof(T) == typeof(byte[]))
				{
					byte[] bytes = localWWW.bytes;
					if (bytes.Length > 0)
					{
						AnalyticsHelper.instance.LoadContent("Done", string.Empty);
						UILogView.Log("[DoLoadContent] Done " + fileName + " "); 
						status = AssetBundleStatus.Done;
						result(bytes, (int)status);
						yield break;
					} else
					{
						AnalyticsHelper.instance.LoadContent("Error", "Open file");
						UILogView.LogError("[DoLoadContent] Error -> Delete " + fileName + " "); 
						File.Delete(path);
						status = AssetBundleStatus.AssetNull;
						result(null, (int)status);
						yield break;
					}
				}
			}
			// Any T other than AudioClip or byte[] reports Done with a null asset.
			status = AssetBundleStatus.Done;
			result(null, (int)status);
			yield break;
		} else
		{
			AnalyticsHelper.instance.LoadContent("Error", "Not found");
			UILogView.LogError("[DoLoadContent] NotFound " + fileName + "\n" + status.ToString()); 
			result(null, (int)status); //Not found
			yield break;
		}
	}

	/// <summary>
	/// Checks the persistentDataPath file cache. The overload taking a version checks Unity's
	/// bundle cache, which is a separate store.
	/// </summary>
	public bool IsCached(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		return File.Exists(path);
	}

	/// <summary>
	/// Any exception is logged and swallowed, so callers get no failure signal.
	/// </summary>
	public void Delete(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		try
		{
			File.Delete(path);
		}
		catch(System.Exception ex)
		{
			UILogView.LogError("[AssetBundlesHelper] Delete: Exception: " + ex.Message);
		}
	}
	#endregion

	#region "Get Asset"

	//<summary>Get file local else get AssetBundle at "bundleURL", return T</summary>
	//bundleURL: Link of the AssetBundle
	//version: increment each time AssetBundle had new changed
	//assetName: eg.Prefabs/LevelImages, without format (NOT LevelImages.prefab)
	//result: callback return result with asset (null if not found) and status(1, 3, 2, 4, 5, 6)
	//startProcess ~ endProcess: (range)(0~1, 0~2, 0~3, 1~2, 2~3, ...) eg. you have(startProcess = 0f, endProcess = 2f) and the other(startProcess = 2f, endProcess = 3f), 
	//                          first one will run from 0 to 1 and then second one will run from 2 to 3
	//unloadsAllAssetsInIheBundle: (default=false)
	public void GetAsset<T>(string bundleURL, int version, string assetName, System.Action<object, int> result, float startProcess = 0f, float endProcess = 1f, bool unloadsAllAssetsInIheBundle = false)
	{
		StartCoroutine(DoGetAsset<T>(bundleURL, version, assetName, result, startProcess, endProcess, unloadsAllAssetsInIheBundle));
	}

	/// <summary>
	/// process is the raw request progress from 0 to 1; listeners map it into startProcess to
	/// endProcess. The event is static, so subscribers stay attached across scenes until they
	/// unsubscribe.
	/// </summary>
	public delegate void AssetDownloadProgressAction(string title, float process, float startProcess, float endProcess);
	public static event AssetDownloadProgressAction OnAssetDownloadProgress;
	public IEnumerator DoGetAsset<T>(string bundleURL, int version, string assetName, System.Action<object, int> result, float startProcess = 0f, float endProcess = 1f, bool unloadsAllAssetsInIheBundle = false)
	{
		UILogView.Log("[DoGetAsset] " + bundleURL + " " + version + " " + assetName + " " + typeof(T).ToString());
		// Unity's bundle cache must be ready before LoadFromCacheOrDownload is used.
		while (!Caching.ready)
			yield return null;
		if (string.IsNullOrEmpty(assetName))
		{
			UILogView.LogError("[DoGetAsset] Error assetName NULL");
			result(null, (int)AssetBundleStatus.AssetNull); 
			yield break;
		}
		
		// The same URL and version are served from the cache; raising version forces a new
		// download.
		using (WWW www = WWW.LoadFromCacheOrDownload(bundleURL, version))
		{
			float elapsedTime = 0f; 
			float lastProcess = 0f;
			while (!www.isDone)
			{
				if (lastProcess == www.progress)
				{
					elapsedTime += Time.deltaTime;
				}
				else
				{
					elapsedTime = 0f;
					lastProcess = www.progress;
				}
				if(OnAssetDownloadProgress != null) 
				{
					OnAssetDownloadProgress(LocalizationHelper.Key("Downloading"), www.progress, startProcess, endProcess);
				}
				if (elapsedTime >= timeOut)
				{
					//This case will happen due to weird connection error/time out of not getting response.
					UILogView.LogError("[DoGetAsset] Error time out"); result(null, (int)AssetBundleStatus.TimeOut);
					yield break;
				}
				yield return null;
			}
			
			if (!string.IsNullOrEmpty(www.error))
			{
				//This case will happen when there is a problem with url.
				UILogView.LogError("[DoGetAsset] Error " + www.error); 
				//https://forum.unity.com/threads/solved-www-error-couldnt-resolve-host-while-www-loading.932175/.
				if (www.error.Contains("Couldn't resolve host name"))
				{
					result(null, (int)AssetBundleStatus.NoInternet); //Not found
				}
				else
				{
					result(null, (int)AssetBundleStatus.UrlNotFound); //Not found
				}
				yield break;
			}
			if (www.isDone && www.assetBundle != null)
			{
				AssetBundle bundle = www.assetBundle;
				//Check asset exists
				var names = bundle.GetAllAssetNames();
				// The bundle reports its names in lower case, so this is a substring test on the
				// lower-cased assetName: any name that contains it passes.
				if (names.Any(x => x.Contains(assetName.ToLower())))
				{
					var request = bundle.LoadAssetAsync<T>(assetName);
					while (!request.isDone) { yield return null; }
					if (request.isDone && request.asset != null)
					{
						if(OnAssetDownloadProgress != null) 
						{
							// Full progress is reported only after the asset itself has loaded.
							OnAssetDownloadProgress("Processing...", 1f, startProcess, endProcess);
						}
						UILogView.Log("[DoGetAsset] Done " + assetName + " "); result(request.asset, (int)AssetBundleStatus.Done);
					} else {
						UILogView.LogError("[DoGetAsset] Error " + assetName + " asset NULL"); result(null, (int)AssetBundleStatus.AssetNull);
					}
				}
				else {
					UILogView.LogError("[DoGetAsset] Error " + assetName + " not found in AssetBundle"); result(null, (int)AssetBundleStatus.AssetNotFound);
				}
				// With false, the bundle is freed but the asset already returned stays usable.
				// With true, that asset is destroyed as well.
				bundle.Unload(unloadsAllAssetsInIheBundle);
			}
			else {
				UILogView.LogError("[DoGetAsset] Error assetBundle NULL"); result(null, (int)AssetBundleStatus.bundleNull); 
			}
		}
	}

	public bool IsCached(string bundleURL, int version)
	{
		return Caching.IsVersionCached(bundleURL, version);
	}
	#endregion

	#region "Get AssetBundle"
	//<summary>Get AssetBundle at "bundleURL", </summary>
	//bundleURL: Link of the AssetBundle
	//version: increment each time AssetBundle had new changed
	//result: callback return result with AssetBundle (null if not found) and status(1, 3, 2, 4, 5, 6)
	//startProcess ~ endProcess: (range)(0~1, 0~2, 0~3, 1~2, 2~3, ...) eg. you have(startProcess = 0f, endProcess = 2f) and the other(startProcess = 2f, endProcess = 3f), 
	//                          first one will run from 0 to 1 and then second one will run from 2 to 3
	public void GetAssetBundle(string bundleURL, int version, System.Action<AssetBundle, int> result, float startProcess = 0f, float endProcess = 1f)
	{
		StartCoroutine(DoGetAssetBundle(bundleURL, version, result, startProcess, endProcess));
	}

	/// <summary>
	/// The bundle is handed to the caller without being unloaded, so the caller must call Unload on
	/// it. No progress events are raised here.
	/// </summary>
	public IEnumerator DoGetAssetBundle(string bundleURL, int version, System.Action<AssetBundle, int> result, float startProcess = 0f, float endProcess = 1f)
	{
		while (!Caching.ready)
			yield return null;
		using (WWW www = WWW.LoadFromCacheOrDownload(bundleURL, version))
		{
			float elapsedTime = 0f;
			float lastProcess = 0f;
			while (!www.isDone)
			{
				if (lastProcess == www.progress)
				{
					elapsedTime += Time.deltaTime;
				}
				else
				{
					elapsedTime = 0f;
					lastProcess = www.progress;
				}
				if (elapsedTime >= timeOut)
				{
					UILogView.LogError("[DoGetAsset] Error time out"); result(null, (int)AssetBundleStatus.TimeOut);
					yield break;
				}
				yield return null;
			}

			if (!string.IsNullOrEmpty(www.error))
			{
				UILogView.LogError("[DoGetAssetBundle] Error " + www.error); 
				//https://forum.unity.com/threads/solved-www-error-couldnt-resolve-host-while-www-loading.932175/.
				if (www.error.Contains("Couldn't resolve host name"))
				{
					result(null, (int)AssetBundleStatus.NoInternet); //Not found
				}
				else
				{
					result(null, (int)AssetBundleStatus.UrlNotFound); //Not found
				}
				yield break;
			}
			if (www.isDone && www.assetBundle != null)
			{
				UILogView.Log("[DoGetAssetBundle] Done "); result(www.assetBundle, (int)AssetBundleStatus.Done);
			}
			else {
				UILogView.LogError("[DoGetAssetBundle] Error  assetBundle NULL"); result(null, (int)AssetBundleStatus.bundleNull); 
			}
		}
	}
	#endregion
}
