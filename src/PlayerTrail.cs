using UnityEngine;

/// <summary>
/// Trail drawn behind the player ball; a character view holds one.
/// </summary>
public class PlayerTrail : MonoBehaviour
{
}
