// Stand-in for Unity's uGUI (UnityEngine.UI: Text, Image, Button, Toggle, Slider), its events
// (UnityEngine.Events) and EventSystem (UnityEngine.EventSystems). Components keep their values;
// Button.onClick is invoked by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _Listeners.Add(call);
        public void Invoke() { foreach (var l in _Listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => gameObject.GetComponent<RectTransform>() ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform));
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
        internal override void _AfterClone() => onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; } = true;
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// The value setter below only clamps. Unity's Slider also rounds when wholeNumbers is set
        /// and invokes onValueChanged on a change, but no event is raised here.
        /// </summary>
        private float _Value;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        /// <summary>Clamped to [minValue, maxValue].</summary>
        public float value { get => _Value; set => _Value = Mathf.Clamp(value, minValue, maxValue); }
    }
}
