/*
 * Keeps this GameObject alive across scene loads, starting from Start.
 */
using UnityEngine;

public class DontDestroy : MonoBehaviour
{
	void Start()
	{
		DontDestroyOnLoad(this.gameObject);
	}
}
