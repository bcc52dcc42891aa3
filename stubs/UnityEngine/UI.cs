// Stand-in for the Unity engine's UI (UnityEngine.UI), events (UnityEngine.Events) and pointer event dispatch
// (UnityEngine.EventSystems), as plain state. Nothing is drawn: a host reads texts, images and values back.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CopyFor(Dictionary<object, object> map);
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveListener(UnityAction call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public int ListenerCount => _calls.Count;
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }

        internal override UnityEventBase CopyFor(Dictionary<object, object> map)
        {
            var e = (UnityEvent)Activator.CreateInstance(GetType());
            e._calls.AddRange(_calls);
            return e;
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public int ListenerCount => _calls.Count;
        public void Invoke(T0 arg) { foreach (var c in _calls.ToArray()) c(arg); }

        internal override UnityEventBase CopyFor(Dictionary<object, object> map)
        {
            var e = (UnityEvent<T0>)Activator.CreateInstance(GetType());
            e._calls.AddRange(_calls);
            return e;
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { public int sortingOrder; public Camera worldCamera; }
    public class CanvasGroup : Behaviour { public float alpha = 1f; public bool interactable = true, blocksRaycasts = true; }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
        Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public int pointerId { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => FindObjectOfType<EventSystem>();
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventTrigger : MonoBehaviour
    {
        public List<Entry> triggers = new List<Entry>();

        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        /// <summary>Sends a pointer event to the entries of that type, as the event system does on a touch.</summary>
        internal void Dispatch(EventTriggerType type, BaseEventData data)
        {
            if (!isActiveAndEnabled || triggers == null) return;
            foreach (var e in triggers.ToArray())
                if (e.eventID == type) e.callback?.Invoke(data);
        }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => (RectTransform)transform;
        /// <summary>
        /// Sets color.a at once and ignores duration and ignoreTimeScale, unlike Unity, which fades
        /// the CanvasRenderer's alpha over the duration and leaves color unchanged.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => color.a = alpha;
        /// <summary>
        /// Does nothing in this stub; Unity resizes the RectTransform to the native pixel size of
        /// the sprite or texture.
        /// </summary>
        public void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public float lineSpacing = 1f;
        public bool resizeTextForBestFit, supportRichText = true;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        float _fillAmount = 1f;
        public Sprite sprite;
        /// <summary>
        /// Reads and writes sprite itself here, unlike Unity, where overrideSprite is a separate
        /// slot that is shown instead of sprite while set and leaves sprite unchanged.
        /// </summary>
        public Sprite overrideSprite { get => sprite; set => sprite = value; }
        public bool preserveAspect;
        public Type type;
        public FillMethod fillMethod;
        public bool fillClockwise = true;
        public int fillOrigin;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }
        /// <summary>
        /// Only records this Selectable in a static field, while Unity's Select goes through the
        /// current EventSystem, which deselects the previously selected object.
        /// </summary>
        public void Select() => selected = this;
        internal static Selectable selected;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A tap on the button: calls its listeners when it is active and interactable.</summary>
        public void Click() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        public Graphic graphic;
        bool _isOn;

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                if (value && group != null) group.NotifyOn(this);
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal void NotifyOn(Toggle on)
        {
            foreach (var t in FindObjectsOfType<Toggle>())
                if (t != on && t.group == this) t.isOn = false;
        }
        public bool AnyTogglesOn() => FindObjectsOfType<Toggle>().Any(t => t.group == this && t.isOn);
        public void SetAllTogglesOff() { foreach (var t in FindObjectsOfType<Toggle>()) if (t.group == this) t.isOn = false; }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : Events.UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        float _value;
        public float value
        {
            get => _value;
            set { var v = Mathf.Clamp(value, minValue, maxValue); if (v == _value) return; _value = v; onValueChanged.Invoke(v); }
        }
    }

    public class Scrollbar : Selectable { public float value, size; }

    public class ScrollRect : UIBehaviour
    {
        Vector2 _normalized;
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public float horizontalNormalizedPosition { get => _normalized.x; set => _normalized.x = Mathf.Clamp01(value); }
        public float verticalNormalizedPosition { get => _normalized.y; set => _normalized.y = Mathf.Clamp01(value); }
        public Vector2 normalizedPosition { get => _normalized; set => _normalized = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); }
    }

    /// <summary>
    /// These layout, mask and effect components have empty bodies, so nothing is arranged, sized,
    /// masked, outlined or shadowed, unlike Unity, where they change child layout and rendering.
    /// </summary>
    public class LayoutElement : UIBehaviour { }
    public class HorizontalLayoutGroup : UIBehaviour { }
    public class VerticalLayoutGroup : UIBehaviour { }
    public class GridLayoutGroup : UIBehaviour { }
    public class ContentSizeFitter : UIBehaviour { }
    public class Mask : UIBehaviour { }
    public class Outline : UIBehaviour { }
    public class Shadow : UIBehaviour { }
}
