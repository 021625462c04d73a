/*
 * Stand-in for Unity's UI, event system, UnityEvent and TextMesh Pro (not Unity): the components
 * hold their values for the scripts and for the host's text screen, and Pointer is the host's
 * mouse: clicks, hover, drags and drops reach the object named and go up its parents to the first
 * handler, never an inactive object or one under a CanvasGroup that blocks no raycasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
    }

    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> calls = new List<PersistentCall>();

        public void Invoke()
        {
            foreach (PersistentCall call in calls.ToList())
            {
                if (call.target == null) continue;
                // Only public instance methods with no parameters are found, where Unity's
                // persistent calls can also pass an argument set in the inspector.
                MethodInfo method = call.target.GetType().GetMethod(call.method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                try { method.Invoke(call.target, null); }
                catch (TargetInvocationException e) { Engine.Report(e.InnerException); }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
        public Vector2 position;
        public GameObject pointerDrag;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    /// <summary>The host's mouse.</summary>
    public static class Pointer
    {
        static List<GameObject> hovered = new List<GameObject>();

        /// <summary>True when a ray reaches the object: active, and no CanvasGroup above it blocks.</summary>
        public static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.blocksRaycasts) return false;
            }
            return true;
        }

        static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.gameObject.components.Any(c => c is T)) return t.gameObject;
            return null;
        }

        static void Send<T>(GameObject go, Action<T> action)
        {
            foreach (T handler in go.components.OfType<T>().ToList())
            {
                try { action(handler); }
                catch (Exception e) { Engine.Report(e); }
            }
        }

        /// <summary>A click on the object (false when nothing there takes it); the button is down for the next frame.</summary>
        public static bool Click(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            Input.PressButton((int)button);
            if (!Reachable(go)) return false;
            GameObject handler = Handler<IPointerClickHandler>(go);
            if (handler == null) return false;
            var data = new PointerEventData { button = button, position = Input.mousePosition };
            Send<IPointerClickHandler>(handler, h => h.OnPointerClick(data));
            return true;
        }

        /// <summary>The pointer moves onto the object: exits from what it left, enters what it reached.</summary>
        public static bool Hover(GameObject go)
        {
            var chain = new List<GameObject>();
            if (Reachable(go))
                for (Transform t = go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            var data = new PointerEventData { position = Input.mousePosition };
            foreach (GameObject left in hovered.Where(h => !chain.Contains(h) && h != null).ToList())
                Send<IPointerExitHandler>(left, h => h.OnPointerExit(data));
            foreach (GameObject entered in chain.Where(h => !hovered.Contains(h)).Reverse().ToList())
                Send<IPointerEnterHandler>(entered, h => h.OnPointerEnter(data));
            hovered = chain;
            return chain.Count > 0;
        }

        /// <summary>The pointer leaves everything.</summary>
        public static void Leave() => Hover(null);

        /// <summary>A drag of source to the screen point, dropped on target (or on nothing).</summary>
        public static bool Drag(GameObject source, GameObject target, Vector2 position)
        {
            if (!Reachable(source)) return false;
            GameObject dragged = Handler<IBeginDragHandler>(source) ?? Handler<IDragHandler>(source);
            if (dragged == null) return false;
            Input.mousePosition = position;
            var data = new PointerEventData { position = position, pointerDrag = dragged };
            Send<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            Send<IDragHandler>(dragged, h => h.OnDrag(data));
            if (target != null && Reachable(target))
            {
                GameObject drop = Handler<IDropHandler>(target);
                if (drop != null) Send<IDropHandler>(drop, h => h.OnDrop(data));
            }
            Send<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
        /// <summary>
        /// Empty here, while Unity's SetNativeSize resizes the image to its sprite's size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Button also checks that it is active and interactable before invoking
            // onClick, and this stub has no interactable flag.
            if (eventData.button == PointerEventData.InputButton.Left) onClick.Invoke();
        }
    }

    public class Toggle : Behaviour, IPointerClickHandler
    {
        public bool isOn = true;
        public void OnPointerClick(PointerEventData eventData)
        {
            // Flips isOn without firing an onValueChanged event, which Unity's Toggle has, and
            // without Unity's interactable check.
            if (eventData.button == PointerEventData.InputButton.Left) isOn = !isOn;
        }
    }

    /// <summary>Its text is mirrored into its text component (the child Text), as Unity's is.</summary>
    public class InputField : Behaviour
    {
        [SerializeField] string m_Text = "";
        public Text textComponent;

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? "";
                Text shown = textComponent != null ? textComponent : transform.Find("Text")?.GetComponent<Text>();
                if (shown != null) shown.text = m_Text;
            }
        }
    }

    public class Slider : Behaviour
    {
        public float value;
    }

    public class HorizontalLayoutGroup : Behaviour
    {
        public float spacing;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : Behaviour
    {
        public int value;
    }
}
