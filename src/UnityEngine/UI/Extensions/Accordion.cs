/*
 * Accordion group component that needs a vertical layout, a content size fitter and a toggle group
 * on the same object. Its serialized fields hold whether sections change instantly or tween, and
 * the transition duration.
 */
namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
    [RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
    public class Accordion : MonoBehaviour
    {
        public enum Transition
        {
            Instant,
            Tween
        }
        
        [SerializeField]
        private Transition        m_Transition      = Transition.Instant;
        /// <summary>
        /// Starts at 0.3; the property setter applies no range check.
        /// </summary>
        [SerializeField]
        private float             m_TransitionDuration = 0.3f;
        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public float transitionDuration
        {
            get { return m_TransitionDuration; }
            set { m_TransitionDuration = value; }
        }
    }
}
