// Host API for UI events (not part of Unity's API): the host's stand-in for the input module, sending pointer,
// submit, move and selection events to a GameObject's handlers as a player's click or key press would.
namespace UnityEngine
{
    using UnityEngine.EventSystems;

    public static partial class Engine
    {
        static PointerEventData Pointer(GameObject go) =>
            new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerEnter = go, pointerPress = go, position = mousePosition, clickCount = 1 };

        public static void PointerEnter(GameObject go) => ExecuteEvents.Execute(go, Pointer(go), ExecuteEvents.pointerEnterHandler);
        public static void PointerExit(GameObject go) => ExecuteEvents.Execute(go, Pointer(go), ExecuteEvents.pointerExitHandler);
        // A left click: pointer down (selects a Selectable), up, then click (Button.onClick, Toggle, IPointerClickHandler).
        public static void Click(GameObject go)
        {
            var e = Pointer(go);
            ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerClickHandler);
        }
        // Submit/cancel/move go to the given object, or to the current selection when go is null.
        public static void Submit(GameObject go = null) => ExecuteEvents.Execute(go ?? EventSystem.current?.currentSelectedGameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        public static void Cancel(GameObject go = null) => ExecuteEvents.Execute(go ?? EventSystem.current?.currentSelectedGameObject, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
        public static void Move(MoveDirection dir, GameObject go = null) =>
            ExecuteEvents.Execute(go ?? EventSystem.current?.currentSelectedGameObject, new AxisEventData(EventSystem.current) { moveDir = dir }, ExecuteEvents.moveHandler);
        public static void Select(GameObject go) => EventSystem.current?.SetSelectedGameObject(go);
    }
}
