// Stand-in for Unity's EventSystem with its standalone input module and graphic raycaster:
// it finds the UI graphics under a screen point (a screen-space canvas, world position in
// pixels), sends pointer down and up to the object pressed, and a click when it is released
// over that object.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Update watches mouse button 0. On a press it asks RaycastAll for hits, whose depth-first
    /// walk of active root hierarchies is reversed so the last graphic visited comes first, picks
    /// the press target above the top hit and sends pointer down. On release it sends pointer up,
    /// and a click only if the same target is still under the pointer.
    /// </summary>
    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData _eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData _eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData _eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem _eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 pressPosition;
        public GameObject pointerPress;

        public PointerEventData(EventSystem _eventSystem) : base(_eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        PointerEventData pointer;

        /// <summary>The raycast targets under the pointer, the one drawn on top first.</summary>
        public void RaycastAll(PointerEventData _eventData, List<RaycastResult> _results)
        {
            List<GameObject> hits = new List<GameObject>();
            foreach (GameObject go in Engine.AllObjects())
            {
                if (go.transform.parent == null)
                {
                    Collect(go.transform, _eventData.position, hits);
                }
            }
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                _results.Add(new RaycastResult { gameObject = hits[i] });
            }
        }

        static void Collect(Transform _t, Vector2 _point, List<GameObject> _hits)
        {
            if (!_t.gameObject.activeSelf)
            {
                return;
            }
            Graphic graphic = _t.GetComponent<Graphic>();
            RectTransform rect = _t as RectTransform;
            if (graphic != null && graphic.enabled && graphic.raycastTarget && rect != null && Contains(rect, _point))
            {
                _hits.Add(_t.gameObject);
            }
            foreach (Transform child in _t.children)
            {
                Collect(child, _point, _hits);
            }
        }

        static bool Contains(RectTransform _rect, Vector2 _point)
        {
            Vector3 local = _rect.InverseTransformPoint(new Vector3(_point.x, _point.y, _rect.position.z));
            return _rect.rect.Contains(new Vector2(local.x, local.y));
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                pointer = new PointerEventData(this) { position = Input.mousePosition, pressPosition = Input.mousePosition };
                pointer.pointerPress = PressTargetUnder(pointer);
                if (pointer.pointerPress != null)
                {
                    foreach (IPointerDownHandler handler in pointer.pointerPress.GetComponents<IPointerDownHandler>())
                    {
                        handler.OnPointerDown(pointer);
                    }
                }
            }
            else if (Input.GetMouseButtonUp(0) && pointer != null)
            {
                pointer.position = Input.mousePosition;
                if (pointer.pointerPress != null)
                {
                    foreach (IPointerUpHandler handler in pointer.pointerPress.GetComponents<IPointerUpHandler>())
                    {
                        handler.OnPointerUp(pointer);
                    }
                    if (PressTargetUnder(pointer) == pointer.pointerPress)
                    {
                        foreach (IPointerClickHandler handler in pointer.pointerPress.GetComponents<IPointerClickHandler>())
                        {
                            handler.OnPointerClick(pointer);
                        }
                    }
                }
                pointer = null;
            }
        }

        GameObject PressTargetUnder(PointerEventData _pointer)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            RaycastAll(_pointer, results);
            return results.Count > 0 ? PressTarget(results[0].gameObject.transform) : null;
        }

        /// <summary>The object that takes the press: the nearest, from the hit upwards, that handles pointer down, up or click.</summary>
        static GameObject PressTarget(Transform _hit)
        {
            for (Transform t = _hit; t != null; t = t.parent)
            {
                // An object with only a pointer-up handler also takes the press here, whereas
                // Unity takes the nearest pointer-down handler, else the nearest click handler.
                if (t.GetComponent<IPointerDownHandler>() != null || t.GetComponent<IPointerUpHandler>() != null || t.GetComponent<IPointerClickHandler>() != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }
    }
}
