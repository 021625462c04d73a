/*
 * One entry in the friend list. Clicking looks up the network address stored under this friend's
 * name and hands it to LobbyManager. Init must run first to set that name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FriendButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Text friendText;

    private string friendName;

    public void OnPointerClick(PointerEventData eventData)
    {
        LobbyManager.instance.FriendIpAddress(GameManager.instance.friendList[friendName]);
    }

    public void Init(string newName){
        friendName = newName;
        friendText.text = friendName;
    }

}
