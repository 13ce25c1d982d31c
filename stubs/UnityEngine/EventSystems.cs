// Stand-in for the Unity engine (UnityEngine.EventSystems): pointer events that the host sends to the objects under a point.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData { public GameObject selectedObject => EventSystem.current?.currentSelectedGameObject; }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        public int pointerId { get; set; } = -1;
        public int clickCount { get; set; } = 1;
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public Camera pressEventCamera { get; set; }
        public Camera enterEventCamera { get; set; }
        public bool dragging { get; set; }
    }
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance { get; set; }
        public int depth { get; set; }
        public Vector2 screenPosition { get; set; }
        public Vector3 worldPosition { get; set; }
        public bool isValid => gameObject != null;
    }

    public class UIBehaviour : MonoBehaviour { }
    public abstract class BaseRaycaster : UIBehaviour { }
    public abstract class BaseInputModule : UIBehaviour { }
    public class PointerInputModule : BaseInputModule { }
    public class StandaloneInputModule : PointerInputModule { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentSystem;
        /// <summary>
        /// On read, falls back to the first EventSystem found in the scene; Unity sets current when
        /// an EventSystem is enabled.
        /// </summary>
        public static EventSystem current { get => currentSystem != null ? currentSystem : (currentSystem = FindObjectOfType<EventSystem>()); set => currentSystem = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        /// <summary>
        /// pointerId is ignored and a fresh raycast is made at Input.mousePosition; Unity checks
        /// the last raycast it stored for that pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            var data = new PointerEventData(this) { position = Input.mousePosition };
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            return hits.Count > 0;
        }
        /// <summary>Every GraphicRaycaster's hits under the point, topmost canvas first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Only the raycasters are ordered, by their canvas sortingOrder, and the combined list
            // is not sorted afterwards; Unity sorts all results together by sorting layer, order
            // and depth.
            foreach (var r in FindObjectsOfType<UI.GraphicRaycaster>().OrderByDescending(r => r.GetComponent<Canvas>()?.sortingOrder ?? 0))
                r.Raycast(eventData, raycastResults);
        }
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }
    /// <summary>
    /// Only pointer and drag events reach the triggers here; Unity's EventTrigger also handles
    /// Drop, Scroll, selection, Move, Submit and Cancel, so entries with those ids never fire.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID = EventTriggerType.PointerClick; public TriggerEvent callback = new TriggerEvent(); }
        [SerializeField] List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ?? (m_Delegates = new List<Entry>()); set => m_Delegates = value; }
        void Execute(EventTriggerType id, BaseEventData data) { foreach (var e in triggers.ToList()) if (e.eventID == id) e.callback?.Invoke(data); }
        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
    }

    /// <summary>Sends a pointer event to every handler of that kind on an object, as Unity's ExecuteEvents does.</summary>
    public static class ExecuteEvents
    {
        public static bool Execute<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var h in handlers)
            {
                try { call(h, data); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            return handlers.Count > 0;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }
    }
}
