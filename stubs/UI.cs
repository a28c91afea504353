// Stand-in for the Unity engine: the UI, event and TextMesh Pro types that src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (Action call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        // The nearest Canvas on this object or above it.
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas found = t.GetComponent<Canvas>();
                    if (found != null) return found;
                }
                return null;
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        internal override string Describe() => Host.Shown(sprite, color);
    }

    public class Text : Graphic
    {
        public string text;
        public Font font;
        public int fontSize;
        public TextAnchor alignment;

        internal override string Describe() => $"text=\"{text}\"";
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        [NonSerialized] public Events.UnityEvent onClick = new Events.UnityEvent();
        public bool interactable = true;
        public Graphic targetGraphic;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Checks only interactable, not whether the button is enabled and its object active,
            // which Unity's Button also requires before it invokes onClick.
            if (interactable) onClick.Invoke();
        }

        internal override string Describe() => $"interactable={interactable}";
    }

    public class Slider : Behaviour
    {
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        private float current;

        // Kept in range, and rounded with wholeNumbers.
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                current = wholeNumbers ? Mathf.RoundToInt(v) : v;
            }
        }

        internal override string Describe() => $"slider={Host.Format(current)}";
    }

    public static class LayoutRebuilder
    {
        // The stand-in has no layout groups, so there is no layout to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;

        internal override string Describe() => $"text=\"{text}\"";
    }
}
