// Stand-in for Unity's events, uGUI, EventSystem, TextMesh Pro and URP settings (not the real engine).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action listeners;
        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T>
    {
        Action<T> listeners;
        public void AddListener(Action<T> call) => listeners += call;
        public void Invoke(T arg) => listeners?.Invoke(arg);
    }
}

namespace UnityEngine.UI
{
    /// <summary>Host: what the UI raycast hits, with its rectangle in screen pixels.</summary>
    public class Graphic : Behaviour
    {
        public Rect rect;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Behaviour
    {
        float current;
        public float minValue = 0f;
        public float maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Behaviour
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Behaviour { }
    public class InputField : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>Host: the control that keyboard and gamepad navigation start from.</summary>
        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable() => current = this;

        void OnDisable()
        {
            if (current == this) current = null;
        }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>The active UI objects whose screen rectangle holds the pointer.</summary>
        public void RaycastAll(PointerEventData eventDataPointer, List<RaycastResult> raycastResults)
        {
            // Results keep the order the graphics are enumerated in and only the enabled flag is
            // checked; Unity's EventSystem sorts hits front to back.
            raycastResults.Clear();
            foreach (UI.Graphic graphic in Engine.All<UI.Graphic>())
                if (graphic.enabled && graphic.rect.Contains(eventDataPointer.position))
                    raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text;
        public UnityEngine.Color color = UnityEngine.Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : UnityEngine.Behaviour
    {
        /// <summary>The chosen option; -1 when a dropdown with a placeholder has none.</summary>
        public int value;
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour { }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : Object
    {
        private int m_DefaultRendererIndex;
    }
}
