// Stand-in for UnityEngine.UI (uGUI): working replacement for what the game's logic rests on. Graphics hold their values
// (nothing is drawn); Selectable/Button/Toggle/Slider fire their events and move EventSystem.current's selection;
// GraphicRaycaster and ScrollRect do their rectangle math on RectTransforms (screen space = world XY, overlay canvas).
namespace UnityEngine.UI
{
    // Usings sit inside the namespace so EventSystem names the class even if a global namespace `EventSystem` exists.
    using System.Collections.Generic;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => null;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public RectTransform rectTransform
        {
            get { if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>(); return (RectTransform)transform; }
        }
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// These do nothing in this stub, whereas Unity queues the graphic for a layout, mesh or
        /// material rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool useSpriteMesh { get; set; }
        /// <summary>
        /// Leaves the size as it is here, whereas Unity sets sizeDelta from the sprite's own size.
        /// </summary>
        public virtual void SetNativeSize() { }
    }

    /// <summary>
    /// Has no effect colour or distance and changes no mesh, unlike Unity's Shadow, which adds an
    /// offset copy of the graphic's vertices (Outline adds four).
    /// </summary>
    public class Shadow : UIBehaviour
    {
    }

    public class Outline : Shadow { }

    public class ContentSizeFitter : UIBehaviour
    {
        // No text measuring here: layout passes are no-ops.
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, whereas Unity queues the layout under this rect for rebuilding.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        // Graphics under this object whose rect holds the position, top-most (last drawn) first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<Graphic>();
            foreach (var g in GetComponentsInChildren<Graphic>())
            {
                // Only the rectangle decides a hit: neither Image.alphaHitTestMinimumThreshold nor
                // any other raycast filter is asked, unlike Unity.
                if (!g.isActiveAndEnabled || !g.raycastTarget || !(g.transform is RectTransform rt)) continue;
                if (!BlocksRaycasts(g.transform)) continue;
                if (rt.ContainsWorldPoint(eventData.position)) hits.Add(g);
            }
            for (int i = hits.Count - 1; i >= 0; i--)
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hits[i].gameObject, module = this, depth = i, index = resultAppendList.Count,
                    screenPosition = eventData.position
                });
        }

        static bool BlocksRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var cg in t.GetComponents<CanvasGroup>())
                {
                    if (!cg.isActiveAndEnabled) continue;
                    if (!cg.blocksRaycasts) return false;
                    if (cg.ignoreParentGroups) return true;
                }
            return true;
        }
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        static readonly List<Selectable> s_Selectables = new List<Selectable>();
        static bool s_Hooked;
        public static Selectable[] allSelectablesArray { get { s_Selectables.RemoveAll(s => s == null); return s_Selectables.ToArray(); } }

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        /// <summary>
        /// Transition and colors are only stored, so no state change tints the target graphic,
        /// swaps its sprite or animates it, as Unity's Selectable would.
        /// </summary>
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }

        protected override void OnEnable()
        {
            if (!s_Hooked) { s_Hooked = true; Engine.OnReset += () => s_Selectables.Clear(); }
            if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
        }
        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            isPointerInside = isPointerDown = hasSelection = false;
        }

        // Interactable unless a CanvasGroup above says otherwise (up to one that ignores its parents), as Unity does.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var cg in t.GetComponents<CanvasGroup>())
                {
                    if (!cg.isActiveAndEnabled) continue;
                    if (!cg.interactable) return false;
                    if (cg.ignoreParentGroups) return true;
                }
            return true;
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) { eventData.selectedObject = next.gameObject; }
        }

        public virtual Selectable FindSelectableOnLeft() => Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

        Selectable Find(Selectable explicitTarget, Navigation.Mode axisMode, Vector3 dir)
        {
            var mode = m_Navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            if (mode != Navigation.Mode.Automatic && mode != axisMode) return null;
            return FindSelectable(transform.rotation * dir);
        }

        // Nearest interactable selectable in a direction, scored as Unity does (dot / squared distance).
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Measures from this transform's position to each candidate's position, whereas Unity
            // starts at this rect's edge in that direction and aims at each candidate's rect
            // centre, so picks can differ for large or off-centre rects.
            Vector3 from = transform.position;
            float best = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (var sel in allSelectablesArray)
            {
                if (sel == this || !sel.IsInteractable() || !sel.IsActive() || sel.navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = sel.transform.position - from;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best) { best = score; bestPick = sel; }
            }
            return bestPick;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [System.Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        /// <summary>
        /// Has no ToggleGroup or checkmark graphic, whereas Unity's Toggle also switches off the
        /// other toggles in its group and fades its graphic.
        /// </summary>
        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(m_IsOn);
        }
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        [System.Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue = 0f, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }

        /// <summary>
        /// Only the value and the callback change, whereas Unity's Slider also moves its fill and
        /// handle rects and takes drags and move input.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = m_MinValue < m_MaxValue ? Mathf.Clamp(input, m_MinValue, m_MaxValue) : Mathf.Clamp(input, m_MaxValue, m_MinValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [System.Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// Only stored and cleared: nothing here moves the content by velocity, drag or scroll
        /// wheel, as Unity's ScrollRect does each frame.
        /// </summary>
        public Vector2 velocity { get; set; }
        public void StopMovement() => velocity = Vector2.zero;

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        // Content and view bounds (min, size) in the view rect's local space, as Unity's ScrollRect computes them.
        bool Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            viewMin = viewSize = contentMin = contentSize = 0f;
            var view = ViewRect;
            if (m_Content == null || view == null) return false;
            Rect vr = view.rect;
            viewMin = vr.min[axis]; viewSize = vr.size[axis];
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float min = float.PositiveInfinity, max = float.NegativeInfinity;
            foreach (var c in corners) { float p = view.InverseTransformPoint(c)[axis]; min = Mathf.Min(min, p); max = Mathf.Max(max, p); }
            contentMin = min; contentSize = max - min;
            return true;
        }

        float GetNormalized(int axis)
        {
            if (!Bounds(axis, out var vMin, out var vSize, out var cMin, out var cSize)) return 0f;
            if (cSize <= vSize) return vMin > cMin ? 1f : 0f;
            return (vMin - cMin) / (cSize - vSize);
        }

        void SetNormalized(float value, int axis)
        {
            if (!Bounds(axis, out var vMin, out var vSize, out var cMin, out var cSize)) return;
            float hidden = cSize - vSize;
            float newMin = vMin - value * hidden;
            var ap = m_Content.anchoredPosition;
            float delta = newMin - cMin;
            if (Mathf.Abs(delta) < 0.01f) return;
            ap[axis] += delta;
            m_Content.anchoredPosition = ap;
            // Clears both axes and fires the event at once, so one normalizedPosition assignment
            // can fire it twice, whereas Unity zeroes only this axis and raises the event from
            // LateUpdate.
            velocity = Vector2.zero;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }
    }
}
