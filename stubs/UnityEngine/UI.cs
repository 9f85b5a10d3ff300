// Stand-in for Unity's uGUI (UnityEngine.UI: Text, Image, Button, Toggle, Slider), its events
// (UnityEngine.Events) and EventSystem (UnityEngine.EventSystems). Components keep their values;
// Button.onClick, Toggle and Slider events are invoked by the host or by setting the value.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _Listeners.Add(call);
        public void RemoveAllListeners() => _Listeners.Clear();
        public void Invoke() { foreach (var l in _Listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _Listeners.Add(call);
        public void RemoveAllListeners() => _Listeners.Clear();
        public void Invoke(T0 arg0) { foreach (var l in _Listeners.ToArray()) l(arg0); }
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
        public float fillAmount { get; set; } = 1;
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
        public class ToggleEvent : UnityEvent<bool> { }
        private bool _IsOn = true;
        public ToggleEvent onValueChanged { get; private set; } = new ToggleEvent();
        /// <summary>Setting a different value fires onValueChanged.</summary>
        public bool isOn
        {
            get => _IsOn;
            set { if (_IsOn == value) return; _IsOn = value; onValueChanged.Invoke(value); }
        }
        internal override void _AfterClone() => onValueChanged = new ToggleEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        private float _Value;
        public SliderEvent onValueChanged { get; private set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        /// <summary>Clamped to [minValue, maxValue]; a change fires onValueChanged.</summary>
        public float value
        {
            get => _Value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (_Value == v) return;
                _Value = v; onValueChanged.Invoke(v);
            }
        }
        internal override void _AfterClone() => onValueChanged = new SliderEvent();
    }
}
