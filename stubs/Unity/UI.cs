// Stand-in for the Unity engine's UI (uGUI, TextMeshPro, events, event system): not the real
// engine. Nothing is drawn; text changes are reported through EngineHost.TextChanged.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Canvas canvas => InParent<Canvas>();
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        private string content = "";
        public string text { get => content; set => EngineHost.SetText(this, ref content, value); }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class InputField : Selectable { }
    public class Toggle : Selectable { }
    public class Slider : Selectable { }
    public class ScrollRect : MonoBehaviour { }
    public class LayoutGroup : MonoBehaviour { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        private string content = "";
        public string text { get => content; set => EngineHost.SetText(this, ref content, value); }
    }

    public class TextMeshProUGUI : TMP_Text { }

    // Focused while it is the event system's selected object.
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        private string content = "";
        public string text { get => content; set => content = value ?? ""; }
        public UnityEvent<string> onSubmit { get; set; } = new UnityEvent<string>();
        public UnityEvent<string> onSelect { get; set; } = new UnityEvent<string>();
        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        public void ActivateInputField() => Select();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private GameObject selected;

        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject => selected;

        // Selecting a TMP_InputField invokes its onSelect.
        public void SetSelectedGameObject(GameObject selection)
        {
            if (ReferenceEquals(selection, selected)) return;
            selected = selection;
            // Only a TMP_InputField on the new object hears of the change here; Unity also sends a
            // deselect event to the object losing the selection and a select event to each
            // selectable component on the new one.
            TMP_InputField field = selection != null ? selection.GetComponent<TMP_InputField>() : null;
            if (field != null) field.onSelect.Invoke(field.text);
        }

        void OnEnable() => current = this;

        void OnDisable()
        {
            // Disabling leaves no current event system here; Unity drops this one from its list
            // and makes another enabled event system current if there is one.
            if (current == this) current = null;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped here; Unity's BaseEventData keeps it to serve
        /// currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public enum EventTriggerType { PointerExit, PointerDown, PointerUp, PointerClick }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        internal void Send(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == id) entry.callback.Invoke(data);
        }
    }
}
