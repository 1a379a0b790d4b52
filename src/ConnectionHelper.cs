/*
 * Reports reachability through the static IsConnected, which queries
 * Application.internetReachability on every read and copies the result into the singleton's stage
 * field. Awake must have assigned instance before the first read.
 */
using UnityEngine;

public class ConnectionHelper : MonoBehaviour
{
	public ConnectionStage stage;
	static bool isConnected;

	public static ConnectionHelper instance = null;
	void Awake()
	{
		instance = this;
	}
	public static bool IsConnected
	{
		get
		{
			// IsChecking is overwritten by the switch within the same call.
			instance.stage = ConnectionStage.IsChecking;
			switch (Application.internetReachability)
			{
				// Local network and carrier data both count as connected. Anything else counts as
				// disconnected.
				case NetworkReachability.ReachableViaLocalAreaNetwork:
					instance.stage = ConnectionStage.IsConnected;
					isConnected = true;
					break;

				case NetworkReachability.ReachableViaCarrierDataNetwork:
					instance.stage = ConnectionStage.IsConnected;
					isConnected = true;
					break;

				default:
					instance.stage = ConnectionStage.IsDisconnected;
					isConnected = false;
					break;
			}
			return isConnected;
		}
	}
}
