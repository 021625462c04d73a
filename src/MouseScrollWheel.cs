/*
 * Turns mouse wheel movement into wheelUpEvent or wheelDownEvent, but only while the pointer is
 * over this UI element.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MouseScrollWheel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    UnityEvent wheelUpEvent;

    [SerializeField]
    UnityEvent wheelDownEvent;

    bool onCursor;

    public void OnPointerEnter(PointerEventData eventData)
    {
        onCursor = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onCursor = false;
    }

    void Start()
    {
    }

    void Update()
    {
        if (!onCursor)
        {
            return;
        }

        // A positive axis value means the wheel moved up. Each frame with movement fires one
        // event.
        float deltaWheel = Input.GetAxis("Mouse ScrollWheel");
        if (deltaWheel > 0f)
        {
            wheelUpEvent.Invoke();
        }
        if (deltaWheel < 0f)
        {
            wheelDownEvent.Invoke();
        }
    }
}
