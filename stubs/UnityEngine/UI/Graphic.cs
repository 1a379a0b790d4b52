// Stand-in for the Unity engine's UI (not here): Graphic, Text, Image, RawImage.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Text : Graphic
    {
        /// <summary>
        /// Plain field here; Unity's text setter also marks vertices dirty.
        /// </summary>
        public string text;
    }

    public class Image : Graphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}
