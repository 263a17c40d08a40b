// Stand-in for UnityEngine.EventSystems: working replacement. EventSystem keeps the current selection and sends
// OnSelect/OnDeselect; ExecuteEvents delivers events to the handler interfaces; pointer events come from the host (Engine.Click...).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir { get; set; }
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
    }

    public struct RaycastResult
    {
        GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public int index;
        public int depth;
        public Vector2 screenPosition;
        public bool isValid => module != null && gameObject != null;
        public void Clear() { this = default; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    /// <summary>
    /// These values match Unity's numbering, so serialized eventID numbers keep their meaning. The
    /// gaps are Unity's drag, drop, scroll, update-selected and move kinds, which this EventTrigger
    /// never fires.
    /// </summary>
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Select = 9, Deselect, Submit = 15, Cancel }

    // A scene's pointer and selection events wired to callbacks, as its data holds them.
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID = EventTriggerType.PointerClick; public TriggerEvent callback = new TriggerEvent(); }
        [SerializeField] List<Entry> m_Delegates = new List<Entry>();
        public List<Entry> triggers { get => m_Delegates; set => m_Delegates = value; }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var e in m_Delegates.ToArray()) if (e.eventID == id) e.callback?.Invoke(eventData);
        }
        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
        public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
        public virtual void OnCancel(BaseEventData eventData) => Execute(EventTriggerType.Cancel, eventData);
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        static bool s_Hooked;
        static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            // Engine.OnReset also empties the list of systems here, which has no counterpart in
            // Unity.
            Engine.OnReset += () => s_Systems.Clear();
        }

        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set { int i = s_Systems.IndexOf(value); if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); } }
        }

        [SerializeField] GameObject m_FirstSelected;
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        protected override void OnEnable() { Hook(); if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); }
        protected override void Start()
        {
            if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T t)) throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
            return t;
        }

        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));

        static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => GetEventList<T>(go).Count > 0;

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = GetEventList<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var go = GetEventHandler<T>(root);
            if (go != null) Execute(go, eventData, callbackFunction);
            return go;
        }
    }
}
