// Pointer events as Unity's input module and OnMouse* messages send them: to the UI under a point, or to a named object.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    public static class Pointer
    {
        /// <summary>
        /// The pressed object is also set as the entered object, as if the pointer had moved onto
        /// it.
        /// </summary>
        static PointerEventData Data(Vector2 pos, GameObject press) => new PointerEventData(EventSystem.current) { position = pos, pressPosition = pos, button = PointerEventData.InputButton.Left, pointerPress = press, pointerEnter = press };

        /// <summary>Where an object is on the screen: a UI rect's centre on an overlay canvas, else its world position through the main camera.</summary>
        public static Vector2 ScreenPointOf(GameObject go)
        {
            var canvas = go.GetComponentInParent<Canvas>();
            // On an overlay canvas, world corners are screen pixels. Corner 0 is bottom-left and
            // corner 2 is top-right, so their midpoint is the centre.
            if (go.transform is RectTransform rt && canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                var c = new Vector3[4]; rt.GetWorldCorners(c);
                return (c[0] + c[2]) / 2f;
            }
            var cam = Camera.main;
            // Without a main camera, the world position is used as a screen point.
            return cam != null ? (Vector2)cam.WorldToScreenPoint(go.transform.position) : (Vector2)go.transform.position;
        }

        public static void Down(GameObject go, Vector2 pos)
        {
            // The handler lookup walks up the parents. Falling back to the object itself lets the
            // send find nothing instead of passing null.
            var target = ExecuteEvents.GetEventHandler<IPointerDownHandler>(go) ?? go;
            ExecuteEvents.Execute<IPointerDownHandler>(target, Data(pos, go), (h, d) => h.OnPointerDown(d));
            Mouse(go, "OnMouseDown");
        }
        public static void Up(GameObject go, Vector2 pos, bool click)
        {
            var data = Data(pos, go);
            var up = ExecuteEvents.GetEventHandler<IPointerUpHandler>(go);
            if (up != null) ExecuteEvents.Execute<IPointerUpHandler>(up, data, (h, d) => h.OnPointerUp(d));
            if (click)
            {
                var target = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
                if (target != null) ExecuteEvents.Execute<IPointerClickHandler>(target, data, (h, d) => h.OnPointerClick(d));
            }
            Mouse(go, "OnMouseUp");
            // OnMouseUpAsButton follows OnMouseUp and only when the release counts as a click.
            if (click) Mouse(go, "OnMouseUpAsButton");
        }
        public static void Drag(GameObject go, Vector2 from, Vector2 to)
        {
            var data = Data(from, go);
            // A drag handler wins over a begin-drag handler, so all of the drag's events reach the
            // same object.
            var target = ExecuteEvents.GetEventHandler<IDragHandler>(go) ?? ExecuteEvents.GetEventHandler<IBeginDragHandler>(go) ?? go;
            Input.PressMouse(0, from);
            ExecuteEvents.Execute<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown(d));
            ExecuteEvents.Execute<IBeginDragHandler>(target, data, (h, d) => h.OnBeginDrag(d));
            // The drag is one step: the delta is the whole distance from start to end.
            data.position = to; data.delta = to - from; data.dragging = true;
            Input.mousePosition = to;
            ExecuteEvents.Execute<IDragHandler>(target, data, (h, d) => h.OnDrag(d));
            Mouse(go, "OnMouseDrag");
            ExecuteEvents.Execute<IEndDragHandler>(target, data, (h, d) => h.OnEndDrag(d));
            ExecuteEvents.Execute<IPointerUpHandler>(target, data, (h, d) => h.OnPointerUp(d));
            Input.ReleaseMouse(0, to);
        }

        /// <summary>Left button (and a touch) down at a screen point: the topmost UI target under it, else a collider, gets the press.</summary>
        public static GameObject Press(Vector2 pos)
        {
            Input.PressMouse(0, pos);
            Input.SetTouches(new[] { new Touch { fingerId = 0, position = pos, phase = TouchPhase.Began, tapCount = 1 } });
            // UI is checked first, so a button over a sprite takes the press.
            var target = UiAt(pos) ?? ColliderAt(pos);
            if (target != null) Down(target, pos);
            return target;
        }
        public static void Release(Vector2 pos, GameObject target)
        {
            Input.ReleaseMouse(0, pos);
            Input.SetTouches(new[] { new Touch { fingerId = 0, position = pos, phase = TouchPhase.Ended, tapCount = 1 } });
            // The second test catches a target destroyed while held. A click counts only if the
            // release point still hits the pressed object.
            if (target != null && target) Up(target, pos, (UiAt(pos) ?? ColliderAt(pos)) == target);
        }
        static GameObject UiAt(Vector2 pos)
        {
            var es = EventSystem.current;
            if (es == null) return null;
            var hits = new List<RaycastResult>();
            es.RaycastAll(new PointerEventData(es) { position = pos }, hits);
            // RaycastAll sorts the topmost hit first. With no hit, the default result has a null
            // gameObject.
            return hits.FirstOrDefault().gameObject;
        }
        static GameObject ColliderAt(Vector2 pos)
        {
            var cam = Camera.main;
            if (cam == null) return null;
            return Physics2D.OverlapPoint(cam.ScreenToWorldPoint(pos))?.gameObject;
        }
        static void Mouse(GameObject go, string message)
        {
            // Unity sends OnMouse messages only to objects with a collider. Only active, enabled
            // behaviours get them.
            if (go.GetComponent<Collider2D>() == null && go.GetComponent<Collider>() == null) return;
            foreach (var mb in go.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled).ToList()) Runtime.Call(mb, message);
        }
    }
}
