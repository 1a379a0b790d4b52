using UnityEngine;

/// <summary>
/// Line drawn between the stage cards of the list.
/// </summary>
public class LineRectScript : MonoBehaviour
{
}
