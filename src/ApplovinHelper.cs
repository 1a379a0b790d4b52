using System;
using UnityEngine;


/// <summary>
/// Start only writes a log line; the catch keeps any logging exception inside Start.
/// </summary>
public class ApplovinHelper : MonoBehaviour
{
	public string sdkKey = "YOUR_APPLOVIN_SDK_KEY";

    // Start is called before the first frame update
    void Start()
    {
		try
		{
			UILogView.Log("Applovin Initialized");
		}
		catch (Exception ex)
		{
			UILogView.LogError("Applovin initialized: " + ex.Message);
		}
    }
}
