using UnityEngine;
using UnityEngine.UI;


public class TouchPanelEventScript : MonoBehaviour
{
    void Update()
    {
        // Sends each left-button press to the player's TouchHandle, except presses in the
        // 100-pixel square in the top-left corner (mouse y counts up from the bottom).
        if (Input.GetMouseButtonDown(0))
        {
            var mousePosition = (Vector2)Input.mousePosition;
            if (mousePosition.x < 100 && mousePosition.y > Screen.height - 100)
            {
                return;
            }
            MapRegenaration.instance.player.TouchHandle();
        }
    }
}
