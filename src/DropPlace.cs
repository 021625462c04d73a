/*
 * When a dragged object that has a CardMovement is dropped here, this transform becomes its
 * default parent. Dropped objects without that component are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropPlace : MonoBehaviour,IDropHandler
{
    public void OnDrop(PointerEventData eventData)
    {
        CardMovement cardMovement = eventData.pointerDrag.GetComponent<CardMovement>();

        if(cardMovement != null){
            GameObject dropObj = eventData.pointerDrag; //ドロップされたオブジェクト

            dropObj.GetComponent<CardMovement>().defaultParent = transform;
        }
    }
}
