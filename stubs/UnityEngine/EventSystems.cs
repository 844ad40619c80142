// Stand-in for the Unity engine (UnityEngine.EventSystems): EventSystem.current, pointer event data, handler interfaces, EventTrigger, PhysicsRaycaster (pointer events on 3D colliders), and the dispatch the host uses to send pointer events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseRaycaster : UIBehaviour { }

    // On a camera: the EventSystem sends pointer events to the 3D colliders under the mouse (layers in eventMask)
    public class PhysicsRaycaster : BaseRaycaster
    {
        public LayerMask eventMask = -1;
    }

    public class EventSystem : UIBehaviour
    {
        internal static EventSystem s_Current;
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        [NonSerialized] GameObject m_Selected;

        public static EventSystem current { get => Object.IsNull(s_Current) ? null : s_Current; set => s_Current = value; }
        public GameObject currentSelectedGameObject => m_Selected;
        /// <summary>
        /// Both overloads return the flag the host sets through EngineLoop.PointerOverUI and ignore
        /// pointerId. Unity asks the input module whether the pointer last hit a UI object.
        /// </summary>
        public bool IsPointerOverGameObject() => EngineLoop.PointerOverUI;
        public bool IsPointerOverGameObject(int pointerId) => EngineLoop.PointerOverUI;
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == m_Selected) return;
            var old = m_Selected;
            m_Selected = selected;
            if (old != null) ExecuteEvents.Send(old, EventTriggerType.Deselect, pointer);
            if (selected != null) ExecuteEvents.Send(selected, EventTriggerType.Select, pointer);
        }

        // What the input module does with a PhysicsRaycaster: each frame the nearest collider under the mouse (unless the
        // pointer is over UI) gets PointerEnter/Exit, and on the left button PointerDown/Up/Click
        [NonSerialized] GameObject m_Over, m_Press;
        /// <summary>
        /// Only the first PhysicsRaycaster found and only the left mouse button drive events here,
        /// and no drag, scroll or UI raycasts happen. In Unity the input module merges hits from
        /// every raycaster and handles all three buttons.
        /// </summary>
        void Update()
        {
            var r = FindObjectOfType<PhysicsRaycaster>();
            var cam = r?.GetComponent<Camera>();
            GameObject over = null;
            if (cam != null && !EngineLoop.PointerOverUI && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit, Mathf.Infinity, cam.cullingMask & r.eventMask))
                over = hit.collider.gameObject;
            var data = new PointerEventData(this) { position = Input.mousePosition, pointerEnter = over, pointerPress = m_Press, enterEventCamera = cam, pressEventCamera = cam };
            if (over != m_Over)
            {
                ExecuteEvents.Send(m_Over, EventTriggerType.PointerExit, data);
                ExecuteEvents.Send(m_Over = over, EventTriggerType.PointerEnter, data);
            }
            if (Input.GetMouseButtonDown(0))
                ExecuteEvents.Send(m_Press = over, EventTriggerType.PointerDown, data);
            if (Input.GetMouseButtonUp(0) && m_Press != null)
            {
                ExecuteEvents.Send(m_Press, EventTriggerType.PointerUp, data);
                if (m_Press == over) ExecuteEvents.Send(over, EventTriggerType.PointerClick, data);
                m_Press = null;
            }
        }

        void OnEnable()
        {
            s_Systems.RemoveAll(s => Object.IsNull(s) || s == this);
            s_Systems.Add(this);
            // The newest enabled system becomes current here. Unity keeps the earliest enabled one
            // current until current is set explicitly.
            s_Current = this;
        }
        void OnDisable()
        {
            s_Systems.RemoveAll(s => Object.IsNull(s) || s == this);
            if (s_Current == (object)this) s_Current = s_Systems.LastOrDefault(s => s.isActiveAndEnabled);
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The eventSystem argument is dropped. Unity's BaseEventData keeps it to expose
        /// currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int pointerId { get; set; } = -1;
        public Camera pressEventCamera { get; set; }
        public Camera enterEventCamera { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public enum EventTriggerType
    {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7,
        UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16
    }

    public class EventTrigger : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, ISelectHandler, IDeselectHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        [SerializeField] List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ??= new List<Entry>(); set => m_Delegates = value; }

        internal void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var e in triggers.ToArray())
                if (e.eventID == id) e.callback?.Invoke(eventData);
        }
        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
    }

    // Dispatch used by EngineLoop.SendPointerEvent: enter/exit go to the target and each of its parents;
    // other kinds go to the first object, from the target upwards, that has an active handler for them.
    internal static class ExecuteEvents
    {
        static Action<Component, BaseEventData> Handler(EventTriggerType kind) => kind switch
        {
            EventTriggerType.PointerEnter => (c, d) => (c as IPointerEnterHandler)?.OnPointerEnter((PointerEventData)d),
            EventTriggerType.PointerExit => (c, d) => (c as IPointerExitHandler)?.OnPointerExit((PointerEventData)d),
            EventTriggerType.PointerDown => (c, d) => (c as IPointerDownHandler)?.OnPointerDown((PointerEventData)d),
            EventTriggerType.PointerUp => (c, d) => (c as IPointerUpHandler)?.OnPointerUp((PointerEventData)d),
            EventTriggerType.PointerClick => (c, d) => (c as IPointerClickHandler)?.OnPointerClick((PointerEventData)d),
            EventTriggerType.BeginDrag => (c, d) => (c as IBeginDragHandler)?.OnBeginDrag((PointerEventData)d),
            EventTriggerType.Drag => (c, d) => (c as IDragHandler)?.OnDrag((PointerEventData)d),
            EventTriggerType.EndDrag => (c, d) => (c as IEndDragHandler)?.OnEndDrag((PointerEventData)d),
            EventTriggerType.Scroll => (c, d) => (c as IScrollHandler)?.OnScroll((PointerEventData)d),
            EventTriggerType.Select => (c, d) => (c as ISelectHandler)?.OnSelect(d),
            EventTriggerType.Deselect => (c, d) => (c as IDeselectHandler)?.OnDeselect(d),
            _ => (c, d) => (c as EventTrigger)?.Execute(kind, d),
        };
        static Type Interface(EventTriggerType kind) => kind switch
        {
            EventTriggerType.PointerEnter => typeof(IPointerEnterHandler), EventTriggerType.PointerExit => typeof(IPointerExitHandler),
            EventTriggerType.PointerDown => typeof(IPointerDownHandler), EventTriggerType.PointerUp => typeof(IPointerUpHandler),
            EventTriggerType.PointerClick => typeof(IPointerClickHandler), EventTriggerType.BeginDrag => typeof(IBeginDragHandler),
            EventTriggerType.Drag => typeof(IDragHandler), EventTriggerType.EndDrag => typeof(IEndDragHandler),
            EventTriggerType.Scroll => typeof(IScrollHandler), EventTriggerType.Select => typeof(ISelectHandler),
            EventTriggerType.Deselect => typeof(IDeselectHandler), _ => typeof(EventTrigger),
        };

        static List<Component> Handlers(GameObject go, Type iface) =>
            go.m_Components.Where(c => iface.IsInstanceOfType(c) && !c.m_Destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)).ToList();

        internal static GameObject Send(GameObject target, EventTriggerType kind, BaseEventData data)
        {
            if (Object.IsNull(target)) return null;
            var iface = Interface(kind);
            var call = Handler(kind);
            // Enter and exit reach every ancestor of the target, shared ones included. Unity skips
            // ancestors common to the old and new hover targets, so when the pointer moves between
            // two children of one parent, Unity sends that parent no exit or enter.
            bool all = kind == EventTriggerType.PointerEnter || kind == EventTriggerType.PointerExit;
            GameObject handled = null;
            for (var t = target.transform; t != null; t = t.parent)
            {
                var hs = Handlers(t.gameObject, iface);
                if (hs.Count == 0) continue;
                foreach (var h in hs)
                {
                    try { call(h, data); } catch (Exception ex) { Debug.LogException(ex); }
                }
                handled ??= t.gameObject;
                if (!all) break;
            }
            return handled;
        }
    }
}
