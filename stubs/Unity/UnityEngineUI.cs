// Stand-in for Unity UI (UnityEngine.UI): data holders. A Text keeps its text, an Image its sprite, a Button's onClick is a
// UnityEvent that Invoke (or the host's click) runs when the button is interactable.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Graphic : UnityEngine.Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public partial class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public partial class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public partial class Button : UnityEngine.Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public bool interactable { get; set; } = true;

        /// <summary>A click as the pointer makes it: runs onClick when active, enabled and interactable.</summary>
        public bool Click()
        {
            if (!isActiveAndEnabled || !interactable) return false;
            onClick.Invoke();
            return true;
        }
    }
}
