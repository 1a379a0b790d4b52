// Stand-in for the Unity engine's UI (not here): the EventSystem that holds the selected object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; internal set; }

        void OnEnable() { current = this; }
    }
}
